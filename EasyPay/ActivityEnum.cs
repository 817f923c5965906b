namespace EasyPay
{
    /// <summary>
    /// 促销活动类型
    /// </summary>
    public enum ActivityEnum
    {
        None,
        OldUser,
        Ordinary,
        Double11,
        Double12,
        AnniversaryCelebration,
        LY618_BlindBox,
        LY618_Ordinary,
        AlipaySubscription
    }
}
