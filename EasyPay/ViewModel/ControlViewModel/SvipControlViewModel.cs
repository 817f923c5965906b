/*
 * Drives a premium-membership purchase panel. It copies the shared account's login and privilege
 * state into bindable properties, builds the plan list from the account's privilege items, and
 * turns the selected plan into a payment QR code. OnLoaded pulls the current state and subscribes
 * to the account's status events. A successful privilege load rebuilds the plans and selects the
 * most expensive one. A successful login, a new selection or a price change runs DoPurchase, which
 * chooses between signing, LY aggregate and put-platform payment. Successful results are cached
 * per StoreID in PayItemInfos. Closing unsubscribes the handlers and may open a retention popup
 * seeded from that cache.
 */
using CommonLibrary.Enums;
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Utils;
using EasyPay.View;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GoogleAnalysis.Shared;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EasyPay.ViewModel.ControlViewModel
{
    /// <summary>
    /// Overrides the base price-change hook, so a repriced plan loses its cached payment result
    /// and, if it is the selected plan, is requested again.
    /// </summary>
    public class SvipControlViewModel : VipBaseViewModel
    {
        #region GalaSoft.MvvmLight.Command.ICommand

        /// <summary>
        /// Runs OnLoaded. That call subscribes this instance to the account's login and privilege
        /// events, so it has to come before any of those events can update the panel.
        /// </summary>
        public RelayCommand LoadCommand { get; set; }

        /// <summary>
        /// Runs OnClose, which removes the handlers that OnLoaded added.
        /// </summary>
        public RelayCommand CloseCommand { get; set; }

        public RelayCommand LoginCommand { get; set; }

        public RelayCommand AliPayCommand { get; set; }

        public RelayCommand WechatCommand { get; set; }

        /// <summary>
        /// Raised when the user picks another plan. It re-runs DoPurchase for the new selection.
        /// </summary>
        public RelayCommand PriceSelectionChangeCommand { get; set; }

        #endregion

        /// <summary>
        /// A public field rather than a property, so changing it raises no notification. OnLoaded
        /// reads it once to decide whether to open the activity view.
        /// </summary>
        public bool IsShow618ActivityView = false;
        int vipListSelectIndex;
        /// <summary>
        /// Switching tabs also moves the selection. Index 0 picks the first personal plan; any
        /// other index picks the first enterprise plan. A null or empty list leaves
        /// SelectedPurchaseItem unchanged. For example, setting 1 while EnterprisePurchaseItems
        /// holds [A, B] selects A.
        /// </summary>
        public int VipListSelectIndex
        {
            get { return vipListSelectIndex; }
            set
            {
                vipListSelectIndex = value;

                if (vipListSelectIndex == 0)
                {
                    if (ProductsPurchaseItems?.Count > 0)
                    {
                        SelectedPurchaseItem = ProductsPurchaseItems[0];
                    }
                }
                else
                {
                    if (EnterprisePurchaseItems?.Count > 0)
                    {
                        SelectedPurchaseItem = EnterprisePurchaseItems[0];
                    }
                }
                RaisePropertyChanged(() => VipListSelectIndex);
            }
        }

        string userName;
        public string UserName
        {
            // A null name shows the placeholder "未登录" (not logged in). An empty string is returned
            // as it is.
            get
            {
                if (userName == null) return "未登录";
                return userName;
            }
            set
            {
                userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        bool isUserVip;
        public bool IsUserVip
        {
            get { return isUserVip; }
            set
            {
                isUserVip = value;
                RaisePropertyChanged("IsUserVip");
            }
        }

        string expireDate;
        public string ExpireDate
        {
            get { return expireDate; }
            set
            {
                expireDate = value;
                RaisePropertyChanged("ExpireDate");
            }
        }

        bool isRightNowBuy;
        /// <summary>
        /// The setter raises no notification. GeneratePrivilege reads the flag once after building
        /// the plans and resets it to false before it calls Login.
        /// </summary>
        public bool IsRightNowBuy
        {
            get { return isRightNowBuy; }
            set { isRightNowBuy = value; }
        }

        bool isDispalyLoginView;
        public bool IsDispalyLoginView
        {
            get { return isDispalyLoginView; }
            set
            {
                base.Set("IsDispalyLoginView", ref isDispalyLoginView, value, true);
            }
        }

        bool isAliPay;
        public bool IsAliPay
        {
            get { return isAliPay; }
            set
            {
                base.Set("IsAliPay", ref isAliPay, value, true);
            }
        }

        /// <summary>
        /// WeChat starts as the selected channel. AlipaySigningPayment switches both flags to
        /// Alipay.
        /// </summary>
        private bool isWechatPay = true;
        public bool IsWechatPay
        {
            get { return isWechatPay; }
            set
            {
                base.Set("IsWechatPay", ref isWechatPay, value, true);
            }
        }

        BitmapImage qRCode;
        public BitmapImage QRCode
        {
            get { return qRCode; }
            set
            {
                base.Set("QRCode", ref qRCode, value, true);
            }
        }

        /// <summary>
        /// 支付渠道
        /// </summary>
        public string PayChannel { get; set; }

        // 下单编号
        public string PurchaseOrder { get; set; }

        /// <summary>
        /// Set by ProcessResult when a purchase result is unsuccessful, and cleared by the next
        /// successful result.
        /// </summary>
        bool isShowDisconnect;
        public bool IsShowDisconnect
        {
            get { return isShowDisconnect; }
            set
            {
                base.Set("IsShowDisconnect", ref isShowDisconnect, value, true);
            }
        }

        bool isShowProgressBar;
        public bool IsShowProgressBar
        {
            get { return isShowProgressBar; }
            set
            {
                base.Set("IsShowProgressBar", ref isShowProgressBar, value, true);
            }
        }

        /// <summary>
        /// 是否显示已经购买视图
        /// </summary>
        public bool IsShowAlReadyBuy
        {
            // Recomputed on every read, so it depends on the UserLoginStatus setter to raise its
            // change notification. It is true only for a successful login with a user who is VIP.
            get
            {
                return UserLoginStatus == LoginStatus.Suc &&
                    UserAccountHelper.DefaultAccount.User != null &&
                    UserAccountHelper.DefaultAccount.User.IsVIP;
            }
        }

        /// <summary>
        /// 是否显示可以购买
        /// </summary>
        public bool IsReadyToBuy
        {
            // Login also checks this, after its login attempt, as one of two conditions for
            // starting DoPurchase.
            get
            {
                return UserLoginStatus == LoginStatus.Suc &&
                    UserAccountHelper.DefaultAccount.User != null;
            }
        }


        /// <summary>
        /// 是否联想乐云支付
        /// </summary>
        public bool IsEvritraLyPay
        {
            // Read live from the helper. When true, the UserLoginStatus setter prefixes the
            // display name with "Evritra ".
            get { return UserAccountHelper.IsEvritraLYMode; }
        }

        /// <summary>
        /// Captured once in the constructor. Win32 versus any other platform decides how
        /// GeneratePrivilege builds plans and which discount flags are true.
        /// </summary>
        Platform currentPlatfrom;
        public Platform CurrentPlatfrom
        {
            get { return currentPlatfrom; }
            set { currentPlatfrom = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property name is ignored. Whenever the login status is Suc, this starts DoPurchase.
        /// The UserLoginStatus setter calls it on every assignment, so each refresh that finds a
        /// logged-in user requests a payment code.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.UserLoginStatus == LoginStatus.Suc)
            {
                DoPurchase();
            }
        }

        LoginStatus loginStatus;
        public LoginStatus UserLoginStatus
        {
            get { return loginStatus; }
            // Dependent notifications go out first. DoPurchase is then triggered, and only after
            // that are the name, VIP flag and expiry text updated. A purchase started here
            // therefore sees the previous UserName and ExpireDate.
            set
            {
                loginStatus = value;
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowAlReadyBuy");
                RaisePropertyChanged("IsReadyToBuy");
                RaisePropertyChanged("UserLoginStatus");
                OnPropertyChanged("UserLoginStatus");

                // The Suc branch reads DefaultAccount.User directly, so a Suc status must come
                // with a non-null User.
                if (this.loginStatus == LoginStatus.Suc)
                {
                    // ShowName is preferred. It falls back to UserName when ShowName is null,
                    // empty or whitespace. For example, ShowName "  " with UserName "abc" gives
                    // "abc", or "Evritra abc" in LY mode.
                    this.UserName = string.IsNullOrWhiteSpace(UserAccountHelper.DefaultAccount.User.ShowName) ? UserAccountHelper.DefaultAccount.User.UserName : UserAccountHelper.DefaultAccount.User.ShowName;

                    if (IsEvritraLyPay)
                    {
                        UserName = "Evritra " + UserName;
                    }

                    this.IsUserVip = UserAccountHelper.DefaultAccount.User.IsVIP;

                    // Permanent members get "永不过期" (never expires). Everyone else gets "到期时间: "
                    // (expiry time) followed by ExpiredDate.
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
                    // Any status other than Suc clears the name, the VIP flag and the expiry text,
                    // so UserName shows the placeholder.
                    this.userName = null;
                    this.IsUserVip = false;
                    this.ExpireDate = "";
                }
                RaisePropertyChanged("UserName");
                RaisePropertyChanged("IsUserVip");
                RaisePropertyChanged("ExpireDate");
            }
        }

        public event EventHandler UserLoginStatusChanged;

        private void OnUserLoginStatusChanged()
        {
            if (UserLoginStatusChanged != null)
            {
                UserLoginStatusChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A public backing field. Assigning it directly skips the three notifications that the
        /// property setter raises.
        /// </summary>
        public PrivilegeStatus getPrivilegeStatus;
        public PrivilegeStatus GetPrivilegeStatus
        {
            get { return getPrivilegeStatus; }
            set
            {
                getPrivilegeStatus = value;
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowReloading");
                RaisePropertyChanged("IsShowVIPPrivilege");
            }
        }

        /// <summary>
        /// Depends on both statuses, which is why both the privilege setter and the login setter
        /// notify it. It shows while privileges or login are Loading.
        /// </summary>
        public bool IsShowCircleProgress
        {
            get { return this.GetPrivilegeStatus == PrivilegeStatus.Loading || this.UserLoginStatus == LoginStatus.Loading; }
        }

        public bool IsShowReloading
        {
            get { return this.GetPrivilegeStatus == PrivilegeStatus.Fail; }
        }

        public bool IsShowVIPPrivilege
        {
            get { return this.GetPrivilegeStatus == PrivilegeStatus.Suc; }
        }

        public bool IsShowEnporePrivilege
        {
            // True only when the value is exactly "b" (ordinal, case-sensitive). The value must be
            // non-null, because Equals is called on it.
            get => UserAccountHelper.ABSemIsShowEnporePrivilege.Equals("b");
        }

        public bool IsNoShowEnporePrivilege
        {
            get => !IsShowEnporePrivilege;
        }

        private string bDSEMHeaderStr;
        public string BDSEMHeaderStr
        {
            // The getter rebuilds the header from IsShowEnporePrivilege on every read and
            // overwrites the backing field. A value assigned through the setter is therefore
            // replaced on the next read: "个人会员" (personal membership) or "会员中心" (member center).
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
        /// 是否显示订阅
        /// </summary>
        public bool IsShowSubcribe
        {
            // Subscriptions are offered only on the win32 platform.
            get => CurrentPlatfrom == Platform.win32;
        }

        private bool purchaseDoubleClickPrevent;
        /// <summary>
        /// CanPurchase returns false while this is true.
        /// </summary>
        public bool PurchaseDoubleClickPrevent
        {
            get
            {
                return purchaseDoubleClickPrevent;
            }
            set
            {
                purchaseDoubleClickPrevent = value;
            }
        }

        public string BannerTitle
        {
            get => "购买永久会员";
        }

        public string BannerDescription
        {
            get => "可畅享终身VIP专属权益";
        }

        private bool isAllowSubscriptions;
        /// <summary>
        /// DoPurchase resets this to false on every run. AlipaySigningPayment sets it to true only
        /// for a user who is already VIP and has a signing plan selected.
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

        /// <summary>
        /// Cache of successful purchase results keyed by StoreID. ProcessResult adds only the first
        /// success for a key. The aggregate paths remove an entry whose PayAmount differs from the
        /// plan's real price. OnProductPriceChanged removes an entry on repricing. OnClose passes
        /// an entry to the retention popup.
        /// </summary>
        private Dictionary<string, PayResult> PayItemInfos;

        /// <summary>
        /// The cache must exist before any command runs, because every payment path reads it. The
        /// platform is read once here, so later changes on the account do not affect this instance.
        /// </summary>
        public SvipControlViewModel()
        {
            PayItemInfos = new Dictionary<string, PayResult>();

            CurrentPlatfrom = UserAccountHelper.DefaultAccount.CurrentPlatform;

            this.LoadCommand = new RelayCommand(OnLoaded);
            this.CloseCommand = new RelayCommand(OnClose);
            this.LoginCommand = new RelayCommand(Login);
            this.AliPayCommand = new RelayCommand(OnAliPay);
            this.WechatCommand = new RelayCommand(OnWechat);
            this.PriceSelectionChangeCommand = new RelayCommand(PriceSelectionChange);
        }

        /// <summary>
        /// Order matters here. The current login and privilege state are pulled synchronously
        /// through the dispatcher before the change events are subscribed. Each call adds one more
        /// subscription, and each OnClose removes one. For win32, prices come from
        /// GetItemPriceById. Elsewhere the items are re-requested only when the last privilege load
        /// failed.
        /// </summary>
        public async void OnLoaded()
        {
            AnalysisServices.SendDataBuriedPoint("VIP页面");

            this.GetLoginMessage();
            this.GetPrivilegeMessage();
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;

            UserAccountHelper.StartTimer();

            if (IsShowDiscountNative)
            {
                GetItemPriceById();
            }
            else
            {
                if (this.GetPrivilegeStatus == PrivilegeStatus.Fail)
                {
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem();
                }
            }

            if(IsShow618ActivityView)
            {
                ActivityHelp.ShowActivitiesView(ActivityEnum.LY618_Ordinary, "VIPProductsControl");
            }

            // Set after the awaited reload, so the progress bar is turned on once loading returns.
            IsShowProgressBar = true;
        }

        /// <summary>
        /// The purchase details are ignored. The handler clears the account's IsHasShowVip flag,
        /// removes itself so it runs at most once per subscription, and closes the view.
        /// </summary>
        void DefaultAccount_VipPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc, string source, bool isRenewal, string purchaseContent)
        {
            UserAccountHelper.DefaultAccount.IsHasShowVip = false;
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Refreshes the user info first, so the account holds the new VIP state when the page
        /// closes. The closing steps run inside Dispatcher.Invoke, which guarantees they touch the
        /// UI on the dispatcher thread. showVipInfo controls whether the account's VIP info view
        /// follows the close.
        /// </summary>
        private async void CloseVIPPage4ForeverVIP(bool showVipInfo = true)
        {
            await UserAccountHelper.DefaultAccount.GetUserInfo(true);

            this.Result = true;
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserAccountHelper.DefaultAccount.IsHasShowVip = false;

                this.CloseAction?.Invoke();

                if (showVipInfo)
                    UserAccountHelper.DefaultAccount.ShowVipInfo();
            });
        }

        /// <summary>
        /// "0" is sent on the "LoginStatue" token before any check, even when no login is
        /// attempted. A login runs only when the status is Fail on win32. In LY mode the auto login
        /// sends "1" or "-1"; otherwise the login dialog's boolean result is awaited.
        /// </summary>
        private async void Login()
        {
            Messenger.Default.Send("0", "LoginStatue");

            if (UserLoginStatus == LoginStatus.Fail && CurrentPlatfrom == Platform.win32)
            {
                if (UserAccountHelper.IsEvritraLYMode)
                {
                    var result = await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(false, false);

                    if (result)
                    {
                        Messenger.Default.Send("1", "LoginStatue");
                    }
                    else
                    {
                        Messenger.Default.Send("-1", "LoginStatue");
                    }

                    // Buying starts either when the account already reads as ready or when the
                    // login call reported success. This covers the case where the status event has
                    // not yet updated UserLoginStatus.
                    if (IsReadyToBuy || result)
                        DoPurchase();
                }
                else
                {
                    // Hosted under the same "VIPProductsControl" token that OnLoaded passes to the
                    // activity view. The empty initializer leaves UserLoginViewModel with its
                    // defaults.
                    var win = Dialog.Show<EasyPay.View.UserLogin>("VIPProductsControl").Initialize<UserLoginViewModel>(v =>
                    {

                    });

                    bool result = await win.GetResultAsync<bool>();
                    if (IsReadyToBuy || result)
                        DoPurchase();
                }
            }
        }

        /// <summary>
        /// The argument is ignored, and the status is re-read from the account. GetPrivilegeMessage
        /// moves the work onto the UI thread, so this handler can be raised from any thread.
        /// </summary>
        void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            this.GetPrivilegeMessage();
        }

        void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            this.GetLoginMessage();
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the UI thread has applied the state. Assigning
        /// UserLoginStatus can start DoPurchase inside this call. The login view stays visible
        /// unless the status is Suc and a user object exists.
        /// </summary>
        public void GetLoginMessage()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
                if (this.UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null)
                {
                    IsDispalyLoginView = false;
                }
                else
                {
                    IsDispalyLoginView = true;
                }
            });
        }

        /// <summary>
        /// The plan list is rebuilt only on Suc. Loading and Fail just update the spinner and reload
        /// flags through the GetPrivilegeStatus setter.
        /// </summary>
        public void GetPrivilegeMessage()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.GetPrivilegeStatus = UserAccountHelper.DefaultAccount.CurrentLPrivilegeStatus;
                if (this.GetPrivilegeStatus == PrivilegeStatus.Suc)
                {
                    GeneratePrivilege();
                }
            });
        }

        /// <summary>
        /// Always true on win32. On other platforms it is true only when the first privilege item's
        /// Unit is "CNY". For example, uwp with a first item in "USD" gives false.
        /// </summary>
        public bool IsShowDiscount
        {
            get
            {
                return CurrentPlatfrom == Platform.win32 || (UserAccountHelper.DefaultAccount.Privileges != null && UserAccountHelper.DefaultAccount.Privileges.Count() > 0 && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY");
            }
        }

        /// <summary>
        /// Because IsShowDiscount is always true on win32, this is equivalent to CurrentPlatfrom ==
        /// Platform.win32.
        /// </summary>
        public bool IsShowDiscountNative
        {
            get { return IsShowDiscount && CurrentPlatfrom == Platform.win32; }
        }

        public bool IsShowDiscountMicrosoft
        {
            get { return IsShowDiscount && CurrentPlatfrom == Platform.uwp; }
        }

        /// <summary>
        /// This flag and IsNotShowDiscountNativePut split win32 into put and non-put cases and are
        /// never both true. For example, NativePut on win32 makes this true and the other false.
        /// </summary>
        public bool IsShowDiscountNativePut
        {
            get { return IsShowDiscountNative && (UserAccountHelper.CurrentPlatform == DataServicesPlatform.NativePut || UserAccountHelper.CurrentPlatform == DataServicesPlatform.ShareselfNativePut || UserAccountHelper.IsPutPlatform); }
        }

        public bool IsNotShowDiscountNativePut
        {
            get { return IsShowDiscountNative && UserAccountHelper.CurrentPlatform != DataServicesPlatform.ShareselfNativePut && UserAccountHelper.CurrentPlatform != DataServicesPlatform.NativePut && !UserAccountHelper.IsPutPlatform; }
        }

        /// <summary>
        /// Wires the plan's callback to GeneratePrivilege, so that plan can trigger a full rebuild
        /// of the list. Each call adds one more handler.
        /// </summary>
        public void AddPurchaseItem(ref PurchaseItem purchaseItem)
        {
            purchaseItem.GeneratePrivilegeCallback += GeneratePrivilege;
        }

        /// <summary>
        /// Rebuilds the plan list from the account's privileges. On platforms other than win32,
        /// each item is first repriced from configuration and its original price is reset. The
        /// account then re-sorts its items before plan entries are created. Nothing happens while
        /// Privileges is null.
        /// </summary>
        public void GeneratePrivilege()
        {
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                RaisePropertyChanged("IsShowDiscount");
                RaisePropertyChanged("IsShowDiscountNative");
                RaisePropertyChanged("IsShowDiscountMicrosoft");

                // The list is cleared before the rebuild, so plans from an earlier load never
                // survive into the new one.
                ProductsPurchaseItems.Clear();

                foreach (var item in UserAccountHelper.DefaultAccount.Privileges)
                {
                    if (CurrentPlatfrom != Platform.win32)
                    {
                        RepricingProductByNew(item);
                        RepricingOriginalPrice(item);
                    }
                }

                UserAccountHelper.DefaultAccount.AgainToPriceSort();

                PrivilegeItem[] privilegeItems = new PrivilegeItem[UserAccountHelper.DefaultAccount.Privileges.Count()];
                UserAccountHelper.DefaultAccount.Privileges.CopyTo(privilegeItems, 0);

                foreach (PrivilegeItem privilegeItem in UserAccountHelper.DefaultAccount.Privileges)
                {
                    if (CurrentPlatfrom == Platform.win32)
                    {
                        // On win32 every privilege item becomes a plan without filtering by
                        // VIPType. Price, RealPrice and DisplayPrice all receive the same raw
                        // price text.
                        ProductsPurchaseItems.Add(new PurchaseItem()
                        {
                            Price = privilegeItem.Price,
                            RealPrice = privilegeItem.Price,
                            DisplayPrice = privilegeItem.Price,
                            Name = privilegeItem.Title,
                            StoreID = privilegeItem.Key,
                            VIPType = privilegeItem.VIPType,
                            Key = privilegeItem.Key,
                        });
                    }
                    else
                    {
                        // On other platforms only items with a VIPType in the listed cases become
                        // plans. Titles come from application resources and are null when the key
                        // is missing. Price holds "¥" plus OriginalPrice, while RealPrice holds
                        // the current price. For example, OriginalPrice "99" with Price "68" gives
                        // Price "¥99" and RealPrice "68".
                        string title = privilegeItem.Title;
                        if (privilegeItem.VIPType.HasValue)
                        {
                            switch (privilegeItem.VIPType.Value)
                            {
                                case VipProductItemType.Triennium:
                                    // A VIPType of 36 is listed only for key "0406". Other items
                                    // of that type are dropped.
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
                                        });
                                    }
                                    break;
                                // Both -7 and 7 use the VIP_Week title.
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
                                    });
                                    break;
                                // This case builds the "¥" text from Price instead of
                                // OriginalPrice. It also swaps the title to VIP_Quarter for
                                // Is618ActivityGroupC.
                                case VipProductItemType.HALFYEAR:
                                    title = GetI18NString("VIP_SixMonths");
                                    if (ActivityHelp.Is618ActivityGroupC)
                                    {
                                        title = GetI18NString("VIP_Quarter");
                                    }
                                    ProductsPurchaseItems.Add(new PurchaseItem()
                                    {
                                        Price = "¥" + privilegeItem.Price,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                    });
                                    break;
                                case VipProductItemType.VIPMONTH:
                                    title = GetI18NString("VIP_Month");
                                    ProductsPurchaseItems.Add(new PurchaseItem()
                                    {
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                    });
                                    break;
                                case VipProductItemType.VIPQUARTER:
                                    title = GetI18NString("VIP_Quarter");
                                    // Types 3, 12 and 13 are wired through AddPurchaseItem, so
                                    // they can trigger a rebuild. Only type 13 is flagged
                                    // IsRecommand.
                                    PurchaseItem purchaseItem3 = new PurchaseItem()
                                    {
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        IsRecommand = false
                                    };
                                    AddPurchaseItem(ref purchaseItem3);
                                    ProductsPurchaseItems.Add(purchaseItem3);
                                    break;
                                case VipProductItemType.VIPYEAR:
                                    title = GetI18NString("VIP_Year");
                                    PurchaseItem purchaseItem12 = new PurchaseItem()
                                    {
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        IsRecommand = false
                                    };
                                    AddPurchaseItem(ref purchaseItem12);
                                    ProductsPurchaseItems.Add(purchaseItem12);
                                    break;
                                case VipProductItemType.VIPPERMANENTS:
                                    title = GetI18NString("VIP_Fever");
                                    PurchaseItem purchaseItem13 = new PurchaseItem()
                                    {
                                        Price = "¥" + privilegeItem.OriginalPrice,
                                        RealPrice = privilegeItem.Price,
                                        DisplayPrice = privilegeItem.Price,
                                        Name = title,
                                        StoreID = privilegeItem.Key,
                                        VIPType = privilegeItem.VIPType,
                                        Key = privilegeItem.Key,
                                        IsRecommand = true
                                    };
                                    AddPurchaseItem(ref purchaseItem13);
                                    ProductsPurchaseItems.Add(purchaseItem13);
                                    break;
                                // These types produce no plan here. A plan with VIPType 24, which
                                // OnClose looks for, can therefore only come from the win32
                                // branch.
                                case 2:
                                case 4:
                                case 5:
                                case 24:
                                default:
                                    break;
                            }
                        }
                    }
                }
                // Plans are ordered by DigitalDisplayPrice, highest first, and the collection is
                // replaced with a new instance. The highest price becomes the selection. For
                // example, plans at 268, 68 and 30 leave the 268 plan selected.
                var list = ProductsPurchaseItems.OrderByDescending(item => item.DigitalDisplayPrice).ToList();
                ProductsPurchaseItems = new ObservableCollection<PurchaseItem>(list);
                var firstItem = ProductsPurchaseItems.FirstOrDefault();
                if (firstItem != null)
                {
                    SelectedPurchaseItem = firstItem;
                }

                // A pending buy request is used only once. The flag is cleared before Login, so a
                // rebuild triggered during login does not call Login again.
                if (IsRightNowBuy && CanPurchase(null))
                {
                    IsRightNowBuy = false;
                    Login();
                }

                UpdateProductDiscountInformation();
            }
        }

        /// <summary>
        /// The argument is ignored. Purchasing needs a selected plan and no active double-click
        /// block.
        /// </summary>
        public bool CanPurchase(string arg)
        {
            return this.SelectedPurchaseItem != null && !this.PurchaseDoubleClickPrevent;
        }

        /// <summary>
        /// Returns null for a blank key or a key missing from the application resources. Otherwise
        /// it returns the resource's ToString().
        /// </summary>
        protected string GetI18NString(string i18NKey)
        {
            if (!string.IsNullOrWhiteSpace(i18NKey) && Application.Current.Resources.Contains(i18NKey))
            {
                return Application.Current.Resources[i18NKey].ToString();
            }
            return null;
        }

        /// <summary>
        /// Removes the three account handlers first, so no status event reaches this instance after
        /// the close. The view closes directly when the user is already VIP, privileges are not
        /// loaded, or NotRemindAgain is set. Otherwise it closes and may then show the retention
        /// popup.
        /// </summary>
        public async void OnClose()
        {
            AnalysisServices.SendDataBuriedPoint("VIP页面-关闭");
            BaseUserAccount baseUserAccount = (BaseUserAccount)UserAccountHelper.DefaultAccount;
            baseUserAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            baseUserAccount.CurrentPrivilegeStatusChanged -= DefaultAccount_CurrentPrivilegeStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;

            if (this.IsShowAlReadyBuy || this.GetPrivilegeStatus != PrivilegeStatus.Suc || Properties.Settings.Default.NotRemindAgain)
            {
                this.Result = true;
                baseUserAccount.IsHasShowVip = false;
                this.CloseAction?.Invoke();
            }
            else
            {
                baseUserAccount.IsHasShowVip = false;
                this.CloseAction?.Invoke();

                AnalysisServices.SendDataBuriedPoint("促销窗");

                // Group C closes without a popup, and Result is left unset.
                if (ActivityHelp.Is618ActivityGroupC)
                {
                    return;
                }

                if (ProductsPurchaseItems.Count > 0)
                {
                    // Only a plan whose VIPType is 24 opens the retention popup. Without one, the
                    // close ends here and Result is left unset.
                    var product = ProductsPurchaseItems.FirstOrDefault(y => y.VIPType.Equals(24));

                    if (product != null)
                    {
                        // Shown under the account's window key, because this view has already been
                        // closed. The popup receives the plan and any cached result for its
                        // StoreID.
                        var keepPop = Dialog.Show(new KeepPopupWindow(), baseUserAccount.WindowKey).Initialize<KeepPopupViewModel>(x =>
                        {
                            x.SelectedPurchaseItem = product;
                            var item = x.SelectedPurchaseItem;
                            PayResult payResult;
                            if (PayItemInfos.TryGetValue(item.StoreID, out payResult))
                            {
                                x.MaxPrirePayResult = payResult;
                            }
                        });
                        // Result is set to true after the popup closes, whatever the popup
                        // returned.
                        await keepPop.GetResultAsync<bool>();

                        this.Result = true;
                    }

                }
            }
        }

        /// <summary>
        /// Signing plans are ignored here and use AlipaySigningPayment through DoPurchase instead.
        /// This path never checks the cache. Every click places a new order for the privilege item
        /// whose Key matches the plan's StoreID.
        /// </summary>
        public async void OnAliPay()
        {
            if (this.SelectedPurchaseItem.IsSigning)
            {
                return;
            }

            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                this.PayChannel = "alipay";
                this.IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => { return LoginType.ALI; });
                var privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == this.SelectedPurchaseItem.StoreID);
                PayResult payResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                ProcessResult(payResult);
                PurchaseOrder = payResult.PurchaseOrder;

                this.IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// Same flow as OnAliPay but with the WeChat pay type. The order number is copied from the
        /// result after ProcessResult has shown or cleared the QR code.
        /// </summary>
        public async void OnWechat()
        {
            if (this.SelectedPurchaseItem.IsSigning)
            {
                return;
            }

            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                this.PayChannel = "wechat";
                this.IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => { return LoginType.Wechat; });
                var privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == this.SelectedPurchaseItem.StoreID);
                PayResult payResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                ProcessResult(payResult);
                PurchaseOrder = payResult.PurchaseOrder;

                this.IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// LY mode only. A cached result is reused only when the plan's real price is 0 or
        /// unparsable, or when the cached PayAmount equals that price. For example, a cached 68
        /// with RealPrice "58" is discarded, and a new order is placed at 58. A failed order is
        /// placed once more; a second failure shows the disconnect state.
        /// </summary>
        public async void AggregatePayment(bool isRetry = false)
        {
            if (UserAccountHelper.IsEvritraLYMode)
            {
                if (UserAccountHelper.DefaultAccount.Privileges != null)
                {
                    this.PayChannel = LoginType.EvritraLY.ToString();
                    UserAccountHelper.DefaultAccount.SetWin32PayType(() => { return LoginType.EvritraLY; });

                    PayResult payResult2 = null;
                    PayResult cachedResult;
                    if (PayItemInfos.TryGetValue(SelectedPurchaseItem.StoreID, out cachedResult))
                    {
                        payResult2 = cachedResult;
                    }

                    var realPrice = CommonLibrary.Tools.Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);

                    if (realPrice > 0)
                    {
                        if(payResult2 == null || payResult2.PayAmount != realPrice)
                        {
                            payResult2 = null;

                            PayItemInfos.Remove(SelectedPurchaseItem.StoreID);
                        }
                    }

                    if (payResult2 == null)
                    {
                        var privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == this.SelectedPurchaseItem.StoreID);

                        if(realPrice > 0)
                        {
                            // Writes the displayed real price onto the account's shared privilege
                            // item, so the order is placed at the price shown on the plan.
                            privilegeItem.DigitalPrice = realPrice;
                        }

                        PayResult payResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                        // A null or unsuccessful result re-enters this method once, which places the
                        // order again; a second unsuccessful result goes to ProcessResult.
                        if (payResult != null && payResult.IsSuccess)
                        {
                            ProcessResult(payResult);
                            PurchaseOrder = payResult.PurchaseOrder;

                            this.IsShowProgressBar = false;
                        }
                        else if (!isRetry)
                        {
                            AggregatePayment(true);
                        }
                        else if (payResult != null)
                        {
                            ProcessResult(payResult);
                            this.IsShowProgressBar = false;
                        }
                    }
                    else
                    {
                        if (payResult2.IsSuccess)
                        {
                            ProcessResult(payResult2);
                            PurchaseOrder = payResult2.PurchaseOrder;

                            this.IsShowProgressBar = false;
                        }
                        else if (!isRetry)
                        {
                            AggregatePayment(true);
                        }
                        else
                        {
                            ProcessResult(payResult2);
                            this.IsShowProgressBar = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same caching rule as AggregatePayment, with the platform name as the channel and the
        /// WeChat pay type. Any non-null result goes to ProcessResult, which shows the disconnect
        /// state on failure. This path does not retry.
        /// </summary>
        public async void HWLAggregatePayment()
        {
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                this.PayChannel = UserAccountHelper.CurrentPlatform.ToString();
                this.IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => { return LoginType.Wechat; });

                PayResult payResult2 = null;
                PayResult cachedResult;
                if (PayItemInfos.TryGetValue(SelectedPurchaseItem.StoreID, out cachedResult))
                {
                    payResult2 = cachedResult;
                }

                var realPrice = CommonLibrary.Tools.Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);

                if (realPrice > 0)
                {
                    if (payResult2 == null || payResult2.PayAmount != realPrice)
                    {
                        payResult2 = null;

                        PayItemInfos.Remove(SelectedPurchaseItem.StoreID);
                    }
                }

                if (payResult2 == null)
                {
                    var privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == this.SelectedPurchaseItem.StoreID);

                    if (realPrice > 0)
                    {
                        privilegeItem.DigitalPrice = realPrice;
                    }

                    payResult2 = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                }

                if (payResult2 != null)
                {
                    ProcessResult(payResult2);
                    PurchaseOrder = payResult2.PurchaseOrder;

                    this.IsShowProgressBar = false;
                    RaisePropertyChanged("IsShowProgressBar");
                }
            }
        }

        /// <summary>
        /// payResult is read before any null check, so callers must pass a non-null result. The QR
        /// code changes only when the plan's real price is above 0 and equals PayAmount. For
        /// example, RealPrice "68.00" with PayAmount 68 shows the code, while PayAmount 58 keeps
        /// the previous one.
        /// </summary>
        public void ProcessResult(PayResult payResult)
        {
            if (payResult.IsSuccess)
            {
                if (this.IsShowDisconnect)
                {
                    this.IsShowDisconnect = false;
                }
                if (this.SelectedPurchaseItem != null)
                {
                    var realPrice = CommonLibrary.Tools.Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);

                    if (realPrice > 0)
                    {
                        if (payResult != null && payResult.PayAmount == realPrice)
                        {
                            this.QRCode = QRCodeHelper.Code(payResult.SuccessMessage, 5, 8);
                            RaisePropertyChanged("QRCode");
                        }
                    }

                    // Only the first successful result for a StoreID is stored. Later successes
                    // for the same plan leave the cached entry as it is.
                    if (this.SelectedPurchaseItem.StoreID != null)
                    {
                        if (PayItemInfos?.ContainsKey(this.SelectedPurchaseItem.StoreID) == false)
                        {
                            this.PayItemInfos.Add(this.SelectedPurchaseItem.StoreID, payResult);
                        }
                    }
                }
            }
            else
            {
                // A failed result clears the QR code, so no stale code for another order stays on
                // screen.
                this.IsShowDisconnect = true;
                this.QRCode = null;
            }
        }

        /// <summary>
        /// When nothing is selected, the first plan is chosen. The method returns without a user or
        /// without plans. Signing plans take priority, then LY mode, then put platforms. Any other
        /// account requests nothing here and relies on the Alipay and WeChat commands.
        /// </summary>
        public void DoPurchase()
        {
            this.IsAllowSubscriptions = false;

            if (this.SelectedPurchaseItem == null)
            {
                if (this.ProductsPurchaseItems == null || this.ProductsPurchaseItems.Count == 0)
                    return;
                else
                {
                    this.SelectedPurchaseItem = this.ProductsPurchaseItems[0];
                }
            }

            if (UserAccountHelper.DefaultAccount.User == null)
                return;

            if (this.SelectedPurchaseItem.IsSigning)
            {
                AlipaySigningPayment();
            }
            else if (UserAccountHelper.IsEvritraLYMode)
            {
                AggregatePayment();
            }
            else if (UserAccountHelper.IsPutPlatform)
            {
                HWLAggregatePayment();
            }
        }

        /// <summary>
        /// Runs synchronously, so the progress bar goes on and off within the same call. Only
        /// NationUserAccount can produce signing codes; other account types change nothing. The
        /// signing model decides whether the code signs and pays directly or only signs.
        /// </summary>
        private void AlipaySigningPayment()
        {
            // VIP用户展示常态页面
            if (UserAccountHelper.DefaultAccount.User.IsVIP)
            {
                this.IsAllowSubscriptions = true;
                return;
            }

            NationUserAccount nationUserAccount = UserAccountHelper.DefaultAccount as NationUserAccount;
            if (nationUserAccount != null)
            {
                IsWechatPay = false;
                IsAliPay = true;
                this.IsShowProgressBar = true;

                UserAccountHelper.DefaultAccount.SetWin32PayType(() => { return LoginType.ALI; });

                string qRCode = string.Empty;

                if (this.SelectedPurchaseItem.AlipaySigningConfigModel.SigningModel == SigningEnum.SignTheContractFirst)
                {
                    qRCode = nationUserAccount.GetAlipayDirectSigningPlayCode(this.SelectedPurchaseItem.AlipaySigningConfigModel);
                }
                else
                {
                    qRCode = nationUserAccount.GetAlipaySigningCode(this.SelectedPurchaseItem.AlipaySigningConfigModel);
                }

                // The account returns the code as base64 image text, which is converted here into
                // the displayed bitmap.
                this.QRCode = ImageHelp.ConvertBase64ToImage(qRCode);

                this.IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// Any plan change re-enters the full DoPurchase selection.
        /// </summary>
        public void PriceSelectionChange()
        {
            DoPurchase();
        }

        /// <summary>
        /// Any repriced plan loses its cached result. Only a change to the exact selected instance,
        /// checked by reference, requests a new payment; an equal copy of the plan does not.
        /// </summary>
        protected override void OnProductPriceChanged(PurchaseItem purchaseItem)
        {
            PayItemInfos.Remove(purchaseItem.StoreID);

            if (object.ReferenceEquals(purchaseItem, this.SelectedPurchaseItem))
            {
                DoPurchase();
            }
        }

        /// <summary>
        /// Only the listed platforms are repriced; other platforms leave the item untouched. The
        /// configured price for the platform name, "Svip" and the VIPType text must parse as an
        /// int, or the item keeps its price. For example, a configured "58" sets Price to "58" and
        /// DigitalPrice to 58.0, while "58.5" changes nothing.
        /// </summary>
        protected void RepricingProductByNew(PrivilegeItem item)
        {
            switch (UserAccountHelper.CurrentPlatform)
            {
                case DataServicesPlatform.AliMBD:
                case DataServicesPlatform.AliMBDEducation:
                case DataServicesPlatform.StoreUWP:
                case DataServicesPlatform.ShareselfNativePut:
                case DataServicesPlatform.WebiteUWP:
                case DataServicesPlatform.EFiling360:
                case DataServicesPlatform.BaiduPDFOuter:
                case DataServicesPlatform.GaoTeOrder:
                case DataServicesPlatform.GaoTeSDK:
                case DataServicesPlatform.YOOZOO:
                case DataServicesPlatform.ShenFenZheng:
                case DataServicesPlatform.LocalYOOZOO:
                case DataServicesPlatform.PhotoUtils:
                    {
                        if (item.VIPType.HasValue)
                        {
                            int price;
                            bool canConvert;
                            canConvert = int.TryParse(EasyPay.Utils.GetPriceConfigHelper.Instance.GetPriceByVipType(UserAccountHelper.CurrentPlatform.ToString(), "Svip", item.VIPType.Value.ToString()), out price);

                            if (!canConvert)
                            {
                                return;
                            }

                            item.Price = price.ToString();

                            double digitalPrice;
                            bool convertSuccess = double.TryParse(item.Price, out digitalPrice);

                            if (convertSuccess)
                            {
                                item.DigitalPrice = digitalPrice;
                            }
                        }
                    }
                    return;
            }
        }
    }
}
