/*
 * Drives the membership purchase page. It mirrors the shared account's login and privilege state
 * into bindable properties. It rebuilds three purchase lists (ProductsPurchaseItems,
 * EnterprisePurchaseItems and OneToOneServerPurchaseItems) from the account's privilege list,
 * filtered by A/B flags and a one-day window that starts at the first visit. OnLoaded subscribes
 * to account events, and each privilege refresh reruns GeneratePrivilege, which selects the top
 * item. Choosing a plan or logging in reaches DoPurchase, which reuses a cached QR code or routes
 * to a signing, aggregate, Alipay or WeChat request; ProcessResult stores each result per StoreID
 * in PayItemInfos and in the static UserAccountHelper.ListQRCode. OnClose removes the event
 * handlers and may open a KeepPopupWindow for one plan.
 */
namespace EasyPay.ViewModel
{
    using CommonLibrary.Enums;
    using CommonLibrary.Tools;
    using EasyPay.Enums;
    using EasyPay.Model;
    using EasyPay.Properties;
    using EasyPay.Utils;
    using EasyPay.View;
    using EasyPay.View.Activity;
    using GalaSoft.MvvmLight.Command;
    using GlobalConfig;
    using GoogleAnalysis.Shared;
    using HandyControl.Tools.Extension;
    using Newtonsoft.Json;
    using ZenveTor;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using GalaSoft.MvvmLight.Messaging;
    using HandyControl.Controls;

    /// <summary>
    /// SelectedPurchaseItem, ProductsPurchaseItems, EnterprisePurchaseItems,
    /// OneToOneServerPurchaseItems, CloseAction and Result come from VipBaseViewModel. Every flow below reads SelectedPurchaseItem.StoreID to find the matching
    /// PrivilegeItem and cache entries, so a selected item must have a StoreID that exists in the
    /// account's privilege list.
    /// </summary>
    public class UserBuyVipViewModel : VipBaseViewModel
    {
        /// <summary>
        /// WeChat is the default channel: DoPurchase calls OnAliPay only when IsAliPay is true and
        /// otherwise falls through to OnWechat, so a fresh page with neither toggle touched
        /// requests a WeChat code.
        /// </summary>
        private bool isWechatPay = true;
        /// <summary>
        /// 0 stands for the ProductsPurchaseItems list and any other value for
        /// EnterprisePurchaseItems; see the VipListSelectIndex setter.
        /// </summary>
        private int vipListSelectIndex = 0;

        /// <summary>
        /// Only a cache; the LimitedBuyPermanentVipEnd getter recomputes and overwrites it on every
        /// read, so the initial DateTime.Now never reaches a caller.
        /// </summary>
        private DateTime limitedBuyPermanentVipEnd = DateTime.Now;

        /// <summary>
        /// Per-instance cache from StoreID to the last successful PayResult. ProcessResult adds an
        /// entry only when the key is absent, so the first result stays until the price-mismatch
        /// checks in the aggregate flows or OnProductPriceChanged remove it. OnClose hands the
        /// matching entry to the popup so it can show the same order.
        /// </summary>
        private Dictionary<string, PayResult> PayItemInfos;

        /// <summary>
        /// A plain field with no change notification. OnLoaded reads it once, so whoever opens the
        /// page must set it before the load command runs; changing it later has no effect on this
        /// page.
        /// </summary>
        public bool IsShow618ActivityView = false;

        public int VipListSelectIndex
        {
            get { return this.vipListSelectIndex; }
            // Setting the index also moves the selection to the head of the matching list. For
            // example, 0 selects ProductsPurchaseItems[0] and 1 selects
            // EnterprisePurchaseItems[0]. If the target list is null or empty the previous
            // selection stays, even though the index changed.
            set
            {
                vipListSelectIndex = value;

                if (value == 0)
                {
                    if (this.ProductsPurchaseItems?.Count > 0)
                        this.SelectedPurchaseItem = this.ProductsPurchaseItems[0];
                }
                else
                {
                    if (this.EnterprisePurchaseItems?.Count > 0)
                        this.SelectedPurchaseItem = this.EnterprisePurchaseItems[0];
                }
                // Raised after the selection change, so bindings see the new SelectedPurchaseItem
                // before the tab index update arrives.
                RaisePropertyChanged(() => VipListSelectIndex);
            }
        }
        private string userName;
        public string UserName
        {
            get { return this.userName; }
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
                isUserVip = value;
                RaisePropertyChanged("IsUserVip");
            }
        }

        private string expireDate;
        public string ExpireDate
        {
            get { return this.expireDate; }
            set
            {
                expireDate = value;
                RaisePropertyChanged("ExpireDate");
            }
        }

        private bool isRightNowBuy = false;
        /// <summary>
        /// A one-shot request to buy as soon as the plans are loaded. GeneratePrivilege checks it
        /// after building the lists, clears it and calls Login, so the buy runs at most once per
        /// request. The setter raises no notification because nothing binds to it.
        /// </summary>
        public bool IsRightNowBuy
        {
            get { return this.isRightNowBuy; }
            set
            {
                this.isRightNowBuy = value;
            }
        }
        private bool isDispalyLoginView;
        public bool IsDispalyLoginView
        {
            get { return this.isDispalyLoginView; }
            set
            {
                this.Set(ref isDispalyLoginView, value);
            }
        }

        private bool isAliPay = false;
        public bool IsAliPay
        {
            get { return this.isAliPay; }
            set
            {
                this.Set(ref isAliPay, value);
            }
        }

        /// <summary>
        /// Used as a two-way toggle together with IsAliPay. AlipaySigningPayment forces this to
        /// false and IsAliPay to true, so a signing plan always shows as an Alipay payment.
        /// </summary>
        public bool IsWechatPay
        {
            get { return this.isWechatPay; }
            set
            {
                this.Set(ref isWechatPay, value);
            }
        }

        private BitmapImage qRCode;
        public BitmapImage QRCode
        {
            get { return this.qRCode; }
            set
            {
                this.Set(ref qRCode, value);
            }
        }

        /// <summary>
        /// Set by each payment method before its request ("alipay", "wechat" or the platform name),
        /// and read later by ReportPurchase, so it names the channel of the most recent request,
        /// not necessarily of the order that succeeded.
        /// </summary>
        public string PayChannel { get; set; }
        /// <summary>
        /// Overwritten with the order number of every PayResult the pay methods receive;
        /// ReportPurchase does nothing while it is null or empty.
        /// </summary>
        public string PurchaseOrder { get; set; }

        private bool isShowDisconnect;
        public bool IsShowDisconnect
        {
            get { return this.isShowDisconnect; }
            set
            {
                this.Set(ref isShowDisconnect, value);
            }
        }

        private bool isShowProgressBar;
        public bool IsShowProgressBar
        {
            get { return this.isShowProgressBar; }
            set
            {
                this.Set(ref isShowProgressBar, value);
            }
        }

        /// <summary>
        /// Computed from live account data with no backing field; the UserLoginStatus setter raises
        /// its change so the view re-reads it whenever login state moves.
        /// </summary>
        public bool IsShowAlReadyBuy => this.UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsVIP;

        /// <summary>
        /// True once login succeeded and the account has a User object. Login treats this as an
        /// alternative to the dialog result, so an account that was already logged in still reaches
        /// DoPurchase.
        /// </summary>
        public bool IsReadyToBuy => this.UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null;

        private Platform currentPlatfrom;
        public bool IsEvritraLyPay => UserAccountHelper.IsEvritraLYMode;

        public Platform CurrentPlatfrom
        {
            get
            {
                return currentPlatfrom;
            }

            set
            {
                currentPlatfrom = value;
            }
        }

        private LoginStatus loginStatus;
        /// <summary>
        /// The single place where login state feeds the display. The setter recomputes UserName,
        /// IsUserVip and ExpireDate from UserAccountHelper.DefaultAccount.User and raises the
        /// dependent computed properties. GetLoginMessage assigns it on the UI thread.
        /// </summary>
        public LoginStatus UserLoginStatus
        {
            get
            {
                return loginStatus;
            }
            set
            {
                loginStatus = value;
                // These computed properties have no setters of their own, so this is the only way
                // their bindings learn that UserLoginStatus changed.
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowAlReadyBuy");
                RaisePropertyChanged("IsReadyToBuy");
                RaisePropertyChanged("UserLoginStatus");

                // The Suc branch dereferences DefaultAccount.User with no null check, so callers
                // must only report Suc once User is populated.
                if (loginStatus == LoginStatus.Suc)
                {
                    // ShowName wins unless it is null or whitespace. For example, ShowName "  "
                    // with UserName "abc" gives "ID:abc", and ShowName "Tom" gives "ID:Tom".
                    UserName = "ID:" + (string.IsNullOrWhiteSpace(UserAccountHelper.DefaultAccount.User.ShowName) ? UserAccountHelper.DefaultAccount.User.UserName : UserAccountHelper.DefaultAccount.User.ShowName);
                    IsUserVip = UserAccountHelper.DefaultAccount.User.IsVIP;

                    // Permanent members get a fixed never-expires label; everyone else gets the
                    // label followed by ExpiredDate as the account formats it.
                    if (UserAccountHelper.DefaultAccount.User.IsForeverVIP)
                    {
                        ExpireDate = "有效期到: 永不过期";
                    }
                    else
                    {
                        ExpireDate = "有效期到: " + UserAccountHelper.DefaultAccount.User.ExpiredDate;
                    }


                }
                else
                {
                    // Any state other than Suc, including Loading, clears the VIP flag and the
                    // expiry text, so a page that is still loading shows a non-member.
                    IsUserVip = false;
                    ExpireDate = "";
                }

                RaisePropertyChanged("UserName");
                RaisePropertyChanged("IsUserVip");
                RaisePropertyChanged("ExpireDate");

            }
        }

        public PrivilegeStatus getPrivilegeStatus;
        /// <summary>
        /// Setting the status raises the three display flags derived from it; IsShowCircleProgress
        /// also depends on UserLoginStatus and is raised from both setters.
        /// </summary>
        public PrivilegeStatus GetPrivilegeStatus
        {
            get
            {
                return getPrivilegeStatus;
            }
            set
            {
                getPrivilegeStatus = value;
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowReloading");
                RaisePropertyChanged("IsShowVIPPrivilege");
            }
        }
        /// <summary>
        /// The spinner shows while either the privilege list or the login is still loading. For
        /// example, login Suc with privileges Loading still shows it.
        /// </summary>
        public bool IsShowCircleProgress
        {
            get
            {
                return this.GetPrivilegeStatus == PrivilegeStatus.Loading || this.UserLoginStatus == LoginStatus.Loading;
            }
        }
        public bool IsShowReloading { get { return this.GetPrivilegeStatus == PrivilegeStatus.Fail; } }

        public bool IsShowVIPPrivilege { get { return this.GetPrivilegeStatus == PrivilegeStatus.Suc; } }
        // 企业会员
        public bool IsShowEnporePrivilege
        {
            // Enterprise options show only for A/B group "b". Any other value, including "a",
            // hides them and flips IsNoShowEnporePrivilege to true.
            get
            {
                return UserAccountHelper.ABSemIsShowEnporePrivilege.Equals("b");
            }
        }
        // 企业会员
        public bool IsNoShowEnporePrivilege
        {
            get
            {
                return !IsShowEnporePrivilege;
            }
        }

        private string bDSEMHeaderStr;
        /// <summary>
        /// The getter recomputes the text from the enterprise A/B flag on every read and overwrites
        /// the backing field, so a value assigned through the setter only lasts until the next
        /// read.
        /// </summary>
        public string BDSEMHeaderStr
        {
            get
            {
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
                RaisePropertyChanged("BDSEMHeaderStr");
            }
        }

        /// <summary>
        /// Subscription controls are shown only on the win32 platform; CurrentPlatfrom is fixed in
        /// the constructor, so this never changes during the page's life.
        /// </summary>
        public Boolean IsShowSubcribe
        {
            get
            {
                return this.CurrentPlatfrom == Platform.win32;
            }
        }

        private bool purchaseDoubleClickPrevent = false;
        /// <summary>
        /// A guard that CanPurchase reads. While it is true, CanPurchase returns false and the
        /// pending IsRightNowBuy request in GeneratePrivilege is not taken.
        /// </summary>
        public bool PurchaseDoubleClickPrevent
        {
            get
            {
                return this.purchaseDoubleClickPrevent;
            }
            set
            {
                this.purchaseDoubleClickPrevent = value;
            }
        }

        /// <summary>
        /// End of the one-day limited offer window, recomputed on every read from
        /// UserAccountHelper.FirstVisitVipTime. Every time check below (BannerTitle,
        /// GeneratePrivilege, OnClose, GetOneToOneServerPriceCommand) reads it again, so they all
        /// agree on the same cutoff.
        /// </summary>
        public DateTime LimitedBuyPermanentVipEnd
        {
            get
            {
                // For example, a first visit stored as 09:30 on one day gives an end of 09:30 the
                // next day. Before that moment the page is "inside" the window.
                limitedBuyPermanentVipEnd = Convert.ToDateTime(UserAccountHelper.FirstVisitVipTime).AddDays(1);
                return limitedBuyPermanentVipEnd;
            }
            set
            {
                limitedBuyPermanentVipEnd = value;
            }
        }

        /// <summary>
        /// Only group "b" after the window has ended switches to the general VIP wording. Group "b"
        /// inside the window, and every other group at any time, keep the permanent-member wording.
        /// BannerDescription below applies the same test.
        /// </summary>
        public String BannerTitle
        {
            get
            {
                if (DateTime.Now > LimitedBuyPermanentVipEnd && "b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
                {
                    return "购买VIP会员";
                }
                else
                {
                    return "购买永久会员";
                }
            }
        }

        public String BannerDescription
        {
            get
            {
                if (DateTime.Now > LimitedBuyPermanentVipEnd && "b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
                {
                    return "可畅享VIP专属权益";
                }
                else
                {
                    return "可畅享终身VIP专属权益";
                }
            }
        }

        private bool isAllowSubscriptions;
        /// <summary>
        /// DoPurchase clears it on every call, and AlipaySigningPayment sets it only when a signing
        /// plan is chosen by a user who is already VIP, so it stays true only until the next
        /// purchase attempt.
        /// </summary>
        public bool IsAllowSubscriptions
        {
            get
            {
                return isAllowSubscriptions;
            }
            set
            {
                isAllowSubscriptions = value;
                RaisePropertyChanged("IsAllowSubscriptions");
            }
        }

        private bool isCheckedOneToOneServer;
        /// <summary>
        /// Bound to the one-to-one checkbox. OneToOneCheckCommand reads it after the toggle, and
        /// GetOneToOneServerPriceCommand swaps ProductsPurchaseItems according to its value.
        /// </summary>
        public bool IsCheckedOneToOneServer
        {
            get
            {
                return isCheckedOneToOneServer;
            }
            set
            {
                isCheckedOneToOneServer = value;
                RaisePropertyChanged("IsCheckedOneToOneServer");
            }
        }

        /// <summary>
        /// Filled by GeneratePrivilege from the VIPType 1 privilege with key "0461" and also copied
        /// to UserAccountHelper.PurchaseItemOneToOneServer. That item never goes into any list on
        /// this page.
        /// </summary>
        public PurchaseItem PurchaseItemOneToOneServer { get; set; }

        /// <summary>
        /// A reference to the product list as GeneratePrivilege last built it.
        /// GetOneToOneServerPriceCommand restores ProductsPurchaseItems from it when the one-to-one
        /// option is unchecked, so it must only be replaced by a full rebuild.
        /// </summary>
        public ObservableCollection<PurchaseItem> PreviousProductsPurchaseItems { get; set; }

        public RelayCommand LoadCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand LoginCommand { get; set; }
        public RelayCommand AliPayCommand { get; set; }
        public RelayCommand WechatCommand { get; set; }
        public RelayCommand PriceSelectionChangeCommand { get; set; }
        public RelayCommand OneToOneCheckCommand { get; set; }

        /// <summary>
        /// Only wiring happens here. Account events and price loading wait for LoadCommand, so the
        /// view must run it once after construction for the page to fill in.
        /// </summary>
        public UserBuyVipViewModel()
        {
            // Created here rather than in OnLoaded so the cache survives repeated loads of the
            // same instance and is never null when ProcessResult or OnClose reads it.
            PayItemInfos = new Dictionary<string, PayResult>();
            CurrentPlatfrom = UserAccountHelper.DefaultAccount.CurrentPlatform;
            LoadCommand = new RelayCommand(OnLoaded);
            CloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
            this.OneToOneCheckCommand = new RelayCommand(this.GetOneToOneServerPriceCommand);
            PriceSelectionChangeCommand = new RelayCommand(PriceSelectionChange);
        }

        /// <summary>
        /// async void because it is a command handler: exceptions from the awaited privilege reload
        /// are not observed by the caller. The current login and privilege state is read before the
        /// handlers are attached, so changes that happen in between are still picked up by the
        /// handlers afterwards.
        /// </summary>
        private async void OnLoaded()
        {
            AnalysisServices.SendDataBuriedPoint("VIP页面");

            GetLoginMessage();
            GetPrivilegeMessage();
            // Each load adds one handler of each kind; OnClose removes them and
            // DefaultAccount_VipPurchased removes its own, so loads and closes must stay paired to
            // avoid duplicate callbacks.
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;

            UserAccountHelper.StartTimer();
            // On native win32 with discounts, the price source depends on whether FirstLaunchTime
            // is recorded. An empty value takes the GetItemPriceById24Between72 path and anything
            // else takes GetItemPriceById.
            if (IsShowDiscountNative)
            {
                if (string.IsNullOrEmpty(UserAccountHelper.FirstLaunchTime))
                {
                    this.GetItemPriceById24Between72();
                }
                else
                {
                    this.GetItemPriceById();
                }
            }
            else
            {
                // On other setups, a failed privilege load is retried once here. A successful
                // retry raises CurrentPrivilegeStatusChanged, which reaches GeneratePrivilege
                // through GetPrivilegeMessage.
                if (GetPrivilegeStatus == PrivilegeStatus.Fail)
                {
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem();
                }
            }

            // Shows the activity view in the "VIPProductsControl" host only when the opener set
            // IsShow618ActivityView beforehand.
            if (IsShow618ActivityView)
            {
                ActivityHelp.ShowActivitiesView(ActivityEnum.LY618_Ordinary, "VIPProductsControl");
            }

            // The outer test skips the call when the already-shown config flag is set.
            // LimitedBuyPermanentVipShow repeats that test and also requires the window to be
            // still open.
            if ("b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip) && !GlobalConfig.PDFConverterConfig.ActivityConfig.LimitedBuyPermanentVip)
            {
                LimitedBuyPermanentVipShow();
            }
        }

        /// <summary>
        /// 限时购买永久会员活动判断
        /// </summary>
        private void LimitedBuyPermanentVipShow()
        {
            // All three conditions must hold: still before LimitedBuyPermanentVipEnd, the config
            // flag not yet set, and A/B group "b". For example, a first visit at 09:30 and a page
            // opened at 10:00 the next day shows nothing.
            if (DateTime.Now < Convert.ToDateTime(LimitedBuyPermanentVipEnd) && !GlobalConfig.PDFConverterConfig.ActivityConfig.LimitedBuyPermanentVip && "b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The dialog result is requested but not awaited, so this method returns right
                    // after the dialog is shown on the UI thread.
                    Dialog.Show(new LimitedBuyPermanentVipControl(), "VIPProductsControl").GetResultAsync<bool>();
                }));
            }
        }

        /// <summary>
        /// All purchase details are ignored; any VipPurchased event closes the page. It
        /// unsubscribes itself first so a second event cannot close it again through this handler,
        /// and detaches the status handlers of the closed page.
        /// </summary>
        private void DefaultAccount_VipPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc, string source, bool isRenewal, string purchaseContent)
        {
            UserAccountHelper.DefaultAccount.IsHasShowVip = false;
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged -= DefaultAccount_CurrentPrivilegeStatusChanged;
            this.CloseAction();
        }

        /// <summary>
        /// 终身 会员隐藏机制
        /// </summary>
        private async void CloseVIPPage4ForeverVIP(Boolean showVipInfo = true)
        {
            // Forces a fresh user fetch before closing, so the optional VIP info view shows the
            // permanent status. The UI part is marshalled to the dispatcher because execution may
            // resume off the UI thread after the await.
            await UserAccountHelper.DefaultAccount.GetUserInfo(true);
            this.Result = true;
            // async void, so DoPurchase, which calls this without waiting, continues into its QR
            // code steps while the refresh and close are still pending.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                UserAccountHelper.DefaultAccount.IsHasShowVip = false;
                CloseAction?.Invoke();
                if (showVipInfo)
                {
                    UserAccountHelper.DefaultAccount.ShowVipInfo();
                }
            }));
        }

        /// <summary>
        /// Acts only when login state is Fail on win32; in every other case it just broadcasts "0"
        /// on the "LoginStatue" token. In the auto-login mode it also broadcasts "1" or "-1" with
        /// the outcome.
        /// </summary>
        private async void Login()
        {
            Messenger.Default.Send("0", "LoginStatue");

            // Both branches go on to DoPurchase when either the new login succeeded or
            // IsReadyToBuy was already true, so one click can log in and request a QR code.
            if (this.UserLoginStatus == LoginStatus.Fail && this.CurrentPlatfrom == Platform.win32)
            {
                if (UserAccountHelper.IsEvritraLYMode)
                {
                    bool result = await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(false, false);

                    if (result)
                        Messenger.Default.Send("1", "LoginStatue");
                    else
                        Messenger.Default.Send("-1", "LoginStatue");

                    if (this.IsReadyToBuy || result)
                    {
                        // Clearing the shared QR cache forces DoPurchase to request a fresh code
                        // for the newly logged-in account instead of reusing one created earlier.
                        UserAccountHelper.ListQRCode.Clear();
                        this.DoPurchase();
                    }
                }
                else
                {

                    // Shows the login dialog in the "VIPProductsControl" host and waits for its
                    // bool result; the initializer leaves the dialog's view model as constructed.
                    bool result = await Dialog.Show<UserLogin>("VIPProductsControl").Initialize<UserLoginViewModel>(
                        new Action<UserLoginViewModel>((v) =>
                        {
                        })).GetResultAsync<bool>();
                    if (this.IsReadyToBuy || result)
                    {
                        UserAccountHelper.ListQRCode.Clear();
                        this.DoPurchase();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on whatever thread raises the event; GetPrivilegeMessage moves the work onto the UI
        /// thread.
        /// </summary>
        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            GetPrivilegeMessage();
        }

        /// <summary>
        /// Same pattern as the privilege handler: GetLoginMessage does the dispatching.
        /// </summary>
        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }


        /// <summary>
        /// Copies the account's login status into UserLoginStatus through a synchronous dispatcher
        /// call, so the property change notifications fire on the UI thread whichever thread
        /// called. The login view is hidden only when status is Suc and User is set; otherwise it
        /// is shown.
        /// </summary>
        public void GetLoginMessage()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;

                if (this.UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null)
                {
                    this.IsDispalyLoginView = false;
                }
                else
                {
                    this.IsDispalyLoginView = true;
                }
            }));
        }

        /// <summary>
        /// Also dispatched synchronously to the UI thread. Every change to Suc rebuilds the plan
        /// lists through GeneratePrivilege, so repeated status events rebuild them repeatedly.
        /// </summary>
        public void GetPrivilegeMessage()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.GetPrivilegeStatus = UserAccountHelper.DefaultAccount.CurrentLPrivilegeStatus;

                if (this.GetPrivilegeStatus == PrivilegeStatus.Suc)
                {
                    GeneratePrivilege();
                }
            }));
        }

        #region // 折扣展示
        /// <summary>
        /// 是否显示折扣
        /// </summary>
        public bool IsShowDiscount
        {
            get
            {
                // win32 always shows discounts. Other platforms show them only when the privilege
                // list is non-null, non-empty and its first item's Unit is "CNY"; an empty list
                // returns false.
                return CurrentPlatfrom == Platform.win32 ||
                    (UserAccountHelper.DefaultAccount.Privileges != null &&
                    UserAccountHelper.DefaultAccount.Privileges.Count() > 0 &&
                    UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY");
            }
        }

        /// <summary>
        /// IsShowDiscount is already true on win32, so this reduces to CurrentPlatfrom == win32. It
        /// is still written through IsShowDiscount so both flags change together.
        /// </summary>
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

        /// <summary>
        /// This flag and IsNotShowDiscountNativePut split the native case by data services
        /// platform: at most one of them is true, and both are false when IsShowDiscountNative is
        /// false.
        /// </summary>
        public bool IsShowDiscountNativePut
        {
            get
            {
                return this.IsShowDiscountNative && (UserAccountHelper.CurrentPlatform == DataServicesPlatform.Evritra ||
                    UserAccountHelper.CurrentPlatform == DataServicesPlatform.PutPlatform ||
                    UserAccountHelper.IsPutPlatform);
            }
        }

        public bool IsNotShowDiscountNativePut
        {
            get
            {
                return this.IsShowDiscountNative &&
                    UserAccountHelper.CurrentPlatform != DataServicesPlatform.PutPlatform &&
                    UserAccountHelper.CurrentPlatform != DataServicesPlatform.Evritra &&
                    !UserAccountHelper.IsPutPlatform;
            }
        }

        /// <summary>
        /// Hooks GeneratePrivilege to the item's callback so the item can trigger a full list
        /// rebuild. The ref parameter is not reassigned, so it only serves as the object to attach
        /// to. Items built without this call never trigger a rebuild.
        /// </summary>
        public void AddPurchaseItem(ref PurchaseItem purchaseItem)
        {
            purchaseItem.GeneratePrivilegeCallback += new PurchaseItem.GeneratePrivilegeDelegate(GeneratePrivilege);
        }

        /// <summary>
        /// Rebuilds every purchase list from UserAccountHelper.DefaultAccount.Privileges, then
        /// sorts them, marks and selects the top items, replays a pending IsRightNowBuy request and
        /// refreshes discounts. It does nothing while Privileges is null. A rebuild replaces the
        /// list objects, so any item selected before it is no longer in the lists.
        /// </summary>
        public override void GeneratePrivilege()
        {
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                RaisePropertyChanged("IsShowDiscount");
                RaisePropertyChanged("IsShowDiscountNative");
                RaisePropertyChanged("IsShowDiscountMicrosoft");
                // Cleared before refilling so repeated privilege events never add duplicate plans.
                ProductsPurchaseItems.Clear();
                EnterprisePurchaseItems.Clear();
                OneToOneServerPurchaseItems.Clear();

                // Repricing applies only off win32 and runs before AgainToPriceSort, so the sort
                // sees the repriced values.
                foreach (PrivilegeItem privilegeItem in UserAccountHelper.DefaultAccount.Privileges)
                {
                    if (CurrentPlatfrom != Platform.win32)
                    {
                        RepricingProduct(privilegeItem);
                        RepricingOriginalPrice(privilegeItem);
                    }
                }

                UserAccountHelper.DefaultAccount.AgainToPriceSort();

                // The filters below work on a copy, so removing plans for display never shrinks
                // the account's own privilege list. Pay methods still find removed plans there by
                // StoreID.
                var privilegeItems = new PrivilegeItem[UserAccountHelper.DefaultAccount.Privileges.Count()];
                UserAccountHelper.DefaultAccount.Privileges.CopyTo(privilegeItems, 0);

                // Group "a" and the put platform hide every VIPType 24 plan except key "0456".
                // This branch comes first, so the put platform uses it even when its A/B group is
                // "b".
                if ("a".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip) || UserAccountHelper.CurrentPlatform == DataServicesPlatform.PutPlatform)
                {
                    var remainingItems = privilegeItems.ToList();
                    remainingItems.RemoveAll(s => s.VIPType == 24 && s.Key != "0456");
                    privilegeItems = remainingItems.ToArray();
                }
                else if ("b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
                {
                    var purchaseItems = new PurchaseItem();
                    // Group "b" after the window hides VIPType 13 plans except keys "0455" and
                    // "0461". Inside the window it hides VIPType 24 plans except "0456" instead.
                    // For example, at 10:00 the day after a 09:30 first visit, only the VIPType 13
                    // rule applies.
                    if (DateTime.Now > LimitedBuyPermanentVipEnd)
                    {
                        var remainingItems = privilegeItems.ToList();
                        remainingItems.RemoveAll(s => s.VIPType == VipProductItemType.VIPPERMANENTS && s.Key != "0455" && s.Key != "0461");
                        privilegeItems = remainingItems.ToArray();
                    }
                    else
                    {
                        var remainingItems = privilegeItems.ToList();
                        remainingItems.RemoveAll(s => s.VIPType == 24 && s.Key != "0456");
                        privilegeItems = remainingItems.ToArray();
                    }
                }
                // Read once so every item built in this pass carries the same A/B group, even if
                // the helper value changes during the loop.
                string abTest = UserAccountHelper.ABIsLimitedTimeBuyPermanentVip;
                foreach (PrivilegeItem privilegeItem in privilegeItems)
                {
                    // On win32 every remaining privilege becomes a standard plan with all three
                    // prices equal to Price. There is no routing by key or type, no user link and
                    // no rebuild callback.
                    if (CurrentPlatfrom == Platform.win32)
                    {
                        ProductsPurchaseItems.Add(new PurchaseItem()
                        {
                            Price = privilegeItem.Price,
                            RealPrice = privilegeItem.Price,
                            DisplayPrice = privilegeItem.Price,
                            Name = privilegeItem.Title,
                            StoreID = privilegeItem.Key,
                            VIPType = privilegeItem.VIPType,
                            Key = privilegeItem.Key
                        });
                    }
                    else
                    {
                        // Off win32, Price receives "¥" plus OriginalPrice as the list price,
                        // while RealPrice and DisplayPrice hold the privilege Price. GetI18NString
                        // returns null for a missing resource key, which leaves Name null.
                        string title = privilegeItem.Title;

                        switch (privilegeItem.VIPType)
                        {
                            case -7:
                                title = GetI18NString("VIP_Week");
                                ProductsPurchaseItems.Add(new PurchaseItem()
                                {
                                    Price = "¥" + privilegeItem.OriginalPrice,
                                    RealPrice = privilegeItem.Price,
                                    DisplayPrice = privilegeItem.Price,
                                    Name = title,
                                    StoreID = privilegeItem.Key,
                                    VIPType = privilegeItem.VIPType,
                                    Key = privilegeItem.Key,
                                    user = this
                                });
                                break;
                            case VipProductItemType.VIPMONTH:
                                title = GetI18NString("VIP_Month");
                                // Key "0461" becomes the stored one-to-one item instead of a
                                // listed plan; continue skips the shared tail of the loop body for
                                // it.
                                if (privilegeItem.Key == "0461")
                                {
                                    PurchaseItemOneToOneServer = new PurchaseItem()
                                    {
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        AbTtest = abTest
                                    };
                                    UserAccountHelper.PurchaseItemOneToOneServer = PurchaseItemOneToOneServer;
                                    continue;
                                }
                                ProductsPurchaseItems.Add(new PurchaseItem()
                                {
                                    Price = "¥" + privilegeItem.OriginalPrice,
                                    RealPrice = privilegeItem.Price,
                                    DisplayPrice = privilegeItem.Price,
                                    Name = title,
                                    StoreID = privilegeItem.Key,
                                    VIPType = privilegeItem.VIPType,
                                    Key = privilegeItem.Key,
                                    user = this
                                });
                                break;
                            case VipProductItemType.VIPQUARTER:
                                title = GetI18NString("VIP_Quarter");
                                // Special keys take separate lists: "0464", "0462", "0463" and
                                // "0465" go to OneToOneServerPurchaseItems, while "0457", "0455"
                                // and "0456" go to EnterprisePurchaseItems. All other keys of that
                                // type become standard plans.
                                if (privilegeItem.Key == "0464")
                                {
                                    PurchaseItem purchaseItem0464 = new PurchaseItem()
                                    {
                                        LimitedNumber = 100,
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        AbTtest = abTest,
                                        user = this,
                                        IsRecommand = false
                                    };
                                    AddPurchaseItem(ref purchaseItem0464);
                                    OneToOneServerPurchaseItems.Add(purchaseItem0464);
                                    continue;
                                }
                                PurchaseItem purchaseItem = new PurchaseItem()
                                {
                                    Price = "¥" + privilegeItem.OriginalPrice,
                                    RealPrice = privilegeItem.Price,
                                    DisplayPrice = privilegeItem.Price,
                                    Name = title,
                                    StoreID = privilegeItem.Key,
                                    VIPType = privilegeItem.VIPType,
                                    Key = privilegeItem.Key,
                                    user = this,
                                    IsRecommand = false
                                };
                                AddPurchaseItem(ref purchaseItem);
                                ProductsPurchaseItems.Add(purchaseItem);
                                break;
                            case VipProductItemType.HALFYEAR:
                                title = GetI18NString("VIP_SixMonths");
                                // In Is618ActivityGroupC the VIPType 6 plan takes the quarter
                                // label and the VIPType 24 plan takes the year label, while their
                                // VIPType values stay unchanged.
                                if (ActivityHelp.Is618ActivityGroupC)
                                {
                                    title = GetI18NString("VIP_Quarter");
                                }
                                // Unlike the other cases, the list price string here is built from
                                // Price rather than OriginalPrice, so this plan shows the same
                                // figure in both places.
                                ProductsPurchaseItems.Add(new PurchaseItem()
                                {
                                    Price = "¥" + privilegeItem.Price,
                                    RealPrice = privilegeItem.Price,
                                    DisplayPrice = privilegeItem.Price,
                                    Name = title,
                                    StoreID = privilegeItem.Key,
                                    VIPType = privilegeItem.VIPType,
                                    Key = privilegeItem.Key,
                                    user = this
                                });
                                break;
                            case VipProductItemType.TryWeek:
                                title = GetI18NString("VIP_Week");
                                ProductsPurchaseItems.Add(new PurchaseItem()
                                {
                                    Price = "¥" + privilegeItem.OriginalPrice,
                                    RealPrice = privilegeItem.Price,
                                    DisplayPrice = privilegeItem.Price,
                                    Name = title,
                                    StoreID = privilegeItem.Key,
                                    VIPType = privilegeItem.VIPType,
                                    Key = privilegeItem.Key,
                                    user = this
                                });
                                break;
                            case VipProductItemType.VIPYEAR:
                                title = GetI18NString("VIP_Year");
                                // VIPType 12 splits three ways: "0457" goes to the enterprise list
                                // with no callback, "0462" goes to the one-to-one list with a
                                // callback, and everything else becomes a standard plan.
                                if (privilegeItem.Key == "0457")
                                {
                                    PurchaseItem purchaseItem0457 = new PurchaseItem()
                                    {
                                        LimitedNumber = 100,
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        AbTtest = abTest,
                                        user = this,
                                        IsRecommand = false
                                    };
                                    EnterprisePurchaseItems.Add(purchaseItem0457);
                                    continue;
                                }

                                if (privilegeItem.Key == "0462")
                                {
                                    PurchaseItem purchaseItem0462 = new PurchaseItem()
                                    {
                                        LimitedNumber = 100,
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        AbTtest = abTest,
                                        user = this,
                                        IsRecommand = false
                                    };
                                    AddPurchaseItem(ref purchaseItem0462);
                                    OneToOneServerPurchaseItems.Add(purchaseItem0462);
                                    continue;
                                }

                                PurchaseItem purchaseItem12 = new PurchaseItem()
                                {
                                    Price = "¥" + privilegeItem.OriginalPrice,
                                    RealPrice = privilegeItem.Price,
                                    DisplayPrice = privilegeItem.Price,
                                    Name = title,
                                    StoreID = privilegeItem.Key,
                                    VIPType = privilegeItem.VIPType,
                                    Key = privilegeItem.Key,
                                    user = this,
                                    IsRecommand = false
                                };
                                AddPurchaseItem(ref purchaseItem12);
                                ProductsPurchaseItems.Add(purchaseItem12);
                                break;
                            case VipProductItemType.VIPPERMANENTS:
                                title = GetI18NString("VIP_Fever");
                                // VIPType 13 plans, whether standard, enterprise or one-to-one,
                                // are all flagged IsRecommand here, but the flag is reassigned
                                // after sorting only for each list's top item.
                                if (privilegeItem.Key == "0455")
                                {
                                    PurchaseItem purchaseItem0455 = new PurchaseItem()
                                    {
                                        LimitedNumber = 100,
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        AbTtest = abTest,
                                        user = this,
                                        IsRecommand = true
                                    };

                                    EnterprisePurchaseItems.Add(purchaseItem0455);
                                    continue;
                                }

                                if (privilegeItem.Key == "0463")
                                {
                                    PurchaseItem purchaseItem0463 = new PurchaseItem()
                                    {
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        AbTtest = abTest,
                                        IsRecommand = true
                                    };
                                    AddPurchaseItem(ref purchaseItem0463);
                                    OneToOneServerPurchaseItems.Add(purchaseItem0463);
                                    continue;
                                }

                                PurchaseItem purchaseItem13 = new PurchaseItem()
                                {
                                    Price = "¥" + privilegeItem.OriginalPrice,
                                    RealPrice = privilegeItem.Price,
                                    DisplayPrice = privilegeItem.Price,
                                    Name = title,
                                    StoreID = privilegeItem.Key,
                                    VIPType = privilegeItem.VIPType,
                                    Key = privilegeItem.Key,
                                    AbTtest = abTest,
                                    user = this,
                                    IsRecommand = true
                                };
                                AddPurchaseItem(ref purchaseItem13);
                                ProductsPurchaseItems.Add(purchaseItem13);
                                break;
                            case 24:
                                title = GetI18NString("VIP_TwoYears");
                                if (ActivityHelp.Is618ActivityGroupC)
                                {
                                    title = GetI18NString("VIP_Year");
                                }
                                // Unlike the other cases, this chain uses else branches instead of
                                // continue; each key still lands in exactly one list before the
                                // break.
                                if (privilegeItem.Key == "0456")
                                {
                                    PurchaseItem purchaseItem0456 = new PurchaseItem()
                                    {
                                        LimitedNumber = 100,
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        AbTtest = abTest,
                                        user = this,
                                        IsRecommand = false
                                    };
                                    EnterprisePurchaseItems.Add(purchaseItem0456);
                                }
                                else if (privilegeItem.Key == "0465")
                                {
                                    PurchaseItem purchaseItem0465 = new PurchaseItem()
                                    {
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        AbTtest = abTest,
                                        user = this,
                                        IsRecommand = true
                                    };
                                    AddPurchaseItem(ref purchaseItem0465);
                                    OneToOneServerPurchaseItems.Add(purchaseItem0465);
                                }
                                else
                                {
                                    PurchaseItem purchaseItem24 = new PurchaseItem()
                                    {
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        user = this,
                                        IsRecommand = true
                                    };
                                    AddPurchaseItem(ref purchaseItem24);
                                    ProductsPurchaseItems.Add(purchaseItem24);
                                }
                                break;
                            case VipProductItemType.Triennium:
                                // VIPType 36 is added only for key "0406"; other keys of this
                                // type, and any VIPType not named in the switch, are dropped from
                                // every list.
                                if (privilegeItem.Key == "0406")
                                {
                                    title = GetI18NString("VIP_Triennium");
                                    ProductsPurchaseItems.Add(new PurchaseItem()
                                    {
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        user = this
                                    });
                                }
                                break;
                        }
                    }
                }

                AnnualQuarterlySubscriptionVip();
                // Enterprise plans are ordered by DigitalDisplayPrice from highest to lowest, and
                // the first one is marked recommended. A new collection is assigned, so the change
                // must be raised by name.
                EnterprisePurchaseItems = new ObservableCollection<PurchaseItem>(EnterprisePurchaseItems.OrderByDescending(v => v.DigitalDisplayPrice));

                RaisePropertyChanged("EnterprisePurchaseItems");

                PurchaseItem topEnterpriseItem = EnterprisePurchaseItems.FirstOrDefault();
                if (topEnterpriseItem != null)
                {
                    topEnterpriseItem.IsRecommand = true;
                }
                // Products are ordered the same way. For example, display prices 98, 198 and 68
                // become 198, 98, 68, and 198 becomes the recommended, selected plan. Items
                // flagged during the build keep their flag.
                ProductsPurchaseItems = new ObservableCollection<PurchaseItem>(ProductsPurchaseItems.OrderByDescending(v => v.DigitalDisplayPrice).ToList());

                // Saved before the one-to-one toggle can swap the list, so unchecking the option
                // returns to this exact ordering.
                PreviousProductsPurchaseItems = ProductsPurchaseItems;

                RaisePropertyChanged("ProductsPurchaseItems");
                PurchaseItem topProductItem = ProductsPurchaseItems.FirstOrDefault();
                if (topProductItem != null)
                {
                    topProductItem.IsRecommand = true;
                    this.SelectedPurchaseItem = topProductItem;
                }

                // Runs only after a plan is selected, so CanPurchase can pass. Clearing the flag
                // first keeps later rebuilds from calling Login again.
                if (this.IsRightNowBuy && this.CanPurchase(null))
                {
                    this.IsRightNowBuy = false;
                    this.Login();
                }

                // Discount details are refreshed here only outside price test group "b";
                // GetOneToOneServerPriceCommand refreshes them regardless of the group.
                if (!("b".Equals(UserAccountHelper.ABQH360PriceTest)))
                {
                    UpdateProductDiscountInformation();
                }

            }
        }

        public void AnnualQuarterlySubscriptionVip()
        {
        }

        /// <summary>
        /// Downloads the signing configuration JSON, takes its first entry, and inserts a signing
        /// plan at the top of the product list. First() throws if the downloaded list is empty. The
        /// HTTP call is synchronous, so the caller's thread waits for it.
        /// </summary>
        private void ThreeDaySubscriptionVip()
        {
            if (UserAccountHelper.IsShowSigningProduct)
            {
                AlipaySigningConfigModel alipaySigningConfigModel = JsonConvert.DeserializeObject<List<AlipaySigningConfigModel>>(HttpHelp.GetHtmlContent("http://scannerfeedback.example/PDFConverter-AlipaySigningConfig.json")).First();
                // The channel name is appended to the configured subject, so a subject "X" becomes
                // "X-" followed by the channel name.
                alipaySigningConfigModel.Subject = alipaySigningConfigModel.Subject + "-" + AccountConfig.Lantanex_ChannelName;
                // FirstTimePrice is divided by 100 to give the shown price; for example 990
                // becomes "9.9". VipLength must parse as an int or int.Parse throws.
                ProductsPurchaseItems.Insert(0, new PurchaseItem()
                {
                    IsSigning = true,
                    DisplayPrice = (alipaySigningConfigModel.FirstTimePrice / 100d).ToString(),
                    Price = alipaySigningConfigModel.OriginalPrice,
                    RealPrice = (alipaySigningConfigModel.FirstTimePrice / 100d).ToString(),
                    Name = alipaySigningConfigModel.Name,
                    VIPType = int.Parse(alipaySigningConfigModel.VipLength),
                    AlipaySigningConfigModel = alipaySigningConfigModel
                });
                // Afterwards the list is ordered by DigitalRealPrice from lowest to highest, so
                // the cheap signing plan ends up at the head.
                ProductsPurchaseItems = new ObservableCollection<PurchaseItem>(ProductsPurchaseItems.ToList().OrderBy(x => x.DigitalRealPrice));
                RaisePropertyChanged(() => ProductsPurchaseItems);
            }
        }

        /// <summary>
        /// The argument is ignored. The result is false when nothing is selected or while the
        /// double-click guard is set, and true otherwise.
        /// </summary>
        public bool CanPurchase(string arg)
        {
            if (SelectedPurchaseItem == null) { return false; }

            if (PurchaseDoubleClickPrevent) { return false; }

            return true;
        }

        /// <summary>
        /// Looks the key up in the application-wide resource dictionary and returns its ToString. A
        /// blank key or an absent resource returns null instead of throwing.
        /// </summary>
        protected string GetI18NString(string i18NKey)
        {
            if (!string.IsNullOrWhiteSpace(i18NKey) && System.Windows.Application.Current.Resources.Contains(i18NKey))
            {
                return System.Windows.Application.Current.Resources[i18NKey].ToString();
            }

            return null;
        }

        /// <summary>
        /// The handlers are always removed. The page closes directly when privileges are not Suc or
        /// the not-remind-again setting is on. Otherwise it closes first and then may show the
        /// KeepPopupWindow, setting Result only after that popup finishes.
        /// </summary>
        public async void OnClose()
        {
            AnalysisServices.SendDataBuriedPoint("VIP页面-关闭");

            BaseUserAccount userAccount = (BaseUserAccount)UserAccountHelper.DefaultAccount;
            userAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            userAccount.CurrentPrivilegeStatusChanged -= DefaultAccount_CurrentPrivilegeStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            // Result is set before CloseAction here, while in the popup path it is set only after
            // the popup returns.
            if (GetPrivilegeStatus != PrivilegeStatus.Suc || Settings.Default.NotRemindAgain)
            {
                Result = true;
                userAccount.IsHasShowVip = false;
                CloseAction?.Invoke();
            }
            else
            {
                userAccount.IsHasShowVip = false;
                CloseAction?.Invoke();
                AnalysisServices.SendDataBuriedPoint("促销窗");
                // Group C stops right after closing, with no popup and with Result left as it was.
                if (ActivityHelp.Is618ActivityGroupC)
                {
                    // 如果是C组， 关闭会员窗口后不弹出会员卡
                    return;
                }
                if (ProductsPurchaseItems.Count > 0)
                {
                    // The popup offers the VIPType 13 plan. Group "b" after the window offers
                    // VIPType 24 instead. If the chosen type is not in the current list, nothing
                    // is shown.
                    PurchaseItem purchaseItem = ProductsPurchaseItems.FirstOrDefault(y => y.VIPType.Equals(VipProductItemType.VIPPERMANENTS));

                    // 限时购买永久会员策略
                    if (DateTime.Now > LimitedBuyPermanentVipEnd && "b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
                    {
                        purchaseItem = ProductsPurchaseItems.FirstOrDefault(y => y.VIPType.Equals(24));
                    }

                    if (purchaseItem == null)
                    {
                        return;
                    }

                    // Hosted under the account's WindowKey rather than "VIPProductsControl", since
                    // this page has already been closed by CloseAction.
                    await Dialog.Show(new KeepPopupWindow(), userAccount.WindowKey).Initialize<KeepPopupViewModel>(delegate (KeepPopupViewModel x)
                    {
                        x.SelectedPurchaseItem = purchaseItem;
                        // In price test group "b" the popup item's RealPrice is set to "64" and
                        // its Discount to "35".
                        if ("b".Equals(UserAccountHelper.ABQH360PriceTest))
                        {
                            x.SelectedPurchaseItem.RealPrice = "64";
                            x.SelectedPurchaseItem.Discount = "35";
                        }
                        // Passes on the cached PayResult for the same StoreID, if any, so the
                        // popup can use an order already created on this page.
                        if (PayItemInfos.TryGetValue(x.SelectedPurchaseItem.StoreID, out PayResult payResult))
                        {
                            x.MaxPrirePayResult = payResult;
                        }
                    }).GetResultAsync<bool>();
                    Result = true;
                }
            }
        }

        /// <summary>
        /// Reports a successful purchase to the account. It does nothing when no order number is
        /// stored. The privilege is found by the item's StoreID, so an item whose StoreID is
        /// missing from Privileges leaves privilegeItem null.
        /// </summary>
        private void ReportPurchase(PurchaseItem purchaseItem)
        {
            if (string.IsNullOrEmpty(PurchaseOrder))
            {
                return;
            }
            AnalysisServices.SendDataBuriedPoint("VIP购买成功");
            BaseUserAccount userAccount = (BaseUserAccount)UserAccountHelper.DefaultAccount;
            PrivilegeItem privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == purchaseItem.StoreID);
            // The amount is DigitalPrice times 100, cast to int, which drops any fraction; for
            // example 68.5 becomes 6850. A null VIPType is reported as 0.
            userAccount.NotifyPurchased((int)(privilegeItem.DigitalPrice * 100), "CNY", privilegeItem.VIPType.GetValueOrDefault(),
                PayChannel,
                PurchaseOrder, true);
        }

        /// <summary>
        /// Signing plans are skipped because they are paid through AlipaySigningPayment. If
        /// Privileges is null nothing happens at all, and the progress bar keeps its previous
        /// state.
        /// </summary>
        public async void OnAliPay()
        {
            if (SelectedPurchaseItem.IsSigning)
            {
                return;
            }

            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                PayChannel = "alipay";
                IsShowProgressBar = true;
                // The pay type is set as a delegate before Purchase so the account builds an
                // Alipay order for this request.
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.ALI);
                PrivilegeItem privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);

                // Each call asks the account for a new order; this path never checks PayItemInfos
                // or ListQRCode first. DoPurchase's 30-minute cache check is the only reuse before
                // it.
                var payResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                ProcessResult(payResult);

                this.PurchaseOrder = payResult.PurchaseOrder;

                IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// Same flow as OnAliPay with the channel set to "wechat" and the WeChat pay type.
        /// </summary>
        public async void OnWechat()
        {
            if (SelectedPurchaseItem.IsSigning)
            {
                return;
            }

            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                this.PayChannel = "wechat";
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.Wechat);
                PrivilegeItem privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);

                var payResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                ProcessResult(payResult);
                this.PurchaseOrder = payResult.PurchaseOrder;
                IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// Aggregate QR flow for UserAccountHelper.IsEvritraLYMode. It reuses the cached PayResult
        /// when its PayAmount still matches the displayed price, and otherwise requests a new
        /// order, retrying once. Every exception is caught and reported, so the async void caller
        /// never sees a failure.
        /// </summary>
        public async void AggregatePayment()
        {
            try
            {
                if (UserAccountHelper.DefaultAccount.Privileges != null)
                {
                    this.PayChannel = "evritra";
                    IsShowProgressBar = true;
                    UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.EvritraLY);

                    // 判断是不是直接获取缓冲中的支付结果
                    PayResult payResult = null;
                    // The cache is looked up first, before the price test below decides whether
                    // the entry is still valid.
                    var isCached = PayItemInfos.TryGetValue(SelectedPurchaseItem.StoreID, out PayResult cachedPayResult);
                    if (isCached)
                    {
                        payResult = cachedPayResult;
                    }
                    System.Diagnostics.Debug.WriteLine(SelectedPurchaseItem.RealPrice);
                    // 判断价格是优惠价， 如果是优惠价的情况下，
                    double price = Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);
                    // A positive displayed price evicts any cached result whose PayAmount differs.
                    // For example, a cached PayAmount of 68 with RealPrice "58" removes the entry
                    // and forces a new order. A price that does not parse as positive keeps
                    // whatever is cached.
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
                        PrivilegeItem privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                        // The privilege's DigitalPrice is set to the shown price before Purchase
                        // is called with it, so Purchase receives the discounted amount, for
                        // example 58 rather than the listed price.
                        if (price > 0)
                        {
                            privilegeItem.DigitalPrice = price;
                        }
                        ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "开始请求(1)", "", "");

                        payResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                    }

                    // A cached or fresh success goes straight to ProcessResult. A failure triggers
                    // exactly one more Purchase call, with the analytics labels marking the first
                    // and second attempt.
                    if (payResult != null && payResult.IsSuccess)
                    {
                        ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "请求成功(1)", "成功", "");
                        await ProcessResult(payResult);
                        this.PurchaseOrder = payResult.PurchaseOrder;
                    }
                    else
                    {
                        // The retry looks up the privilege and applies the shown price again
                        // rather than reusing the first attempt's objects.
                        ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "请求失败(1)", "失败", payResult?.ErrorMsg);

                        ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "开始请求(2)", "", "");

                        PrivilegeItem privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                        if (price > 0)
                        {
                            privilegeItem.DigitalPrice = price;
                        }

                        payResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                        if (payResult != null && payResult.IsSuccess)
                        {
                            ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "请求成功(2)", "成功", "");
                            await ProcessResult(payResult);
                            this.PurchaseOrder = payResult.PurchaseOrder;
                        }
                        else
                        {
                            ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "请求失败(2)", "失败", payResult?.ErrorMsg);
                        }
                    }


                    // Only clears the local; the result stays in PayItemInfos if ProcessResult
                    // stored it.
                    payResult = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception in lookup, purchase or QR handling ends the flow here, with the
                // message and the exception both sent to analytics.
                ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "请求二维码异常", "异常", ex.Message);
                ZenveTorManager.ReportException(ex);
            }
        }

        /// <summary>
        /// Swaps the product list for the one-to-one list or back, keeping the selection at the
        /// same position. For example, the item at index 1 stays at index 1 in the other list. The
        /// discount information is refreshed afterwards.
        /// </summary>
        public void GetOneToOneServerPriceCommand()
        {
            // The position is taken before the list is replaced. If the selected item is not in
            // the current product list (for example an enterprise plan), the index is -1 and the
            // selection is left unchanged.
            var index = ProductsPurchaseItems.IndexOf(SelectedPurchaseItem);
            if (this.IsCheckedOneToOneServer)
            {
                // 限时购买永久会员策略
                if ("b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
                {
                    // One-to-one plans are sorted from highest to lowest DigitalDisplayPrice, then
                    // filtered. Group "b" after the window drops VIPType 13 and keeps VIPType 24.
                    // Group "b" inside the window, and every other group, drop VIPType 24 instead.
                    OneToOneServerPurchaseItems = new ObservableCollection<PurchaseItem>(OneToOneServerPurchaseItems.OrderByDescending(v => v.DigitalDisplayPrice).ToList());
                    if (DateTime.Now > LimitedBuyPermanentVipEnd)
                    {
                        ProductsPurchaseItems = new ObservableCollection<PurchaseItem>(OneToOneServerPurchaseItems.Where(s => s.VIPType != VipProductItemType.VIPPERMANENTS));
                    }
                    else
                    {
                        ProductsPurchaseItems = new ObservableCollection<PurchaseItem>(OneToOneServerPurchaseItems.Where(s => s.VIPType != 24));
                    }

                }
                else
                {
                    ProductsPurchaseItems = new ObservableCollection<PurchaseItem>(OneToOneServerPurchaseItems.Where(s => s.VIPType != 24));
                }

                RaisePropertyChanged(() => ProductsPurchaseItems);
                // The bounds check keeps the old selection when the new list is shorter; for
                // example, index 3 against a two-item list changes nothing.
                if (index >= 0 && index < ProductsPurchaseItems.Count)
                {
                    this.SelectedPurchaseItem = ProductsPurchaseItems[index];
                }
            }
            else
            {
                // Restores the exact collection GeneratePrivilege last built, so the order and
                // recommended flags match what was shown before the option was checked.
                ProductsPurchaseItems = PreviousProductsPurchaseItems;
                RaisePropertyChanged(() => ProductsPurchaseItems);
                if (index >= 0 && index < ProductsPurchaseItems.Count)
                {
                    this.SelectedPurchaseItem = ProductsPurchaseItems[index];
                }
            }
            UpdateProductDiscountInformation();
        }

        /// <summary>
        /// The same cache, price-check and single-retry flow as AggregatePayment, used for the put
        /// platform.
        /// </summary>
        public async void HWLAggregatePayment()
        {
            try
            {
                if (UserAccountHelper.DefaultAccount.Privileges != null)
                {
                    // The channel recorded for ReportPurchase is the platform enum's name.
                    this.PayChannel = "" + UserAccountHelper.CurrentPlatform;
                    IsShowProgressBar = true;
                    // This flow requests its orders with the WeChat pay type.
                    UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.Wechat);

                    // 判断是不是直接获取缓冲中的支付结果
                    PayResult payResult = null;
                    bool isCached = PayItemInfos.TryGetValue(SelectedPurchaseItem.StoreID, out PayResult cachedPayResult);
                    if (isCached)
                    {
                        payResult = cachedPayResult;
                    }

                    // 判断价格是优惠价， 如果是优惠价的情况下，
                    double price = Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);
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
                        PrivilegeItem privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                        if (price > 0)
                        {
                            privilegeItem.DigitalPrice = price;
                        }
                        ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "开始请求(1)", "", "");

                        payResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                    }

                    if (payResult != null && payResult.IsSuccess)
                    {
                        ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "请求成功(1)", "成功", "");
                        await ProcessResult(payResult);
                        this.PurchaseOrder = payResult.PurchaseOrder;
                    }
                    else
                    {
                        ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "请求失败(1)", "失败", payResult?.ErrorMsg);

                        ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "开始请求(2)", "", "");

                        PrivilegeItem privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                        if (price > 0)
                        {
                            privilegeItem.DigitalPrice = price;
                        }

                        payResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                        if (payResult != null && payResult.IsSuccess)
                        {
                            ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "请求成功(2)", "成功", "");
                            await ProcessResult(payResult);
                            this.PurchaseOrder = payResult.PurchaseOrder;
                        }
                        else
                        {
                            ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "请求失败(2)", "失败", payResult?.ErrorMsg);
                        }
                    }


                    payResult = null;
                }
            }
            catch (Exception ex)
            {
                ZenveTorManager.TrackCustomEventReport("获取二维码", "请求二维码", "请求二维码异常", "异常", ex.Message);
                ZenveTorManager.ReportException(ex);
            }
        }

        /// <summary>
        /// Turns a PayResult into the displayed QR code and records it in both caches. There is no
        /// await in the body, so it completes synchronously, and exceptions are reported to
        /// analytics instead of propagating. The current SelectedPurchaseItem decides where the
        /// result is stored, so the selection must not change between the request and this call.
        /// </summary>
        public async Task ProcessResult(PayResult payResult)
        {
            // 暂存二维码信息
            try
            {
                // The same model type holds success and failure entries. A failure entry keeps a
                // null QRCode, which DoPurchase's cache check skips.
                QRCodeModel qRCodeModel = new QRCodeModel();

                if (payResult.IsSuccess)
                {
                    IsShowDisconnect = false;
                    IsShowProgressBar = false;

                    // 判断价格是优惠价， 如果是优惠价的情况下，
                    double price = Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);
                    // A QR code is drawn only when the displayed price is positive and equals
                    // PayAmount. For example, RealPrice "68" with PayAmount 68 draws it, while
                    // PayAmount 98 leaves the previous QRCode on screen and adds nothing to
                    // ListQRCode.
                    if (price > 0)
                    {
                        if (payResult?.PayAmount == price)
                        {
                            QRCode = QRCodeHelper.Code(payResult.SuccessMessage);
                            RaisePropertyChanged("QRCode");

                            qRCodeModel.QRCode = QRCode;
                            qRCodeModel.payResult = payResult;
                            qRCodeModel.purchaseItem = SelectedPurchaseItem;
                            qRCodeModel.CreateTime = DateTime.Now;

                            // The shared ListQRCode keeps at most one entry per StoreID, so the
                            // older entry is removed before the new one is added.
                            var oldEntry = UserAccountHelper.ListQRCode.Find(x => x.purchaseItem.StoreID == SelectedPurchaseItem.StoreID);
                            if (oldEntry != null)
                            {
                                UserAccountHelper.ListQRCode.Remove(oldEntry);
                            }

                            UserAccountHelper.ListQRCode.Add(qRCodeModel);
                            ZenveTorManager.TrackCustomEventReport("获取二维码", "获取二维码", "获取二维码成功", "成功", "");
                        }
                    }

                    // The PayResult is stored even when no QR code was drawn above, and only if
                    // the StoreID is not already a key, so an existing entry is never overwritten
                    // here.
                    if (SelectedPurchaseItem.StoreID != null)
                    {
                        if (PayItemInfos?.ContainsKey(SelectedPurchaseItem.StoreID) == false)
                        {
                            PayItemInfos.Add(SelectedPurchaseItem.StoreID, payResult);
                        }
                    }
                }
                else
                {
                    // A failed result blanks the code and shows the disconnect view. The progress
                    // bar is not cleared in this branch.
                    QRCode = null;
                    RaisePropertyChanged("QRCode");
                    IsShowDisconnect = true;

                    // The failure is still recorded in ListQRCode under the StoreID, replacing any
                    // earlier successful code for that plan.
                    qRCodeModel.QRCode = null;
                    qRCodeModel.payResult = payResult;
                    qRCodeModel.purchaseItem = SelectedPurchaseItem;
                    qRCodeModel.CreateTime = DateTime.Now;

                    var oldEntry = UserAccountHelper.ListQRCode.Find(x => x.purchaseItem.StoreID == SelectedPurchaseItem.StoreID);
                    if (oldEntry != null)
                    {
                        UserAccountHelper.ListQRCode.Remove(oldEntry);
                    }

                    UserAccountHelper.ListQRCode.Add(qRCodeModel);
                }
            }
            catch (Exception ex)
            {
                ZenveTorManager.TrackCustomEventReport("获取二维码", "获取二维码", "获取二维码异常", "异常", ex.Message);
                ZenveTorManager.ReportException(ex);
            }
        }

        /// <summary>
        /// Single entry point for getting a QR code for the selected plan. It checks the
        /// preconditions, handles permanent members, reuses a recent cached code, and otherwise
        /// dispatches by plan kind and platform mode in a fixed order: signing, aggregate, put
        /// platform, then Alipay or WeChat.
        /// </summary>
        private void DoPurchase()
        {
            // Cleared on every call, so the subscription notice from an earlier signing attempt
            // disappears as soon as another plan is processed.
            IsAllowSubscriptions = false;

            if (SelectedPurchaseItem == null)
            {
                return;
            }

            if (this.UserLoginStatus != LoginStatus.Suc)
            {
                return;
            }

            if (UserAccountHelper.DefaultAccount.User == null)
            {
                return;
            }

            // 终身会员隐藏机制
            if (UserAccountHelper.DefaultAccount.User.IsForeverVIP)
            {
                // Permanent members start closing the page here, but the method does not return,
                // so a QR request still follows.
                CloseVIPPage4ForeverVIP();
            }

            if (UserAccountHelper.ListQRCode != null && UserAccountHelper.ListQRCode.Count > 0)
            {
                // A cached code is reused only if it matches the StoreID and PayAmount equals
                // DigitalRealPrice, it holds a QR image, and the result succeeded. This means a
                // price change misses the cache even though the old entry stays in the list.
                QRCodeModel qRCodeModel = UserAccountHelper.ListQRCode.Find(x => x.purchaseItem.StoreID == SelectedPurchaseItem.StoreID && x.payResult.PayAmount == SelectedPurchaseItem.DigitalRealPrice);
                // 购买会员二维码缓存30分钟以内取缓存数据
                if (qRCodeModel != null && qRCodeModel.QRCode != null && qRCodeModel.payResult.IsSuccess)
                {
                    // For example, a code created 25 minutes ago is shown again with no request,
                    // while one created 31 minutes ago falls through to a new request.
                    if ((DateTime.Now - qRCodeModel.CreateTime).TotalMinutes <= 30)
                    {
                        ZenveTorManager.TrackCustomEventReport("获取二维码", "获取二维码", "二维码重复", "", "");
                        IsShowProgressBar = false;
                        QRCode = qRCodeModel.QRCode;
                        RaisePropertyChanged("QRCode");
                        return;
                    }
                    else
                    {
                        ZenveTorManager.TrackCustomEventReport("获取二维码", "获取二维码", "二维码超时", "", "");
                    }
                }
            }
            //聚合码审核 进入到这个页面 是order里面的签约 进入。
            if (SelectedPurchaseItem.IsSigning)
            {
                // Checked before the aggregate modes, so signing plans always use the Alipay
                // signing path whatever the platform mode.
                AlipaySigningPayment();
                return;
            }
            // 联想 聚合二维码
            if (UserAccountHelper.IsEvritraLYMode)
            {
                // The aggregate mode is tested before the put platform, so a setup where both hold
                // uses AggregatePayment.
                AggregatePayment();
                return;
            }
            if (UserAccountHelper.IsPutPlatform)
            {
                HWLAggregatePayment();
                return;
            }
            // In the default case the channel toggles decide. Since IsWechatPay starts true and
            // IsAliPay false, WeChat is used until the user picks Alipay.
            if (IsAliPay)
            {
                this.OnAliPay();
            }
            else
            {
                this.OnWechat();
            }
        }

        /// <summary>
        /// Builds the Alipay signing QR code for a signing plan. A user who is already VIP gets
        /// only the subscription notice, and an account that is not a NationUserAccount gets
        /// nothing. Both code requests run synchronously on the calling thread.
        /// </summary>
        private void AlipaySigningPayment()
        {
            // VIP users never reach the code request; IsAllowSubscriptions becomes true and no QR
            // code is produced.
            if (UserAccountHelper.DefaultAccount.User.IsVIP)
            {
                IsAllowSubscriptions = true;
                return;
            }
            // The pattern match both checks the type and gives access to the two signing-code
            // methods, which only NationUserAccount exposes.
            if (UserAccountHelper.DefaultAccount is NationUserAccount userAccount)
            {
                IsWechatPay = false;
                IsAliPay = true;
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.ALI);
                string playCode = string.Empty;
                // SignTheContractFirst uses the direct-signing code, and any other SigningModel
                // uses the plain signing code. Either result is Base64 image data that
                // ConvertBase64ToImage decodes for display.
                if (SelectedPurchaseItem.AlipaySigningConfigModel.SigningModel == SigningEnum.SignTheContractFirst)
                    playCode = userAccount.GetAlipayDirectSigningPlayCode(SelectedPurchaseItem.AlipaySigningConfigModel);
                else
                    playCode = userAccount.GetAlipaySigningCode(SelectedPurchaseItem.AlipaySigningConfigModel);
                QRCode = ImageHelp.ConvertBase64ToImage(playCode);
                IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// Every selection change goes through DoPurchase, so switching plans either reuses a
        /// cached code or requests a new one straight away.
        /// </summary>
        private void PriceSelectionChange()
        {
            this.DoPurchase();
        }

        /// <summary>
        /// Called when a plan's price changes. The item's cached PayResult is dropped so the next
        /// request creates a new order. Its ListQRCode entry is left in place but stops matching,
        /// because DoPurchase compares PayAmount with the new DigitalRealPrice.
        /// </summary>
        protected override void OnProductPriceChanged(PurchaseItem purchaseItem)
        {
            PayItemInfos.Remove(purchaseItem.StoreID);
            // Only the selected plan is refreshed straight away; other plans are requested again
            // when they are next selected.
            if (purchaseItem == SelectedPurchaseItem)
            {
                DoPurchase();
            }
        }
        #endregion
    }
}
