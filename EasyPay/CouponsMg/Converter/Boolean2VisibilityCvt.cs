/*
 * Converts a bound boolean into a WPF Visibility for one-way bindings: true shows the element,
 * while false or null gives Hidden, which keeps the element's layout space; converting back
 * throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CouponsMg.Converter
{
    internal class Boolean2VisibilityCvt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Hidden;
            }
            // A value that is not a bool makes this unboxing cast throw InvalidCastException.
            if ((bool)value)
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
