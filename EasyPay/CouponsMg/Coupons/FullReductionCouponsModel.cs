/*
 * Fixed-amount coupon that subtracts DiscountAmount from the price; the setter ignores negative
 * amounts and keeps the previous value.
 */
namespace CouponsMg.Coupons
{
    /// <summary>
    /// 满减券
    /// </summary>
    public class FullReductionCouponsModel : CouponsBaseModel
    {
        public override CouponsType CouponsType => CouponsType.FullReduction;

        /// <summary>
        /// 优惠金额
        /// </summary>
        public double DiscountAmount
        {
            get => discountAmount;
            set
            {
                if (value < 0)
                {
                    return;
                }
                discountAmount = value;
                OnPropertyChanged(nameof(DiscountAmount));
            }
        }
        private double discountAmount;

        internal override double CaculateDiscount(double price)
        {
            // Returns the price after the reduction, not the reduction itself: a price of 100 with
            // an amount of 20 gives 80; nothing bounds the result, so an amount larger than the
            // price gives a negative number.
            return price - DiscountAmount;
        }
    }
}
