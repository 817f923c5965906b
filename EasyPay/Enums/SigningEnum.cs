namespace EasyPay.Enums
{
    /// <summary>
    /// 签约方式
    /// </summary>
    public enum SigningEnum
    {
        SignTheContractFirst
    }
}
