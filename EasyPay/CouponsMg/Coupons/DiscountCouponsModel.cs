/*
 * Percentage coupon whose price is the original price multiplied by DiscountRate and rounded down;
 * the setter ignores rates above 1, and the default rate of 1 leaves the price unchanged.
 */
using System;

namespace CouponsMg.Coupons
{
    /// <summary>
    /// 折扣券
    /// </summary>
    public class DiscountCouponsModel : CouponsBaseModel
    {
        public override CouponsType CouponsType => CouponsType.Discount;

        /// <summary>
        /// 优惠折扣
        /// </summary>
        public double DiscountRate
        {
            get => discountRate;
            set
            {
                if (value > 1)
                {
                    return;
                }
                discountRate = value;
                OnPropertyChanged(nameof(DiscountRate));
            }
        }
        private double discountRate = 1;

        internal override double CaculateDiscount(double price)
        {
            // E.g. a price of 99 with a rate of 0.5 gives floor(49.5) = 49.
            return Math.Floor(price * DiscountRate);
        }
    }
}
