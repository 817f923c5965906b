namespace EasyPay.Enums
{
    /// <summary>
    /// 权限(价格)获取状态
    /// </summary>
    public enum PrivilegeStatus
    {
        Unknown,
        Loading,
        Suc,
        Fail
    }
}
