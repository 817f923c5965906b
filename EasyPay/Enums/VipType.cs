namespace EasyPay.Enums
{
    /// <summary>
    /// 当前会员类型
    /// </summary>
    public enum VipType
    {
        None
    }
}
