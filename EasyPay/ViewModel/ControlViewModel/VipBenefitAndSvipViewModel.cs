/*
 * Drives the membership purchase window by mirroring the shared account in
 * UserAccountHelper.DefaultAccount into bindable properties: user name, VIP flag and expiry text.
 * The constructor fills the benefit list, loads both child view models and subscribes to the
 * account's login, privilege and purchase events before reading the current login state, so later
 * changes keep the view in step. In partner mode, Login runs an automatic login and then starts
 * purchases on both child view models. AggregatePayment reuses a cached PayResult per store item
 * while its amount still matches the current price, and a completed VIP purchase closes the
 * window.
 */
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.View.Control;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace EasyPay.ViewModel.ControlViewModel
{
    public class VipBenefitAndSvipViewModel : VipBaseViewModel
    {
        /// <summary>
        /// Cache of payment results keyed by the purchase item's StoreID; AggregatePayment reads
        /// from it and drops an entry whose PayAmount no longer matches the item's current price.
        /// </summary>
        private Dictionary<string, PayResult> PayItemInfos = new Dictionary<string, PayResult>();
        /// <summary>
        /// Holds the order number of the last result handled by AggregatePayment.
        /// </summary>
        public string PurchaseOrder { get; set; }
        private int selectIndexTab;
        public int SelectIndexTab
        {
            get { return this.selectIndexTab; }
            set
            {
                this.selectIndexTab = value;
                RaisePropertyChanged("SelectIndexTab");
            }
        }

        private string userName;
        public string UserName
        {
            get
            {
                // A fixed placeholder is returned until a name is assigned, so bindings never show
                // null.
                if (userName == null)
                {
                    return "未登录";
                }
                return userName;
            }
            set
            {
                userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }
        private bool isUserVip;
        public bool IsUserVip
        {
            get { return this.isUserVip; }
            set
            {
                this.isUserVip = value;
                RaisePropertyChanged("IsUserVip");
            }
        }

        /// <summary>
        /// Backs GetPrivilegeStatus and is written only from the privilege event handler; neither
        /// the field nor the property raises a change notification.
        /// </summary>
        public PrivilegeStatus getPrivilegeStatus = PrivilegeStatus.Unknown;


        public PrivilegeStatus GetPrivilegeStatus
        {
            get { return getPrivilegeStatus;}
            set { getPrivilegeStatus = value; }
        }


        private string expireDate;
        public string ExpireDate
        {
            get { return this.expireDate; }
            set
            {
                this.expireDate = value;
                RaisePropertyChanged("ExpireDate");
            }
        }

        /// <summary>
        /// Read from UserAccountHelper on every access rather than cached.
        /// </summary>
        public bool IsEvritraLyPay => UserAccountHelper.IsEvritraLYMode;

        private LoginStatus loginStatus;

        /// <summary>
        /// Setting this property derives all display state, so it is the single entry point for
        /// refreshing the header from the account.
        /// </summary>
        public LoginStatus UserLoginStatus
        {
            get { return this.loginStatus; }
            set
            {
                this.loginStatus = value;
                RaisePropertyChanged("UserLoginStatus");
                if (this.loginStatus == LoginStatus.Suc)
                {
                    // ShowName is preferred, and the account UserName is used when ShowName is
                    // null, empty or whitespace.
                    UserName = string.IsNullOrWhiteSpace(UserAccountHelper.DefaultAccount.User.ShowName) ?
                    UserAccountHelper.DefaultAccount.User.UserName :
                    UserAccountHelper.DefaultAccount.User.ShowName;
                    if (IsEvritraLyPay)
                    {
                        UserName = "Evritra " + UserName;
                    }
                    IsUserVip = UserAccountHelper.DefaultAccount.User.IsVIP;
                    // A permanent VIP gets fixed text; any other account shows ExpiredDate, even
                    // when IsVIP is false.
                    if (UserAccountHelper.DefaultAccount.User.IsForeverVIP)
                    {
                        ExpireDate = $"永不过期";
                    }
                    else
                    {
                        ExpireDate = $"到期时间: {UserAccountHelper.DefaultAccount.User.ExpiredDate}";
                    }
                }
                else
                {
                    userName = null;
                    IsUserVip = false;
                    ExpireDate = "";
                }
                RaisePropertyChanged("UserName");
                RaisePropertyChanged("IsUserVip");
                RaisePropertyChanged("ExpireDate");

            }
        }
        public RelayCommand LoginCommand { get; set; }
        public RelayCommand TabSelectionChangedCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        public bool IsShowProgressBar { get; set; }

        public RelayCommand OpenBenetifDescCommand { get; set; }


        public VipBenefitControlViewModel VipBenefitControlViewModel
        {
            get; set;
        } = new VipBenefitControlViewModel();

        public SvipControlViewModel SvipControlViewModel { get; set; } = new SvipControlViewModel();

        /// <summary>
        /// The order matters: the benefit list must exist before the child's OnLoaded and the
        /// selection of item 0, and the events are subscribed before GetLoginMessage reads the
        /// current status, so no change between the two is lost.
        /// </summary>
        public VipBenefitAndSvipViewModel()
        {
            IsShowProgressBar = true;
            CloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            this.OpenBenetifDescCommand = new RelayCommand(this.OpenBenetifDesc);
            TabSelectionChangedCommand = new RelayCommand(TabSelectionChanged);
            VipBenefitControlViewModel.BenefitPurchaseItems = this.GetBenefitModels();
            VipBenefitControlViewModel.OnLoaded();
            // Index 0 is valid because GetBenefitModels always returns four items.
            VipBenefitControlViewModel.SelectedBenefitItem = VipBenefitControlViewModel.BenefitPurchaseItems[0];
            SvipControlViewModel.OnLoaded();
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;
            GetLoginMessage();
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;
            UserAccountHelper.DefaultAccount.IsHasShowVip = false;
            IsShowProgressBar = false;
        }
        private void RefreshHandler(string obj)
        {
            this.SvipControlViewModel.DoPurchase();
        }

        private void OpenBenetifDesc()
        {
            // The dialog is shown in the host registered under the token "MainWindow"; its result
            // task is not awaited, so this returns immediately.
            Dialog.Show<BenefitIntroductionControl>("MainWindow").Initialize<BenefitIntroductionViewModel>(
                v =>
                {
                }).GetResultAsync<bool>();
        }

        private void TabSelectionChanged()
        {
        }

        /// <summary>
        /// Returns a new collection on each call, one entry per BenefitPackageEnum package, in the
        /// order the list shows them.
        /// </summary>
        public ObservableCollection<BenefitModel> GetBenefitModels()
        {
            return new ObservableCollection<BenefitModel>() 
            {
                new BenefitModel(){BenefitName="PDF转文档功能权益包", BenefitDesc="支持PDF转换成Word/Excel/PPT/图片/TXT",  BenefitType=BenefitPackageEnum.PDFToFile},
                new BenefitModel(){BenefitName="文档转PDF功能权益包",  BenefitDesc="支持Word/Excle/PPT/图片/CAD/OFD/CAJ转PDF",   BenefitType=BenefitPackageEnum.FileToPdf},
                new BenefitModel(){BenefitName="PDF操作功能权益包",  BenefitDesc="支持PDF拆分/合并/解密/压缩等",   BenefitType=BenefitPackageEnum.PdfOperation},
                new BenefitModel(){BenefitName="PDF阅读编辑功能权益包",  BenefitDesc="支持PDF文件阅读/打印/编辑等功能",  BenefitType=BenefitPackageEnum.PDFEditor}
            };
        }

        private async void Login()
        {
            // "0" is sent on the "LoginStatue" token on every call, even when no login attempt
            // follows; "1" or "-1" later reports the partner login outcome.
            Messenger.Default.Send("0", "LoginStatue");
            // An automatic login is attempted only in partner mode and only when the user is not
            // already logged in.
            if (UserLoginStatus != LoginStatus.Suc && UserAccountHelper.IsEvritraLYMode)
            {
                var isSuccess = await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(false, false);
                if (isSuccess)
                {
                    Messenger.Default.Send("1", "LoginStatue");
                }
                else
                {
                    Messenger.Default.Send("-1", "LoginStatue");
                }
                // Purchases on both child view models start only after a successful login, so they
                // run with a logged-in account.
                if (isSuccess)
                {
                    VipBenefitControlViewModel.DoPurchase();
                    SvipControlViewModel.DoPurchase();
                }
            }
        }

        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            // Invoke runs the assignment synchronously on the UI dispatcher, whichever thread
            // raised the event; the value is re-read from the account rather than taken from the
            // argument.
            Application.Current.Dispatcher.Invoke(() =>
            {
                GetPrivilegeStatus = UserAccountHelper.DefaultAccount.CurrentLPrivilegeStatus;
            });
        }

        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }

        public void GetLoginMessage()
        {
            // Funnels through the UserLoginStatus setter on the UI thread, so the name, VIP flag
            // and expiry text are rebuilt together.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
            });
        }



        private void OnClose()
        {
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged -= DefaultAccount_CurrentPrivilegeStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            CloseAction?.Invoke();
        }


        public async void AggregatePayment()
        {
            // Nothing happens until the account has loaded its privilege list.
            if (UserAccountHelper.DefaultAccount.Privileges is object)
            {
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.EvritraLY);
                PayResult purchaseResult = null;
                if (this.PayItemInfos.TryGetValue(this.SelectedPurchaseItem.StoreID, out var payResult))
                {
                    purchaseResult = payResult;
                }
                // The displayed price is parsed once and used both to validate the cache and to
                // override the privilege price.
                var payPrice = CommonLibrary.Tools.Utils.GetDoubleFromString(this.SelectedPurchaseItem.RealPrice);
                if (payPrice > 0)
                {
                    // The lifted comparison is false when no cached result exists, so the Remove
                    // then does nothing. For example, a cached PayAmount of 29.9 against a
                    // RealPrice of "39.9" discards the cached order. When payPrice is 0 or less, a
                    // cached result is kept as is.
                    if (!(purchaseResult?.PayAmount == payPrice))
                    {
                        purchaseResult = null;
                        PayItemInfos.Remove(this.SelectedPurchaseItem.StoreID);
                    }
                }
                if (purchaseResult == null)
                {
                    // The privilege whose Key equals the item's StoreID is priced with the parsed
                    // RealPrice when positive, then bought.
                    var privilegeItem =
                                   UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == this.SelectedPurchaseItem.StoreID);
                    if (payPrice > 0)
                    {
                        privilegeItem.DigitalPrice = payPrice;
                    }
                    purchaseResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                }
                if (purchaseResult is object)
                {
                    // For a failed result, a cached entry for the same StoreID replaces it; a
                    // second Purchase call runs only when that replacement is null.
                    if (!purchaseResult.IsSuccess)
                    {
                        if (this.PayItemInfos.TryGetValue(this.SelectedPurchaseItem.StoreID, out var cachedResult))
                        {
                            purchaseResult = cachedResult;
                        }
                        if (purchaseResult is null)
                        {
                            var privilegeItem =
                                   UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == this.SelectedPurchaseItem.StoreID);
                            if (payPrice > 0)
                            {
                                privilegeItem.DigitalPrice = payPrice;
                            }
                            purchaseResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                        }

                    }
                    this.ProcessResult(purchaseResult);
                    // Runs for both successful and failed results, keeping the latest order
                    // number.
                    this.PurchaseOrder = purchaseResult.PurchaseOrder;
                }
            }
        }
        /// <summary>
        /// All event arguments are ignored: any reported VIP purchase resets the shown flag,
        /// unsubscribes this handler so it runs at most once for this instance, detaches the status
        /// handlers, and closes the window.
        /// </summary>
        private void DefaultAccount_VipPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc, string source, bool isRenewal, string purchaseContent)
        {
            UserAccountHelper.DefaultAccount.IsHasShowVip = false;
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged -= DefaultAccount_CurrentPrivilegeStatusChanged;
            this.CloseAction.Invoke();
        }

        public void ProcessResult(PayResult payResult)
        {
        }
    }
}
