/*
 * Purchase page over UserBuyVipViewModel: plans, payment QR code, login and close. It registers the
 * dialog host token "VIPProductsControl", in which the page's own dialogs open.
 */
using System.Windows.Controls;

namespace EasyPay.View
{
    public partial class VIPProductsControl : UserControl
    {
        public VIPProductsControl()
        {
            InitializeComponent();
        }

        private void OnPlanSelected(object sender, SelectionChangedEventArgs e)
        {
            PlanSelection.Select(sender, e);
        }
    }
}
