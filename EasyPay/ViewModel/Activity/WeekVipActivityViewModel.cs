/*
 * Weekly-membership pop-up that shows a payment QR code. When the view loads, it reads the signing
 * config from UserAccountHelper, fills the title and price text, listens for a VIP purchase and
 * then checks the user. Signed-out users see the sign-in mask, non-VIP users get a QR code fetched
 * in the background, and VIP users get the dialog closed. Signing in through DoLoginCommand runs
 * the same check again, and a completed purchase closes the dialog.
 */
using EasyPay.Model;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace EasyPay.ViewModel.Activity
{
    public class WeekVipActivityViewModel : ViewModelBase, IDialogResultable<bool>
    {
        /// <summary>
        /// Set in Loaded; GetWeekVipPlayCode passes it to the signing call, so LoadedCommand must
        /// run before a code is fetched.
        /// </summary>
        private AlipaySigningConfigModel AlipaySigningConfigModel;
        private string title;
        private string realPrice;
        private string orgPrice;
        private string tripTtitle;
        private string subTripTitle;

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        public string Title
        {
            get { return title; }
            set { title = value; RaisePropertyChanged(nameof(Title)); }
        }

        public string RealPrice
        {
            get { return realPrice; }
            set { realPrice = value; RaisePropertyChanged(nameof(RealPrice)); }
        }

        public string OrgPrice
        {
            get { return orgPrice; }
            set { orgPrice = value; RaisePropertyChanged(nameof(OrgPrice)); }
        }

        public string TripTtitle
        {
            get { return tripTtitle; }
            set { tripTtitle = value; RaisePropertyChanged(() => TripTtitle); }
        }

        public string SubTripTitle
        {
            get { return subTripTitle; }
            set { subTripTitle = value; RaisePropertyChanged(() => SubTripTitle); }
        }


        private Visibility notLoggedOnMaskVisibility = Visibility.Collapsed;
        public Visibility NotLoggedOnMaskVisibility
        {
            get
            {
                return notLoggedOnMaskVisibility;
            }
            set
            {
                notLoggedOnMaskVisibility = value;
                RaisePropertyChanged(nameof(NotLoggedOnMaskVisibility));
            }
        }

        /// <summary>
        /// Starts as a QR code built by QRCodeHelper.Code and stays until a fetched code replaces
        /// it or an empty result clears it to null.
        /// </summary>
        private ImageSource payQRImage = QRCodeHelper.Code("https://www.vendor.example/cn/", 5, 4);

        public ImageSource PayQRImage { get => payQRImage; set { payQRImage = value; RaisePropertyChanged(() => PayQRImage); } }


        public RelayCommand CloseCommand { get; set; }

        public RelayCommand DoLoginCommand { get; set; }

        public RelayCommand LoadedCommand { get; set; }

        public WeekVipActivityViewModel()
        {
            LoadedCommand = new RelayCommand(Loaded);   
            CloseCommand = new RelayCommand(Close);
            DoLoginCommand = new RelayCommand(LoginAction);
        }

        /// <summary>
        /// The config model is stored before CheckPromotionStatus, because that call may start
        /// GetPlayCode, which reads it.
        /// </summary>
        private void Loaded()
        {
            AlipaySigningConfigModel = UserAccountHelper.WeekVipAlipaySigningConfigModel;
            Title = AlipaySigningConfigModel.Name;


            LoadPriceDate(AlipaySigningConfigModel);
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;
            CheckPromotionStatus();
        }
        /// <summary>
        /// 检查活动状态 
        /// </summary>
        public void CheckPromotionStatus()
        {

            // Runs both on load and after the login dialog returns, so a user who signs in as a
            // VIP closes the pop-up at that point.
            if (UserAccountHelper.DefaultAccount.User != null)
            {
                NotLoggedOnMaskVisibility = Visibility.Collapsed;
                if (UserAccountHelper.DefaultAccount.User.IsVIP)
                {
                    this.Close();
                }
                else
                {
                    GetPlayCode();
                }
            }
            else
            {
                NotLoggedOnMaskVisibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Example: SingleAmount 9.9 and OriginalPrice 30 give "¥9.9", "原价 ￥30" and "本次体验仅需 ¥9.9";
        /// the update is queued to the UI thread when called from another thread.
        /// </summary>
        public void LoadPriceDate(AlipaySigningConfigModel alipaySigningConfig)
        {

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {

                this.RealPrice = $"¥{alipaySigningConfig.SingleAmount}";
                this.OrgPrice = "原价 ￥" + alipaySigningConfig.OriginalPrice;

                this.TripTtitle = $"本次体验仅需 ¥{alipaySigningConfig.SingleAmount}";
                this.SubTripTitle = "「一杯奶茶钱就可以搞定!」";


            });
        }
        /// <summary>
        /// Unsubscribes before closing, so the handler runs once and the account event no longer
        /// holds this view model.
        /// </summary>
        private void DefaultAccount_VipPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc, string source, bool isRenewal, string purchaseContent)
        {
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            this.CloseAction.Invoke();
        }

        private async void LoginAction()
        {
            // Awaits the sign-in dialog's result, whatever it is, then rechecks the state.
            await Dialog.Show<View.UserLogin>("MainWindow").Initialize<UserLoginViewModel>(v =>
            {
            }).GetResultAsync<bool>();
            CheckPromotionStatus();
        }

        private void Close()
        {
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            CloseAction.Invoke();
        }


        /// <summary>
        /// Returns at once when signed out. The fetch runs on a worker thread: a non-empty base64
        /// string is decoded into the image on the UI thread, an empty or null one sets PayQRImage
        /// to null, and exceptions from the fetch are caught and dropped.
        /// </summary>
        public async void GetPlayCode()
        {
            if (UserAccountHelper.DefaultAccount.User == null)
            {
                return;
            }
            try
            {
                await Task.Run(async () =>
                {
                    var base64 = await GetWeekVipPlayCode();
                    if (!String.IsNullOrWhiteSpace(base64))
                    {

                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {

                            this.PayQRImage = ImageHelp.ConvertBase64ToImage(base64);
                        });
                    }
                    else
                    {

                        this.PayQRImage = null;
                    }

                });

            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Only on the put platform does it ask the account, taken as a NationUserAccount, for an
        /// Alipay direct-signing code built from the stored config; every other platform gets null,
        /// which clears the QR image.
        /// </summary>
        public async Task<string> GetWeekVipPlayCode()
        {


            if (UserAccountHelper.IsPutPlatform)
            {
                return await Task.Run(() =>
                {
                    NationUserAccount nationUserAccount = UserAccountHelper.DefaultAccount as NationUserAccount;
                    return nationUserAccount.GetAlipayDirectSigningPlayCode(AlipaySigningConfigModel);
                });

            }
            else
            {
                return null;
            }


        }
    }
}
