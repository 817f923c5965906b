/*
 * Weekly-VIP pop-up over WeekVipActivityViewModel: on load it fills title and prices and shows the
 * Alipay signing QR code, or a login mask while logged out.
 */
using System.Windows.Controls;

namespace EasyPay.View.Activity
{
    public partial class WeekVipActivityControl : UserControl
    {
        public WeekVipActivityControl()
        {
            InitializeComponent();
        }
    }
}
