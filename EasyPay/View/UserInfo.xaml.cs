/*
 * User centre dialog over UserInfoViewModel: progress while loading, the WeChat/Alipay login view
 * when logged out on win32, and the user's name, VIP state and buy/logout/cancellation buttons once
 * logged in.
 */
using System.Windows.Controls;

namespace EasyPay.View
{
    public partial class UserInfo : UserControl
    {
        public UserInfo()
        {
            InitializeComponent();
        }
    }
}
