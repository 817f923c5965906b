/*
 * Benefit comparison dialog over BenefitIntroductionViewModel: one row per service of
 * AuthorityList.
 */
using System.Windows.Controls;

namespace EasyPay.View.Control
{
    public partial class BenefitIntroductionControl : UserControl
    {
        public BenefitIntroductionControl()
        {
            InitializeComponent();
        }
    }
}
