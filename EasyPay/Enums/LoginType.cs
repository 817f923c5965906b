namespace EasyPay.Enums
{
    /// <summary>
    /// 登录/支付方式
    /// </summary>
    public enum LoginType
    {
        Wechat,
        ALI,
        EvritraLY
    }
}
