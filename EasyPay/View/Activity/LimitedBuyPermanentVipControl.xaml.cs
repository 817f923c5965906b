/*
 * Limited-time lifetime-VIP offer over LimitedBuyPermanentVipControlViewModel: price, countdown
 * (hours:minutes:seconds:milliseconds), don't-remind box, buy and close.
 */
using System.Windows.Controls;

namespace EasyPay.View.Activity
{
    public partial class LimitedBuyPermanentVipControl : UserControl
    {
        public LimitedBuyPermanentVipControl()
        {
            InitializeComponent();
        }
    }
}
