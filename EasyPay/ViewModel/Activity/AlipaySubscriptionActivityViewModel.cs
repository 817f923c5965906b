/*
 * Alipay subscription offer pop-up; whichever command closes it sets NewUserDiscountsRemindAgain
 * to true, whatever NotRemindAgain holds.
 */

namespace EasyPay.ViewModel.Activity
{
    public class AlipaySubscriptionActivityViewModel : ActivityViewModelBase
    {
        public AlipaySubscriptionActivityViewModel():base(ActivityEnum.AlipaySubscription)
        {
        }

        protected override void TipNotRemindAgai()
        {
            GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.NewUserDiscountsRemindAgain = true;
        }
    }
}
