namespace EasyPay.Enums
{
    /// <summary>
    /// 登录状态
    /// </summary>
    public enum LoginStatus
    {
        Loading,
        Suc,
        Fail
    }
}
