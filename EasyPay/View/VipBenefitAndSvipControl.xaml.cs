/*
 * Benefit-package and SVIP purchase page over VipBenefitAndSvipViewModel (AB "b" of the purchase
 * page): a tab per child view model, each with its plans and payment QR code.
 */
using System.Windows.Controls;

namespace EasyPay.View
{
    public partial class VipBenefitAndSvipControl : UserControl
    {
        public VipBenefitAndSvipControl()
        {
            InitializeComponent();
        }

        private void OnPlanSelected(object sender, SelectionChangedEventArgs e)
        {
            PlanSelection.Select(sender, e);
        }
    }
}
