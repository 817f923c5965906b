namespace EasyPay
{
    public static class LicenseConfig
    {
        /// <summary>
        /// 会员类型代码（价格接口的 buyCount，负数为天数）
        /// </summary>
        public static class VipTypes
        {
            public const int OneDay = -1;
            public const int OneMonth = 1;
            public const int Season = 3;
            public const int Year = 12;
            public const int Forever = 13;
            public const int Year2 = 24;
            public const int Year3 = 36;
        }
    }
}
