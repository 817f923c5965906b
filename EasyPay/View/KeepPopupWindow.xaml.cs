/*
 * Retention pop-up over KeepPopupViewModel, shown when the purchase page closes: the plan with its
 * best coupon price, the coupons to pick up, and the payment QR code.
 */
using System.Windows.Controls;

namespace EasyPay.View
{
    public partial class KeepPopupWindow : UserControl
    {
        public KeepPopupWindow()
        {
            InitializeComponent();
        }
    }
}
