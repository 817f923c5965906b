/*
 * 618 blind-box offer pop-up over BlindBoxAvtivityViewModel: buy (opens the purchase view with the
 * 618 view) and close.
 */
using System.Windows.Controls;

namespace EasyPay.View.Activity
{
    public partial class BlindBoxActivityControl : UserControl
    {
        public BlindBoxActivityControl()
        {
            InitializeComponent();
        }
    }
}
