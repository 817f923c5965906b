/*
 * Products list page over VipProductsListViewModel, for a host to show: plans, payment QR code,
 * login and close. Like the purchase page it registers the dialog host token "VIPProductsControl"
 * that its view model opens its dialogs in.
 */
using System.Windows.Controls;

namespace EasyPay.View
{
    public partial class VipProductsListControl : UserControl
    {
        public VipProductsListControl()
        {
            InitializeComponent();
        }

        private void OnPlanSelected(object sender, SelectionChangedEventArgs e)
        {
            PlanSelection.Select(sender, e);
        }
    }
}
