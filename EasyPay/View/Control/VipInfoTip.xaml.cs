/*
 * VIP info tip over UserInfoViewModel: the logged-in user's name, VIP state and expiry, with the
 * renew/upgrade, logout and account-cancellation buttons.
 */
using System.Windows.Controls;

namespace EasyPay.View.Control
{
    public partial class VipInfoTip : UserControl
    {
        public VipInfoTip()
        {
            InitializeComponent();
        }
    }
}
