namespace EasyPay.Enums
{
    /// <summary>
    /// 帐户类型
    /// </summary>
    public enum UserAccountType
    {
        Nation,
        Microsoft
    }
}
