/*
 * Offer pop-ups. ShowActivitiesView opens the pop-up of an activity in the dialog host registered
 * under the token, unless the user ticked its don't-remind option. The 618 groups follow the A/B
 * role ABLY618ActivityTestRole ("b" = A full-reduction coupon, "c" = B discount coupon,
 * "d" = C buy one get one; "a" takes no part), and the 618 texts use the 618 coupon.
 */
using CouponsMg.Coupons;
using EasyPay.View.Activity;
using EasyPay.ViewModel.Activity;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System.Linq;

namespace EasyPay.ViewModel
{
    public static class ActivityHelp
    {
        /// <summary>
        /// The config object is fetched again on every access, so a don't-remind flag that changes
        /// while the app runs applies to the next ShowActivitiesView call.
        /// </summary>
        private static GlobalConfig.IActivityConfig Config => GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig;

        /// <summary>
        /// Each group flag compares against one literal, so a role of "a", null or any other value
        /// makes all three flags false.
        /// </summary>
        public static bool Is618ActivityGroupA => "b".Equals(UserAccountHelper.ABLY618ActivityTestRole);

        public static bool Is618ActivityGroupB => "c".Equals(UserAccountHelper.ABLY618ActivityTestRole);

        public static bool Is618ActivityGroupC => "d".Equals(UserAccountHelper.ABLY618ActivityTestRole);

        /// <summary>
        /// A组满减券的门槛，无券时任何价格都达不到
        /// </summary>
        public static double GroupA618_ThresholdAmount => Get618Coupon()?.ThresholdAmount ?? double.MaxValue;

        /// <summary>
        /// 当前分组仍可展示的 618 券：A 组满减券，B 组折扣券，C 组任意 618 券，其他分组无券
        /// </summary>
        private static CouponsBaseModel Get618Coupon()
        {
            // FirstOrDefault takes the first match in CouponsModels order. For group B ("c") a
            // coupon must be a showable LY618_Ordinary DiscountCouponsModel, and group C accepts
            // any coupon type. With no group the last operand is false, so the result is null and
            // GroupA618_ThresholdAmount falls back to double.MaxValue.
            return CouponsConfig.GetInstance().CouponsModels.FirstOrDefault(c => c.ActivityType == ActivityEnum.LY618_Ordinary && c.CanBeShown
                && (Is618ActivityGroupA ? c is FullReductionCouponsModel : Is618ActivityGroupB ? c is DiscountCouponsModel : Is618ActivityGroupC));
        }

        /// <summary>
        /// Each branch starts GetResultAsync&lt;bool&gt; without awaiting it, so this method
        /// returns while the pop-up is still open and ignores its result.
        /// </summary>
        public static void ShowActivitiesView(ActivityEnum activity, string token)
        {
            // Activity values without a case here open nothing.
            switch (activity)
            {
                case ActivityEnum.LY618_Ordinary:
                    // A null coupon, for example under role "a", opens nothing even when the
                    // don't-remind flag is off.
                    var coupon = Get618Coupon();
                    if (coupon != null && !Config.LY618VIPActivities_NotRemindAgain)
                    {
                        Dialog.Show(new LY618ActivityControl { DataContext = new LY618ActivityViewModel(coupon) }, token).GetResultAsync<bool>();
                    }
                    break;
                case ActivityEnum.LY618_BlindBox:
                    // The blind box checks only its own flag; the A/B role and the coupons play no
                    // part.
                    if (!Config.LY618BlindBox_NotRemindAgain)
                    {
                        Dialog.Show<BlindBoxActivityControl>(token).GetResultAsync<bool>();
                    }
                    break;
                case ActivityEnum.Double11:
                case ActivityEnum.Double12:
                    // 倒计时到该活动仍可展示的优惠券的领取截止时间
                    var activityCoupon = CouponsConfig.GetInstance().CouponsModels.FirstOrDefault(c => c.ActivityType == activity && c.CanBeShown);
                    // Double11 and Double12 share VipTipNotRemindAgain, so ticking don't-remind on
                    // either pop-up suppresses both.
                    if (activityCoupon != null && !Config.VipTipNotRemindAgain)
                    {
                        Dialog.Show(new Double11ActivitiesControl { DataContext = new Double11ActivitiesViewModel(activityCoupon.AvaliablePickUpEndTime, activity) }, token).GetResultAsync<bool>();
                    }
                    break;
                case ActivityEnum.AlipaySubscription:
                    // 有周卡签约配置时展示周卡签约码，否则展示支付宝订阅活动
                    if (UserAccountHelper.WeekVipAlipaySigningConfigModel != null)
                    {
                        // When a signing config exists, only WeekVip_NotRemindAgain decides. The
                        // subscription pop-up is then never shown, even if the weekly pop-up is
                        // suppressed.
                        if (!Config.WeekVip_NotRemindAgain)
                        {
                            Dialog.Show<WeekVipActivityControl>(token).GetResultAsync<bool>();
                        }
                    }
                    else if (!Config.NewUserDiscountsRemindAgain)
                    {
                        Dialog.Show<AlipaySubscriptionActivityControl>(token).GetResultAsync<bool>();
                    }
                    break;
            }
        }
    }
}
