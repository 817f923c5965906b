/*
 * Login dialog: the WeChat and Alipay buttons start UserLoginViewModel's third-party login, which
 * closes the dialog with Result true on success.
 */
using System.Windows.Controls;

namespace EasyPay.View
{
    public partial class UserLogin : UserControl
    {
        public UserLogin()
        {
            InitializeComponent();
        }
    }
}
