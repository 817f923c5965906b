namespace EasyPay.Enums
{
    /// <summary>
    /// 当前平台
    /// </summary>
    public enum Platform
    {
        win32,
        uwp
    }
}
