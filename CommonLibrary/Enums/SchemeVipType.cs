namespace CommonLibrary.Enums
{
    /// <summary>
    /// 会员方案类型，值为价格接口的 buyCount（月数；负数为天数）
    /// </summary>
    public enum SchemeVipType
    {
        OneDay = -1,
        OneStageAdvance = 0,
        OneMonth = 1,
        ThreeMonth = 3,
        SixMonth = 6,
        DoubleEleven = 11,
        OneYear = 12,
        TwoYear = 24,
        OneMoreYear = 36
    }
}
