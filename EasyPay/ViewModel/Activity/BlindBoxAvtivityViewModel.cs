/*
 * 618 blind-box offer pop-up. Closing always sets LY618BlindBox_NotRemindAgain to true. The buy
 * command closes first, then opens the purchase view with isShow set to true instead of the base
 * default.
 */
using System.Windows;

namespace EasyPay.ViewModel.Activity
{
    public class BlindBoxAvtivityViewModel : ActivityViewModelBase
    {
        public BlindBoxAvtivityViewModel() : base(ActivityEnum.LY618_BlindBox)
        {

        }

        protected override void OpenVipView()
        {
            Application.Current.Dispatcher.Invoke(()=> {

                this.Close();
                ShowPurchaseView(true);
            
            });
        }

        protected override void TipNotRemindAgai()
        {
            GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.LY618BlindBox_NotRemindAgain = true;
        }
    }
}
