/*
 * Shows a bound element only when the bound coupon collection holds at least one item. Null or
 * empty gives Hidden, which keeps the element's layout space; converting back throws.
 */
using CouponsMg.Coupons;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CouponsMg.Converter
{
    internal class Int2VisibilityCvt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Hidden;
            }
            // The value must be an ObservableCollection<CouponsBaseModel>; any other type makes
            // this cast throw InvalidCastException.
            var collection = (ObservableCollection<CouponsBaseModel>)value;
            if (collection.Count>0)
            {
               return Visibility.Visible;
            }
            else
            {
              return Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
