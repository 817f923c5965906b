using CouponsMg.Coupons;

namespace EasyPay.Coupons
{
    /// <summary>
    /// 赠送券：不减价格
    /// </summary>
    public class GiveCouponsModel : CouponsBaseModel
    {
        public override CouponsType CouponsType => CouponsType.Give;

        internal override double CaculateDiscount(double price)
        {
            return price;
        }
    }
}
