/*
 * Formats a bound discount amount as a label for one-way bindings. The amount is shown with a
 * minus sign only when it parses as a positive number; null, zero, negative or unparsable values
 * all show 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CouponsMg.Converter
{
    internal class DiscountPrice2TextCvt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "商品折扣 ：0";
            }

            // Parses the value's string form with the current culture, e.g. 12.5 gives the label
            // ending in -12.5, while "abc" or -3 fall to the zero label.
            if (double.TryParse(value.ToString(), out var result) && result > 0)
            {
                return $"商品折扣 ：-{result}";
            }
            else
            {
                return $"商品折扣 ：0";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
