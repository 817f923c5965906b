/*
 * Double-eleven (or -twelve, by ActivityEnum) offer pop-up over Double11ActivitiesViewModel (the
 * opener sets the DataContext with the end time): countdown (days:hours:minutes:seconds),
 * don't-remind box, buy and close.
 */
using System.Windows.Controls;

namespace EasyPay.View.Activity
{
    public partial class Double11ActivitiesControl : UserControl
    {
        public Double11ActivitiesControl()
        {
            InitializeComponent();
        }
    }
}
