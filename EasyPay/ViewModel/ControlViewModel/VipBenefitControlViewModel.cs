/*
 * Backs a membership purchase panel: it mirrors the shared account's login and privilege state,
 * turns the loaded privilege items into a sorted plan list, and requests payment orders whose
 * result becomes a QR code. OnLoaded reads both statuses and subscribes to the account's change
 * events, and each change re-reads the state on the UI thread. A successful privilege load
 * rebuilds the plans and selects the most expensive one. A login success or a new selection runs
 * DoPurchase, which chooses signing, aggregate or partner payment. Successful results are cached
 * per StoreID in PayItemInfos so they can be reused. OnClose detaches the handlers and may open a
 * retention popup.
 */
using EasyPay.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Command;
using GoogleAnalysis.Shared;
using CommonLibrary.Enums;
using GalaSoft.MvvmLight.Messaging;
using EasyPay.Properties;
using EasyPay.Utils;
using HandyControl.Controls;
using EasyPay.View;
using EasyPay.Enums;
using HandyControl.Tools.Extension;

namespace EasyPay.ViewModel.ControlViewModel
{
    /// <summary>
    /// Uses members inherited from VipBaseViewModel, namely the product, enterprise and one-to-one
    /// lists, SelectedPurchaseItem, Result and CloseAction, and overrides its price hooks.
    /// </summary>
    public class VipBenefitControlViewModel : VipBaseViewModel
    {
        /// <summary>
        /// WeChat starts as the selected channel and IsAliPay starts false; only
        /// DoAlipaySigningPayment swaps the two flags.
        /// </summary>
        private bool isWechatPay = true;
        public bool IsShow618ActivityView = false;
        private int vipListSelectIndex;
        #region Property
        /// <summary>
        /// The setter raises no change notification, so bindings see item changes inside the
        /// existing collection but not a replaced instance. GetBenefitModels adds to it, so it must
        /// be assigned before that call.
        /// </summary>
        public ObservableCollection<BenefitModel> benefitPurchaseItems;
        public ObservableCollection<BenefitModel> BenefitPurchaseItems
        {
            get { return benefitPurchaseItems; }
            set
            {
                benefitPurchaseItems = value;
            }
        }

        /// <summary>
        /// Index 0 selects the first personal plan and any other index selects the first enterprise
        /// plan. A null or empty list leaves SelectedPurchaseItem unchanged, and the notification
        /// is raised after the selection is made.
        /// </summary>
        public int VipListSelectIndex
        {
            get { return vipListSelectIndex; }
            set
            {
                vipListSelectIndex = value;
                if (value == 0)
                {
                    if (this.ProductsPurchaseItems?.Count > 0)
                        SelectedPurchaseItem = ProductsPurchaseItems[0];
                }
                else
                {
                    if (EnterprisePurchaseItems?.Count > 0)
                        SelectedPurchaseItem = this.EnterprisePurchaseItems[0];
                }
                RaisePropertyChanged<int>(() => VipListSelectIndex);
            }
        }

        private string userName;
        public string UserName
        {
            get
            {
                // Only null is replaced by the fixed placeholder text; an empty string set by the
                // caller is returned as it is.
                return userName == null ? "未登录" : userName;
            }
            set
            {
                userName = value;
                RaisePropertyChanged(() => this.UserName);
            }
        }

        private bool isUserVip;
        public bool IsUserVip
        {
            get
            {
                return isUserVip;
            }
            set
            {
                isUserVip = value;
                this.RaisePropertyChanged("IsUserVip");
            }
        }

        private string expireDate;
        public string ExpireDate
        {
            get
            {
                return expireDate;
            }
            set
            {
                expireDate = value;
                this.RaisePropertyChanged("ExpireDate");
            }
        }

        /// <summary>
        /// Set before the plans load to request an immediate purchase. GeneratePrivilege consumes
        /// it once, resets it to false and starts Login. No change notification is raised.
        /// </summary>
        private bool isRightNowBuy;
        public bool IsRightNowBuy
        {
            get
            {
                return isRightNowBuy;
            }
            set { isRightNowBuy = value; }
        }

        private bool isDispalyLoginView;
        public bool IsDispalyLoginView
        {
            get
            {
                return this.isDispalyLoginView;
            }
            set
            {
                // MVVM Light's Set raises PropertyChanged only when the value differs, and with
                // broadcast true it also sends a PropertyChangedMessage through the Messenger; the
                // other Set-based properties behave the same way.
                this.Set<bool>("IsDispalyLoginView", ref this.isDispalyLoginView, value, true);
            }
        }

        private bool isAliPay;
        public bool IsAliPay
        {
            get
            {
                return this.isAliPay;
            }
            set
            {
                this.Set<bool>("IsAliPay", ref this.isAliPay, value, true);
            }
        }

        public bool IsWechatPay
        {
            get
            {
                return this.isWechatPay;
            }
            set
            {
                this.Set<bool>("IsWechatPay", ref this.isWechatPay, value, true);
            }
        }

        private BitmapImage qRCode;
        public BitmapImage QRCode
        {
            get
            {
                return this.qRCode;
            }
            set
            {
                this.Set<BitmapImage>("QRCode", ref this.qRCode, value, true);
            }
        }

        /// <summary>
        /// Records the channel name of the last order attempt and is written by each payment method
        /// before its request; PurchaseOrder below keeps the order id from the last result.
        /// </summary>
        public string PayChannel
        {
            get;
            set;
        }

        public string PurchaseOrder
        {
            get;
            set;
        }

        private bool isShowDisconnect;
        public bool IsShowDisconnect
        {
            get
            {
                return this.isShowDisconnect;
            }
            set
            {
                this.Set<bool>("IsShowDisconnect", ref this.isShowDisconnect, value, true);
            }
        }

        private bool isShowProgressBar;
        public bool IsShowProgressBar
        {
            get
            {
                return this.isShowProgressBar;
            }
            set
            {
                this.Set<bool>("IsShowProgressBar", ref this.isShowProgressBar, value, true);
            }
        }

        /// <summary>
        /// Computed on every read with no backing field, so bindings refresh only because the
        /// UserLoginStatus setter raises its name; OnClose also uses it to skip the retention popup
        /// for existing members.
        /// </summary>
        public bool IsShowAlReadyBuy
        {
            get
            {
                return UserLoginStatus == EasyPay.Enums.LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsVIP;
            }
        }

        /// <summary>
        /// Login also checks this flag, besides the login call's own result, when deciding whether
        /// to continue into DoPurchase.
        /// </summary>
        public bool IsReadyToBuy
        {
            get
            {
                return UserLoginStatus == EasyPay.Enums.LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null;
            }
        }

        public bool IsEvritraLyPay
        {
            get
            {
                return UserAccountHelper.IsEvritraLYMode;
            }
        }

        /// <summary>
        /// Captured once in the constructor from the account; the setter raises nothing. It selects
        /// the win32 branches in pricing, plan building and Login.
        /// </summary>
        private Platform currentPlatfrom;
        public Platform CurrentPlatfrom
        {
            get
            {
                return this.currentPlatfrom;
            }
            set
            {
                this.currentPlatfrom = value;
            }
        }

        private LoginStatus loginStatus;
        public LoginStatus UserLoginStatus
        {
            get { return loginStatus; }
            set
            {
                // The dependent visibility flags are announced right after the field changes,
                // before the user fields below are refreshed.
                loginStatus = value;

                RaisePropertyChanged("IsShowCircleProgress");

                RaisePropertyChanged("IsShowAlReadyBuy");

                RaisePropertyChanged("IsReadyToBuy");

                RaisePropertyChanged("UserLoginStatus");
                // This runs before UserName, IsUserVip and ExpireDate are refreshed. When the
                // status is Suc it already calls DoPurchase, so an order request starts on every
                // assignment of Suc, including the repeated ones from GetLoginMessage.
                OnPropertyChanged("UserLoginStatus");
                // Assumes DefaultAccount.User is non-null whenever the status is Suc, because it
                // is dereferenced here without a check.
                if (loginStatus == LoginStatus.Suc)
                {
                    // ShowName is preferred, and UserName is used when ShowName is null, empty or
                    // whitespace. In IsEvritraLyPay mode a fixed prefix is added in front of the
                    // chosen name.
                    UserName = string.IsNullOrWhiteSpace(UserAccountHelper.DefaultAccount.User.ShowName) ? UserAccountHelper.DefaultAccount.User.UserName : UserAccountHelper.DefaultAccount.User.ShowName;
                    if (IsEvritraLyPay)
                    {
                        UserName = "Evritra " + UserName;
                    }

                    IsUserVip = UserAccountHelper.DefaultAccount.User.IsVIP;
                    // Forever members get a fixed text. Otherwise ExpiredDate is appended to a
                    // label as the account returns it, with no formatting here.
                    if (UserAccountHelper.DefaultAccount.User.IsForeverVIP)
                    {
                        ExpireDate = "永不过期";
                    }
                    else
                    {
                        ExpireDate = "到期时间: " + UserAccountHelper.DefaultAccount.User.ExpiredDate;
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

        public PrivilegeStatus getPrivilegeStatus;
        public PrivilegeStatus GetPrivilegeStatus
        {
            get { return getPrivilegeStatus; }
            set
            {
                // Announces the three visibility flags that derive from this status;
                // IsShowCircleProgress also depends on UserLoginStatus.
                getPrivilegeStatus = value;

                RaisePropertyChanged("IsShowCircleProgress");

                RaisePropertyChanged("IsShowReloading");

                RaisePropertyChanged("IsShowVIPPrivilege");
            }
        }

        /// <summary>
        /// True while either load is pending. For example, privileges at Suc with login at Loading
        /// still shows the spinner.
        /// </summary>
        public bool IsShowCircleProgress
        {
            get
            {
                return GetPrivilegeStatus == PrivilegeStatus.Loading || UserLoginStatus == LoginStatus.Loading;
            }
        }

        public bool IsShowReloading
        {
            get
            {
                return GetPrivilegeStatus == PrivilegeStatus.Fail;
            }
        }

        public bool IsShowVIPPrivilege
        {
            get
            {
                return GetPrivilegeStatus == PrivilegeStatus.Suc;
            }
        }

        /// <summary>
        /// True only when the A/B value is exactly "b"; every other value hides the enterprise
        /// section and shows the alternative through IsNoShowEnporePrivilege.
        /// </summary>
        public bool IsShowEnporePrivilege
        {
            get
            {
                return UserAccountHelper.ABSemIsShowEnporePrivilege.Equals("b");
            }
        }

        public bool IsNoShowEnporePrivilege
        {
            get
            {
                return !IsShowEnporePrivilege;
            }
        }

        private string bDSEMHeaderStr;
        public string BDSEMHeaderStr
        {
            get
            {
                // The getter recomputes the header from IsShowEnporePrivilege on every read. A
                // value assigned through the setter is overwritten on the next read, so the setter
                // serves only to raise the notification.
                if (IsShowEnporePrivilege)
                {
                    bDSEMHeaderStr = "个人会员";
                }
                else
                {
                    bDSEMHeaderStr = "会员中心";
                }
                return bDSEMHeaderStr;
            }
            set
            {
                bDSEMHeaderStr = value;
                RaisePropertyChanged(() => this.BDSEMHeaderStr);
            }
        }
        public bool IsShowSubcribe
        {
            get
            {
                // Subscription content is shown only on the win32 platform captured at
                // construction.
                return CurrentPlatfrom == Platform.win32;
            }
        }

        private bool purchaseDoubleClickPrevent;

        /// <summary>
        /// While this is true, CanPurchase reports false even when a plan is selected.
        /// </summary>
        public bool PurchaseDoubleClickPrevent
        {
            get { return purchaseDoubleClickPrevent; }
            set { purchaseDoubleClickPrevent = value; }
        }



        public string BannerTitle
        {
            get
            {
                return "购买永久会员";
            }
        }

        public string BannerDescription
        {
            get
            {
                return "可畅享终身VIP专属权益";
            }
        }

        private bool isAllowSubscriptions;
        /// <summary>
        /// Reset to false at the start of every DoPurchase, and set to true only when a signing
        /// plan is chosen by a user who is already a member.
        /// </summary>
        public bool IsAllowSubscriptions
        {
            get { return isAllowSubscriptions; }
            set
            {
                isAllowSubscriptions = value;
                RaisePropertyChanged("IsAllowSubscriptions");
            }
        }

        #endregion

        #region 命令定义
        /// <summary>
        /// All commands except OneToOneCheckCommand are created in the constructor.
        /// </summary>
        public RelayCommand LoadCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }

        public RelayCommand LoginCommand { get; set; }

        public RelayCommand AliPayCommand { get; set; }

        public RelayCommand WechatCommand { get; set; }

        public RelayCommand PriceSelectionChangeCommand { get; set; }

        public RelayCommand BenefitSelectionChangeCommand { get; set; }
        public RelayCommand OneToOneCheckCommand { get; set; }
        #endregion

        /// <summary>
        /// Holds successful payment results keyed by StoreID. ProcessResult stores only the first
        /// success per key. The payment methods reuse an entry only when its PayAmount still
        /// matches the plan's RealPrice. OnProductPriceChanged removes entries, and OnClose reads
        /// them for the popup.
        /// </summary>
        private Dictionary<string, PayResult> PayItemInfos;


        #region constructor
        //VIP权益

        //选中的Benefitmodel
        private BenefitModel selectedBenefitItem;
        /// <summary>
        /// Raises its notification on every assignment, even when the same item is set again.
        /// </summary>
        public virtual BenefitModel SelectedBenefitItem
        {
            get { return selectedBenefitItem; }
            set
            {
                selectedBenefitItem = value;
                RaisePropertyChanged("SelectedBenefitItem");
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public VipBenefitControlViewModel()
        {
            // The cache must exist before any command can run, because the payment and close paths
            // read it without a null check.
            this.PayItemInfos = new Dictionary<string, PayResult>();
            // Read once here, so later platform changes on the account are not seen by this
            // instance.
            CurrentPlatfrom = UserAccountHelper.DefaultAccount.CurrentPlatform;
            LoadCommand = new RelayCommand(OnLoaded);
            CloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
            PriceSelectionChangeCommand = new RelayCommand(PriceSelectionChange);
            BenefitSelectionChangeCommand = new RelayCommand(BenefitSelectionChange);
        }
        /// <summary>
        /// 属性更改.
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The property name is ignored. Any call made while the login status is Suc starts
            // DoPurchase, and in the shown code only the UserLoginStatus setter calls this.
            if (UserLoginStatus == LoginStatus.Suc)
            {
                DoPurchase();
            }
        }
        private void BenefitSelectionChange()
        {

        }

        public async void OnLoaded()
        {
            // The tracking event is sent first. Both statuses are then read synchronously through
            // the dispatcher, so the flags are correct before any price request is awaited.
            AnalysisServices.SendDataBuriedPoint("VIP页面");
            GetLoginMessage();
            GetPrivilegeMessage();

            // On win32 IsShowDiscount is always true, so IsShowDiscountNative is true and the
            // fixed price ids are requested. On other platforms a load that failed earlier is
            // retried instead.
            if (IsShowDiscountNative)
            {
                GetItemPriceById();
            }
            else
            {
                if (GetPrivilegeStatus == PrivilegeStatus.Fail)
                {
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem();
                }
            }

            // Handlers are attached only after the awaited reload above. A status change raised
            // during that await reaches this instance only through the explicit reads made
            // earlier.
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;
            UserAccountHelper.StartTimer();
            // Left on here; the payment methods switch it off once they have a result.
            IsShowProgressBar = true;
        }

        private void DefaultAccount_VipPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc, string source, bool isRenewal, string purchaseContent)
        {
            (UserAccountHelper.DefaultAccount as BaseUserAccount).IsHasShowVip = false;
            // Clears the account's shown flag and detaches itself, so one subscription runs this
            // at most once.
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
        }

        /// <summary>
        /// 关闭VIP页面延时显示 会员详情页 showVipInfo是否显示会员信息
        /// </summary>
        private async void CloseVIPPage4ForeverVIP(bool showVipInfo = true)
        {
            // Waits for a forced user-info refresh before closing, so the membership details
            // opened afterwards reflect the new status. Result is set before the close.
            await UserAccountHelper.DefaultAccount.GetUserInfo(true);
            Result = true;
            // Closing and showing the details run on the UI thread through the dispatcher,
            // whatever thread the await resumed on.
            Application.Current.Dispatcher.Invoke(() =>
            {
                (UserAccountHelper.DefaultAccount as BaseUserAccount).IsHasShowVip = false;
                CloseAction?.Invoke();
                if (showVipInfo)
                {
                    UserAccountHelper.DefaultAccount.ShowVipInfo();
                }
            });
        }

        private async void Login()
        {
            // "0" is always broadcast on the "LoginStatue" token first. Only a Fail status on
            // win32 goes further; Suc, Loading and other platforms stop after this message.
            Messenger.Default.Send<string>("0", "LoginStatue");
            if (UserLoginStatus == LoginStatus.Fail)
            {
                if (CurrentPlatfrom == Platform.win32)
                {
                    if (UserAccountHelper.IsEvritraLYMode)
                    {
                        // In IsEvritraLYMode an automatic login replaces the dialog. Its outcome
                        // is broadcast as "1" or "-1" on the same token, and the method returns
                        // without showing the dialog.
                        var LoginSuccess = await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(false, false);
                        if (LoginSuccess)
                        {
                            Messenger.Default.Send<string>("1", "LoginStatue");
                        }
                        else
                        {
                            Messenger.Default.Send<string>("-1", "LoginStatue");
                        }

                        // Either the call's own result or the current account state allows the
                        // purchase, so a login reported through the status events still proceeds.
                        if (IsReadyToBuy || LoginSuccess)
                        {
                            DoPurchase();
                        }
                        return;
                    }
                    // Shows the HandyControl login dialog in the host registered as
                    // "VIPProductsControl" and waits for its bool result.
                    var loginResult = await Dialog.Show<UserLogin>("VIPProductsControl").Initialize<UserLoginViewModel>(v => { }).GetResultAsync<bool>();
                    if (IsReadyToBuy || loginResult)
                    {
                        DoPurchase();
                    }
                }
            }
        }

        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            // The event argument is ignored, and the current status is read again from the
            // account.
            GetPrivilegeMessage();
        }

        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }

        public void GetLoginMessage()
        {
            // Marshals to the UI thread, so status events raised on worker threads update bound
            // properties safely. The login view is shown unless the status is Suc and a user
            // object exists.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
                if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null)
                {
                    IsDispalyLoginView = false;
                }
                else
                {
                    IsDispalyLoginView = true;
                }

            });
        }

        public void GetPrivilegeMessage()
        {
            // Only a Suc status rebuilds the plans; Loading and Fail update the visibility flags
            // only.
            Application.Current.Dispatcher.Invoke(() =>
            {
                GetPrivilegeStatus = UserAccountHelper.DefaultAccount.CurrentLPrivilegeStatus;
                if (GetPrivilegeStatus == PrivilegeStatus.Suc)
                {
                    GeneratePrivilege();
                }
            });
        }

        public bool IsShowDiscount
        {
            get
            {
                // Always true on win32. Elsewhere it needs a non-empty privilege list whose first
                // item has Unit "CNY"; for example, a first item with Unit "USD" gives false.
                return CurrentPlatfrom == Platform.win32 || (UserAccountHelper.DefaultAccount.Privileges != null && UserAccountHelper.DefaultAccount.Privileges.Count() > 0 && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY");
            }
        }

        public bool IsShowDiscountNative
        {
            get
            {
                return IsShowDiscount && CurrentPlatfrom == Platform.win32;
            }
        }

        public bool IsShowDiscountMicrosoft
        {
            get
            {
                return IsShowDiscount && CurrentPlatfrom == Platform.uwp;
            }
        }

        public bool IsShowDiscountNativePut
        {
            get
            {
                // Together with IsNotShowDiscountNativePut below, this splits the native case
                // exactly. Both require IsShowDiscountNative, and their platform tests are
                // complements, so exactly one is true whenever native discounts show.
                return IsShowDiscountNative && (UserAccountHelper.CurrentPlatform == DataServicesPlatform.hwbonly || UserAccountHelper.CurrentPlatform == DataServicesPlatform.ptwinlocal || UserAccountHelper.IsPutPlatform);
            }
        }

        public bool IsNotShowDiscountNativePut
        {
            get
            {
                return IsShowDiscountNative && UserAccountHelper.CurrentPlatform != DataServicesPlatform.ptwinlocal && UserAccountHelper.CurrentPlatform != DataServicesPlatform.hwbonly && !UserAccountHelper.IsPutPlatform;
            }
        }

        /// <summary>
        /// present vip a && all platform show vip price && 中文区 指定平台价格
        /// </summary>
        public void GeneratePrivilege()
        {
            // Does nothing while Privileges is null. Otherwise the three lists are cleared, which
            // requires the base class to have created them.
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                RaisePropertyChanged("IsShowDiscount");
                RaisePropertyChanged("IsShowDiscountNative");
                RaisePropertyChanged("IsShowDiscountMicrosoft");
                ProductsPurchaseItems.Clear();
                EnterprisePurchaseItems.Clear();
                OneToOneServerPurchaseItems.Clear();
                // On non-win32 platforms the first pass reprices the shared PrivilegeItem objects
                // in place. OriginalPrice is rebuilt from Price each time, so running this again
                // does not stack the markups.
                foreach (var item in UserAccountHelper.DefaultAccount.Privileges.ToArray())
                {
                    if (CurrentPlatfrom != Platform.win32)
                    {
                        RepricingProduct(item);
                        RepricingOriginalPrice(item);
                    }
                }
                var ABType = UserAccountHelper.ABIsLimitedTimeBuyPermanentVip;

                foreach (var item in UserAccountHelper.DefaultAccount.Privileges.ToArray())
                {
                    // win32 items are added as they are, whatever their VIPType, with Price kept
                    // without a currency symbol and no recommendation flag.
                    if (CurrentPlatfrom == Platform.win32)
                    {
                        ProductsPurchaseItems.Add(new PurchaseItem()
                        {
                            Price = item.Price,
                            RealPrice = item.Price,
                            DisplayPrice = item.Price,
                            Name = item.Title,
                            StoreID = item.Key,
                            VIPType = item.VIPType,
                            Key = item.Key,
                        });
                    }
                    else
                    {

                        var name = item.Title;
                        // Outside win32, only items with a VIPType handled below are listed, and
                        // items without a VIPType or with another value are dropped. The label
                        // comes from an application resource and is null when the key is missing.
                        if (item.VIPType.HasValue)
                        {
                            switch (item.VIPType.Value)
                            {
                                case -7:
                                    name = GetI18NString("VIP_Week");
                                    // For this type, as for month, try-week and triennium, Price
                                    // shows OriginalPrice, while the other types show the real
                                    // price in both fields.
                                    ProductsPurchaseItems.Add(new PurchaseItem()
                                    {
                                        Price = "¥" + item.OriginalPrice,
                                        RealPrice = item.Price,
                                        DisplayPrice = item.Price,
                                        Name = name,
                                        StoreID = item.Key,
                                        VIPType = item.VIPType,
                                        Key = item.Key,
                                    });
                                    break;
                                case VipProductItemType.VIPPERMANENTS:
                                    name = GetI18NString("VIP_Fever");
                                    // The permanent plan is the only one marked recommended, and
                                    // it carries the A/B value read above.
                                    var item2 = new PurchaseItem()
                                    {
                                        Price = "¥" + item.Price,
                                        RealPrice = item.Price,
                                        DisplayPrice = item.Price,
                                        Name = name,
                                        StoreID = item.Key,
                                        VIPType = item.VIPType,
                                        Key = item.Key,
                                        AbTtest = ABType,
                                        IsRecommand = true
                                    };
                                    ProductsPurchaseItems.Add(item2);
                                    break;
                                case VipProductItemType.VIPMONTH:
                                    name = GetI18NString("VIP_Month");
                                    ProductsPurchaseItems.Add(new PurchaseItem()
                                    {
                                        Price = "¥" + item.OriginalPrice,
                                        RealPrice = item.Price,
                                        DisplayPrice = item.Price,
                                        Name = name,
                                        StoreID = item.Key,
                                        VIPType = item.VIPType,
                                        Key = item.Key,
                                    });
                                    break;
                                case VipProductItemType.VIPQUARTER:
                                    name = GetI18NString("VIP_Quarter");
                                    var item1 = new PurchaseItem()
                                    {
                                        Price = "¥" + item.Price,
                                        RealPrice = item.Price,
                                        DisplayPrice = item.Price,
                                        Name = name,
                                        StoreID = item.Key,
                                        VIPType = item.VIPType,
                                        Key = item.Key,
                                        IsRecommand = false
                                    };
                                    ProductsPurchaseItems.Add(item1);
                                    break;
                                case VipProductItemType.HALFYEAR:
                                    name = GetI18NString("VIP_SixMonths");
                                    // In Is618ActivityGroupC the half-year item is given the
                                    // quarter label.
                                    if (ActivityHelp.Is618ActivityGroupC)
                                    {
                                        name = GetI18NString("VIP_Quarter");
                                    }
                                    ProductsPurchaseItems.Add(new PurchaseItem()
                                    {
                                        Price = "¥" + item.Price,
                                        RealPrice = item.Price,
                                        DisplayPrice = item.Price,
                                        Name = name,
                                        StoreID = item.Key,
                                        VIPType = item.VIPType,
                                        Key = item.Key,
                                    });
                                    break;
                                case VipProductItemType.VIPYEAR:
                                    name = GetI18NString("VIP_Year");
                                    var item3 = new PurchaseItem()
                                    {
                                        Price = "¥" + item.Price,
                                        RealPrice = item.Price,
                                        DisplayPrice = item.Price,
                                        Name = name,
                                        StoreID = item.Key,
                                        VIPType = item.VIPType,
                                        Key = item.Key,
                                        IsRecommand = false
                                    };
                                    ProductsPurchaseItems.Add(item3);
                                    break;
                                case VipProductItemType.TryWeek:
                                    name = GetI18NString("VIP_Week");
                                    ProductsPurchaseItems.Add(new PurchaseItem()
                                    {
                                        Price = "¥" + item.OriginalPrice,
                                        RealPrice = item.Price,
                                        DisplayPrice = item.Price,
                                        Name = name,
                                        StoreID = item.Key,
                                        VIPType = item.VIPType,
                                        Key = item.Key,
                                    });
                                    break;
                                case VipProductItemType.Triennium:
                                    // Triennium items are listed only for key "0406", and other
                                    // keys of this type are dropped.
                                    if (item.Key == "0406")
                                    {
                                        name = GetI18NString("VIP_Triennium");
                                        ProductsPurchaseItems.Add(new PurchaseItem()
                                        {
                                            Price = "¥" + item.OriginalPrice,
                                            RealPrice = item.Price,
                                            DisplayPrice = item.Price,
                                            Name = name,
                                            StoreID = item.Key,
                                            VIPType = item.VIPType,
                                            Key = item.Key,
                                        });
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                // Sorts by DigitalDisplayPrice, highest first, into a new collection, so the
                // notification must be raised by hand. For example, plans priced 98, 298 and 30
                // are listed as 298, 98, 30.
                ProductsPurchaseItems = new ObservableCollection<PurchaseItem>(ProductsPurchaseItems.OrderByDescending(v => { return v.DigitalDisplayPrice; }).ToList());
                RaisePropertyChanged("ProductsPurchaseItems");

                var first = ProductsPurchaseItems.FirstOrDefault();
                if (first != null)
                {
                    // The highest-priced plan becomes the selection; an empty list keeps the
                    // previous one.
                    this.SelectedPurchaseItem = first;
                }
                // Starts the requested immediate purchase only once a plan is selectable; clearing
                // the flag first keeps later rebuilds from starting Login again.
                if (IsRightNowBuy && CanPurchase(null))
                {
                    IsRightNowBuy = false;
                    Login();
                }
                UpdateProductDiscountInformation();
            }
        }

        public bool CanPurchase(string arg)
        {
            // The argument is ignored. A plan must be selected and the double-click guard must be
            // off.
            return SelectedPurchaseItem != null && !PurchaseDoubleClickPrevent;
        }

        protected string GetI18NString(string i18NKey)
        {
            // Returns null for a blank key or a missing resource, and otherwise the resource's
            // ToString text.
            if (!string.IsNullOrWhiteSpace(i18NKey))
            {
                if (Application.Current.Resources.Contains(i18NKey))
                {
                    return Application.Current.Resources[i18NKey].ToString();
                }
                return null;
            }
            return null;
        }
        public async void OnClose()
        {
            AnalysisServices.SendDataBuriedPoint("VIP页面-关闭");
            BaseUserAccount account = UserAccountHelper.DefaultAccount as BaseUserAccount;
            // Handlers are detached before any early return, so status events stop reaching a
            // closed panel.
            account.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            account.CurrentPrivilegeStatusChanged -= DefaultAccount_CurrentPrivilegeStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            // Current members, an unsuccessful privilege load, or the NotRemindAgain setting close
            // the panel immediately with Result true and no popup.
            if (IsShowAlReadyBuy || GetPrivilegeStatus != PrivilegeStatus.Suc || Settings.Default.NotRemindAgain)
            {
                Result = true;
                account.IsHasShowVip = false;
                CloseAction?.Invoke();
                return;
            }
            account.IsHasShowVip = false;
            // The panel closes before the popup opens, and Result stays unset unless the popup
            // runs to completion.
            CloseAction?.Invoke();
            AnalysisServices.SendDataBuriedPoint("促销窗");

            if (ActivityHelp.Is618ActivityGroupC)
                return;

            // The popup offers the plan with VIPType 24; if that plan is not listed, no popup is
            // shown.
            if (ProductsPurchaseItems.Count > 0)
            {
                var keepVipItem = ProductsPurchaseItems.FirstOrDefault(y => y.VIPType.Equals(LicenseConfig.VipTypes.Year2));
                // 缺少对应会员配置时 不弹留客弹窗 兼容本地化配置中的报错
                if (keepVipItem == null)
                    return;
                // The popup is hosted in the account's WindowKey host, and it receives the cached
                // payment result for that plan when one exists.
                await Dialog.Show<KeepPopupWindow>(account.WindowKey).Initialize<KeepPopupViewModel>(x =>
                {
                    x.SelectedPurchaseItem = keepVipItem;
                    //中台优惠信息
                    if (PayItemInfos.TryGetValue(x.SelectedPurchaseItem.StoreID, out PayResult payResult))
                    {
                        x.MaxPrirePayResult = payResult;
                    }
                }).GetResultAsync<bool>();
                Result = true;
            }
        }

        public async void OnAliPay()
        {
            // Signing plans are skipped here, because DoPurchase sends them through
            // DoAlipaySigningPayment.
            if (SelectedPurchaseItem.IsSigning)
            { return; }
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                // Sets the Alipay pay type, finds the privilege whose Key equals the selected
                // StoreID, requests the order, and shows the result as a QR code or as the
                // disconnect state.
                PayChannel = "alipay";
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => { return LoginType.ALI; });
                var item = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => { return v.Key == SelectedPurchaseItem.StoreID; });
                var result = await UserAccountHelper.DefaultAccount.Purchase(item);
                ProcessResult(result);
                PurchaseOrder = result.PurchaseOrder;
                IsShowProgressBar = false;
            }
        }

        public async void OnWechat()
        {
            if (SelectedPurchaseItem.IsSigning)
            { return; }
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                PayChannel = "wechat";
                IsShowProgressBar = true;
                // Same flow as OnAliPay, with the WeChat pay type and channel name.
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => { return LoginType.Wechat; });
                var item = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => { return v.Key == SelectedPurchaseItem.StoreID; });
                var result = await UserAccountHelper.DefaultAccount.Purchase(item);
                ProcessResult(result);
                PurchaseOrder = result.PurchaseOrder;
                IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// 聚合支付下单
        /// </summary>
        public async void AggregatePayment(bool isRetry = false)
        {
            // PayChannel is set to the name of a fixed DataServicesPlatform value, and the pay
            // type is set before any order is requested.
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                PayChannel = DataServicesPlatform.lenovoly.ToString();
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => { return LoginType.EvritraLY; });
                PayResult payResult = null;
                // A cached result is reused only while it matches the price. For example, with a
                // cached PayAmount of 98 and a RealPrice now of "68", the entry is removed and a
                // new order is requested at 68.
                if (PayItemInfos.TryGetValue(SelectedPurchaseItem.StoreID, out PayResult cachedPayResult))
                {
                    payResult = cachedPayResult;
                }
                //取应付金额.
                var price = CommonLibrary.Tools.Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);
                //价格必须大于0, 不用优惠券的时候.
                if (price > 0)
                {
                    if (payResult == null || payResult.PayAmount != price)
                    {
                        payResult = null;
                        PayItemInfos.Remove(SelectedPurchaseItem.StoreID);
                    }
                }

                if (payResult == null)
                {
                    var item = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => { return v.Key == SelectedPurchaseItem.StoreID; });
                    if (price > 0)
                    {
                        // The shared privilege object is given the selected plan's RealPrice
                        // before Purchase, so the request carries the amount shown for that plan.
                        item.DigitalPrice = price;
                    }
                    payResult = await UserAccountHelper.DefaultAccount.Purchase(item);
                }

                if (payResult != null && payResult.IsSuccess)
                {
                    ProcessResult(payResult);
                    PurchaseOrder = payResult.PurchaseOrder;
                    IsShowProgressBar = false;
                }
                else if (!isRetry)
                {
                    // An unsuccessful or null result calls this method once more, which repeats
                    // the whole request; a second unsuccessful result goes to ProcessResult, which
                    // shows the disconnect state.
                    AggregatePayment(true);
                }
                else if (payResult != null)
                {
                    ProcessResult(payResult);
                    IsShowProgressBar = false;
                }
            }
        }

        /// <summary>
        /// 联盟聚合支付
        /// </summary>
        public async void HWLAggregatePayment()
        {
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                // PayChannel takes the current platform name, and WeChat is the default pay type.
                PayChannel = UserAccountHelper.CurrentPlatform.ToString();
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => { return LoginType.Wechat; });//默认使用微信
                PayResult payResult = null;
                if (PayItemInfos.TryGetValue(SelectedPurchaseItem.StoreID, out PayResult cachedPayResult))
                {
                    payResult = cachedPayResult;
                }
                //取应付金额.
                var price = CommonLibrary.Tools.Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);
                //价格必须大于0, 不用优惠券的时候.
                if (price > 0)
                {
                    if (payResult == null || payResult.PayAmount != price)
                    {
                        payResult = null;
                        PayItemInfos.Remove(SelectedPurchaseItem.StoreID);
                    }
                }

                if (payResult == null)
                {
                    var item = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => { return v.Key == SelectedPurchaseItem.StoreID; });
                    if (price > 0)
                    {
                        item.DigitalPrice = price;
                    }
                    payResult = await UserAccountHelper.DefaultAccount.Purchase(item);
                }

                // Unlike AggregatePayment, there is no retry. Any non-null result, including a
                // failed one, goes to ProcessResult, which shows the disconnect state on failure.
                if (payResult != null)
                {
                    ProcessResult(payResult);
                    PurchaseOrder = payResult.PurchaseOrder;
                    IsShowProgressBar = false;
                }
            }
        }

        public void ProcessResult(PayResult payResult)
        {
            // The result must be non-null, because it is dereferenced before any check.
            if (payResult.IsSuccess)
            {
                IsShowDisconnect = false;
                var price = CommonLibrary.Tools.Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);
                // A QR code is drawn only when RealPrice is above zero and equals PayAmount. For
                // example, a RealPrice of "98" with a PayAmount of 98 draws it from
                // SuccessMessage, while a zero price or a mismatch keeps the previous code.
                if (price > 0 && payResult != null && payResult.PayAmount == price)
                {
                    QRCode = QRCodeHelper.Code(payResult.SuccessMessage, 5, 8);
                }
                if (SelectedPurchaseItem.StoreID != null)
                {
                    // Only the first success per StoreID is cached, and later successes for the
                    // same plan do not replace it.
                    if (PayItemInfos?.ContainsKey(SelectedPurchaseItem.StoreID) == false)
                    {
                        PayItemInfos.Add(SelectedPurchaseItem.StoreID, payResult);
                    }
                }
            }
            else
            {
                // On failure the disconnect notice is shown and the old code is cleared, so a
                // stale QR code cannot be scanned.
                IsShowDisconnect = true;
                QRCode = null;
            }
        }

        public void DoPurchase()
        {
            IsAllowSubscriptions = false;

            // Falls back to the first listed plan when none is selected, and stops if no plans
            // exist.
            if (SelectedPurchaseItem == null)
            {
                if (ProductsPurchaseItems == null || ProductsPurchaseItems.Count == 0)
                {
                    return;
                }
                SelectedPurchaseItem = ProductsPurchaseItems[0];
            }
            if (UserAccountHelper.DefaultAccount.User == null)
            {
                return;
            }
            // Signing plans take the Alipay signing route. Otherwise IsEvritraLYMode chooses
            // aggregate payment and put platforms choose partner payment; plain win32 does nothing
            // here and waits for the AliPay or WeChat commands.
            if (SelectedPurchaseItem.IsSigning)
            {
                DoAlipaySigningPayment();
                return;
            }
            if (UserAccountHelper.IsEvritraLYMode)
            {
                AggregatePayment();
            }
            else if (UserAccountHelper.IsPutPlatform)
            {
                HWLAggregatePayment();
            }
        }

        private void DoAlipaySigningPayment()
        {
            // Existing members get IsAllowSubscriptions and no code. Only a NationUserAccount can
            // produce a signing code, and other account types leave the view unchanged.
            if (UserAccountHelper.DefaultAccount.User.IsVIP)
            {
                IsAllowSubscriptions = true;
                return;
            }
            if (UserAccountHelper.DefaultAccount is NationUserAccount account)
            {
                IsWechatPay = false;
                IsAliPay = true;
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => { return EasyPay.Enums.LoginType.ALI; });
                string signStr = string.Empty;

                // SignTheContractFirst requests the direct signing code, and every other signing
                // model requests the regular one. The returned Base64 text is decoded into the QR
                // image.
                if (SelectedPurchaseItem.AlipaySigningConfigModel.SigningModel == SigningEnum.SignTheContractFirst)
                {
                    signStr = account.GetAlipayDirectSigningPlayCode(SelectedPurchaseItem.AlipaySigningConfigModel);
                }
                else
                {
                    signStr = account.GetAlipaySigningCode(SelectedPurchaseItem.AlipaySigningConfigModel);
                }
                QRCode = ImageHelp.ConvertBase64ToImage(signStr);
                IsShowProgressBar = false;
            }
        }

        private void PriceSelectionChange()
        {
            // Each change of plan runs DoPurchase, so a new order is requested for the newly
            // selected plan.
            DoPurchase();
        }

        /// <summary>
        /// 价格发生了改变.
        /// </summary>
        /// <param name="purchaseItem"></param>
        protected override void OnProductPriceChanged(PurchaseItem purchaseItem)
        {
            // The cached result is dropped first, so the next order uses the new amount. A new
            // order is made only when the changed item is the selected instance, compared by
            // reference.
            PayItemInfos.Remove(purchaseItem.StoreID);
            if (purchaseItem == SelectedPurchaseItem)
            {
                DoPurchase();
            }
        }

        protected override void RepricingProduct(PrivilegeItem item)
        {
            // Only the listed platforms use configured prices, and every other platform keeps the
            // server price unchanged.
            switch (UserAccountHelper.CurrentPlatform)
            {
                case DataServicesPlatform.vmall:
                case DataServicesPlatform.zstore:
                case DataServicesPlatform.zstoreb:
                case DataServicesPlatform.coolpdf:
                case DataServicesPlatform.ustore:
                case DataServicesPlatform.hwbwin:
                case DataServicesPlatform.ptwclocal:
                case DataServicesPlatform.ptwpolocal:
                case DataServicesPlatform.ptwsp:
                case DataServicesPlatform.ptwin:
                case DataServicesPlatform.ptwda:
                case DataServicesPlatform.ptwci:
                case DataServicesPlatform.ptwca:
                    break;
                default:
                    return;
            }
            if (item.VIPType.HasValue)
            {
                int tmpNumPrice;
                // Looks up the price by platform name, the "BenefitVip" section and the VIPType. A
                // missing or non-integer value such as "98.5" leaves the item untouched, while
                // "98" sets Price to "98" and DigitalPrice to 98.
                if (!int.TryParse(GetPriceConfigHelper.Instance.GetPriceByVipType(UserAccountHelper.CurrentPlatform.ToString(), "BenefitVip", item.VIPType.Value.ToString()), out tmpNumPrice))
                {
                    return;
                }
                item.Price = tmpNumPrice.ToString();

                double result;
                if (double.TryParse(item.Price, out result))
                {
                    item.DigitalPrice = result;
                }
            }
        }

        //vip优惠 原价
        protected override void RepricingOriginalPrice(PrivilegeItem item)
        {
            if (item.VIPType.HasValue)
            {
                var price = Convert.ToDouble(item.Price);
                switch (item.VIPType.Value)
                {
                    case -7:
                        item.OriginalPrice = $"{price + 10.00}";
                        break;
                    case VipProductItemType.VIPMONTH:
                        item.OriginalPrice = $"{price + 10.00}";
                        break;
                    case VipProductItemType.VIPQUARTER:
                        item.OriginalPrice = $"{price + 10.00}";
                        break;
                    case VipProductItemType.VIPYEAR:
                        item.OriginalPrice = $"{price + 18.00}";
                        break;
                    case VipProductItemType.VIPPERMANENTS:
                        item.OriginalPrice = $"{price + 50.00}";
                        break;
                    case LicenseConfig.VipTypes.Year2:
                        item.OriginalPrice = $"{price + 20.00}";
                        break;
                    case VipProductItemType.Triennium:
                        if (item.Key.Equals("0406"))
                        {
                            item.OriginalPrice = $"{price + 80.00}";
                        }
                        break;
                }
                // Types with no case here, such as HALFYEAR or TryWeek, keep their previous
                // OriginalPrice. DigitalPrice is synced from Price in every case.
                double result;
                if (double.TryParse(item.Price, out result))
                {
                    item.DigitalPrice = result;
                }
            }
        }

        public void GetBenefitModels()
        {
            // Appends four fixed packages with no clearing, so a second call lists each package
            // twice.
            BenefitPurchaseItems.Add(new BenefitModel()
            {
                BenefitName = "PDF转文档功能权益包",
                BenefitDesc = "支持PDF转换成Word/Excel/PPT/图片/TXT",
                BenefitType = BenefitPackageEnum.PDFToFile
            });
            BenefitPurchaseItems.Add(new BenefitModel()
            {
                BenefitName = "文档转PDF功能权益包",
                BenefitDesc = "支持Word/Excle/PPT/图片/CAD/OFD/CAJ转PDF",
                BenefitType = BenefitPackageEnum.FileToPdf
            });
            BenefitPurchaseItems.Add(new BenefitModel()
            {
                BenefitName = "PDF操作功能权益包",
                BenefitDesc = "支持PDF拆分/合并/解密/压缩等",
                BenefitType = BenefitPackageEnum.PdfOperation
            });
            BenefitPurchaseItems.Add(new BenefitModel()
            {
                BenefitName = "PDF阅读编辑功能权益包",
                BenefitDesc = "支持PDF文件阅读/打印/编辑等功能",
                BenefitType = BenefitPackageEnum.PDFEditor
            });

        }

        protected async override void GetItemPriceById()
        {
            // Requests only these four fixed item ids. The await runs inside an async void method,
            // so OnLoaded continues without waiting for the prices.
            List<string> priceItemIds = new List<string>() { "0371", "0173", "0298", "0431" };
            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(priceItemIds.ToArray());
        }
    }
    #endregion
}
