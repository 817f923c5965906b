namespace EasyPay.Enums
{
    /// <summary>
    /// 登录途径：乐易SDK或OAuth2网页登录
    /// </summary>
    public enum LoginWay
    {
        OAuth2,
        EvritraSDK
    }
}
