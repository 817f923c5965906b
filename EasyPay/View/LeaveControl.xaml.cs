/*
 * Leave dialog over LeaveViewModel: the offer countdown and the stay (Result false) or leave
 * (Result true) choice.
 */
using System.Windows.Controls;

namespace EasyPay.View
{
    public partial class LeaveControl : UserControl
    {
        public LeaveControl()
        {
            InitializeComponent();
        }
    }
}
