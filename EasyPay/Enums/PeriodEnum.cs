namespace EasyPay.Enums
{
    /// <summary>
    /// 支付宝签约周期类型，名称即发送给服务端的值
    /// </summary>
    public enum PeriodEnum
    {
        DAY,
        MONTH
    }
}
