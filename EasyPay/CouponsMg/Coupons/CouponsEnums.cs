namespace CouponsMg.Coupons
{
    /// <summary>
    /// 优惠券类型（XmlSerializer 按名称读写）
    /// </summary>
    public enum CouponsType
    {
        FullReduction,
        Discount,
        Give
    }

    /// <summary>
    /// 优惠券适用的会员类别
    /// </summary>
    public enum VipCouponType
    {
        PersonalVIPCoupon,
        CorporateVIPCoupon
    }

    /// <summary>
    /// 优惠券有效时长，值为小时数
    /// </summary>
    public enum CouponsPeriod
    {
        OneHour = 1,
        TwoDays = 48
    }

    /// <summary>
    /// 优惠券截止方式：领取后固定时长，或指定日期
    /// </summary>
    public enum CouponDeadlineType
    {
        FixedTime,
        SpecifyDate
    }
}
