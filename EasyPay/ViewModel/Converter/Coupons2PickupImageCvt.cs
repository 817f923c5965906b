/*
 * Chooses which coupon button image to show for a bound coupon and returns it as a pack URI
 * string. IsPickedUp on a CouponsBaseModel decides between the unclaimed image and a claimed one,
 * and ActivityType then picks which claimed image.
 */
using System;
using CouponsMg.Coupons;
using System.Globalization;
using System.Windows.Data;

namespace EasyPay.ViewModel.Converter
{
    class Coupons2PickupImageCvt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // pickupButtonUrl is also the fallback for null, for non-coupon values and for any coupon
            // not yet picked up, so every path returns a string.
            string pickupButtonUrl = @"pack://application:,,,/EasyPay;component/Image/btn_lingqu@2x.png";
            string pickedUpUrl = @"pack://application:,,,/EasyPay;component/Image/img_yilingqu@2x.png";
            string double12PickedUpUrl = @"pack://application:,,,/EasyPay;component/Image/Double12@2x.png";
            string anniversaryPickedUpUrl = @"pack://application:,,,/EasyPay;component/Image/zhounianqin@2x.png";
            if (value == null)
            {
                return pickupButtonUrl;
            }

          
            if (value is CouponsBaseModel coupon)
            {
               
                if (coupon.IsPickedUp)
                {
                    //已领取
                    switch (coupon.ActivityType)
                    {
                        case ActivityEnum.Ordinary:
                            return pickedUpUrl;
                        // Double11 falls through to Double12, so both share double12PickedUpUrl.
                        // Ordinary and any unlisted activity get pickedUpUrl.
                        case ActivityEnum.Double11:
                        case ActivityEnum.Double12:
                             
                            return double12PickedUpUrl;
                        case ActivityEnum.AnniversaryCelebration:
                            return anniversaryPickedUpUrl;
                        default:
                            return pickedUpUrl;
                    }
                }
                else
                {
                    //未领取
                    return pickupButtonUrl;
                }
            }
            else
            {
           
                return pickupButtonUrl;
            }
        }
    
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Works one way only: any binding that writes a value back through this converter
            // throws.
            throw new NotSupportedException();
        }
    }
}
