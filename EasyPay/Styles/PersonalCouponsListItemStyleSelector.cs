/*
 * Supplies one shared StyleSelector instance that gives every list item the same style,
 * ProductsProductListboxItemStyle, which it finds by a resource lookup that starts from the item's
 * container.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasyPay.Styles
{
    /// <summary>
    /// 选择提供Liebox上ProductListBoxItem的样式选择器
    /// </summary>
    public class PersonalCouponsListItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// 样式选择器实例
        /// </summary>
        public static PersonalCouponsListItemStyleSelector Instance { get; private set; }


        static PersonalCouponsListItemStyleSelector()
        {
            Instance = new PersonalCouponsListItemStyleSelector();
        }

        /// <summary>
        /// 选择样式
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // The item is ignored. A container that is not a FrameworkElement leads to a
            // NullReferenceException, and a style missing from the resources makes FindResource
            // throw.
            return (Style)(container as FrameworkElement).FindResource("ProductsProductListboxItemStyle");
        }
    }
}
