/*
 * 618 offer pop-up over LY618ActivityViewModel (the opener sets the DataContext, built from a
 * coupon): offer text, discount, countdown (days:hours:minutes:seconds), don't-remind box, buy and
 * close.
 */
using System.Windows.Controls;

namespace EasyPay.View.Activity
{
    public partial class LY618ActivityControl : UserControl
    {
        public LY618ActivityControl()
        {
            InitializeComponent();
        }
    }
}
