/*
 * WPF value converter from bool to Visibility: true or null shows the element and false collapses
 * it. ConvertBack throws NotSupportedException, so it only serves one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EasyPay.Model
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return Visibility.Visible;

            if ((bool)value)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
