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
            // picUrl is also the fallback for null, for non-coupon values and for any coupon not
            // yet picked up, so every path returns a string.
            string picUrl = @"pack://application:,,,/EasyPay;component/Image/btn_lingqu@2x.png";
            string picUrl1 = @"pack://application:,,,/EasyPay;component/Image/img_yilingqu@2x.png";
            string picUrl2 = @"pack://application:,,,/EasyPay;component/Image/Double12@2x.png";
            string picUrl3 = @"pack://application:,,,/EasyPay;component/Image/zhounianqin@2x.png";
            if (value == null)
            {
                return picUrl;
            }

          
            if (value is CouponsBaseModel cmodel)
            {
               
                if (cmodel.IsPickedUp)
                {
                    //已领取
                    switch (cmodel.ActivityType)
                    {
                        case ActivityEnum.Ordinary:
                            return picUrl1;
                        // Double11 falls through to Double12, so both share picUrl2. Ordinary and
                        // any unlisted activity get picUrl1.
                        case ActivityEnum.Double11:
                        case ActivityEnum.Double12:
                             
                            return picUrl2;
                        case ActivityEnum.AnniversaryCelebration:
                            return picUrl3;
                        default:
                            return picUrl1;
                    }
                }
                else
                {
                    //未领取
                    return picUrl;
                }
            }
            else
            {
           
                return picUrl;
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
