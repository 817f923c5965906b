namespace EasyPay
{
    /// <summary>
    /// 登录/支付所需的应用凭据，由 UserAccountHelper.Initialize 设置
    /// </summary>
    public static class AccountConfig
    {
        public static string WeChatLogin_WebURL_Arg_APPID { get; set; }
        public static string WeChatLogin_AUTHURL_Arg_Secret { get; set; }
        public static string ALILogin_WebURL_Arg_APPID { get; set; }
        public static string Lantanex_AUTH_PackageName { get; set; }
        public static string Lantanex_AUTH_Salt { get; set; }
        public static string Lantanex_ChannelName { get; set; }
        public static string Lantanex_AUTH_PackageVersionCode { get; set; }

        /// <summary>
        /// 乐易联运下单地址
        /// </summary>
        public static string CreatePaymentUrl { get; } = "https://lid.evritra.example/api/pay/createPayment";
    }
}
