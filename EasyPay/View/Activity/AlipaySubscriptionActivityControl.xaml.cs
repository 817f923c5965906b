/*
 * Alipay subscription offer pop-up over AlipaySubscriptionActivityViewModel: buy and close.
 */
using System.Windows.Controls;

namespace EasyPay.View.Activity
{
    public partial class AlipaySubscriptionActivityControl : UserControl
    {
        public AlipaySubscriptionActivityControl()
        {
            InitializeComponent();
        }
    }
}
