/*
 * Defines a WPF attached property that lets any element carry a reference to a WebBrowser control,
 * which is read and written through the static GetWebBrowser and SetWebBrowser pair.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasyPay
{
    /// <summary>
    /// 封装一部分字段
    /// </summary>
    public class WindowExDp
    {
        /// <summary>
        /// The property is registered as attached with WindowExDp as owner, so XAML can set it on
        /// any element, and bindings on it are two-way unless a binding says otherwise.
        /// </summary>
        public static readonly DependencyProperty WebBrowserProperty =
DependencyProperty.RegisterAttached
("WebBrowser", typeof(WebBrowser), typeof(WindowExDp), new FrameworkPropertyMetadata() { BindsTwoWayByDefault = true });
        public static WebBrowser GetWebBrowser(DependencyObject obj)
        {
            return (WebBrowser)obj.GetValue(WebBrowserProperty);
        }

        public static void SetWebBrowser(DependencyObject obj, WebBrowser value)
        {
            obj.SetValue(WebBrowserProperty, value);
        }
    }
}
