namespace EasyPay.Enums
{
    /// <summary>
    /// 商品会员类型代码（价格接口的 buyCount）
    /// </summary>
    public static class VipProductItemType
    {
        public const int TryWeek = 7;
        public const int VIPMONTH = 1;
        public const int VIPQUARTER = 3;
        public const int HALFYEAR = 6;
        public const int VIPYEAR = 12;
        public const int VIPPERMANENTS = 13;
        public const int Triennium = 36;
    }
}
