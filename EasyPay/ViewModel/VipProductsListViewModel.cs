/*
 * Drives the membership purchase screen: it copies the shared account's login and discount state
 * into bindable properties, builds the plan lists from the account's privilege items, and turns
 * the chosen plan into a payment QR code. OnLoaded reads the current state, then subscribes to
 * account events; those events re-run GetLoginMessage and GetPrivilegeMessage on the UI thread,
 * and a successful discount load calls GeneratePrivilege to rebuild ProductsPurchaseItems,
 * EnterprisePurchaseItems and OneToOneServerPurchaseItems. DoPurchase routes the selected plan to
 * a signing, aggregate or put payment path, and each path hands its PayResult to ProcessResult,
 * which shows the code and caches the result per store ID in PayItemInfos. OnClose removes the
 * handlers and may open a retention popup, and the one-to-one toggle swaps the plan list, with
 * PreviousProductsPurchaseItems keeping the standard list so it can be restored.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GoogleAnalysis.Shared;
using HandyControl.Tools.Extension;
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Properties;
using EasyPay.Utils;
using EasyPay.View;
using EasyPay.View.Activity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using HandyControl.Controls;
using CommonLibrary.Enums;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// Inherits SelectedPurchaseItem, the three purchase item collections, Result, CloseAction and
    /// the OnProductPriceChanged hook from VipBaseViewModel; this class fills and switches those
    /// collections and reacts to price changes.
    /// </summary>
    public class VipProductsListViewModel : VipBaseViewModel
    {
        /// <summary>
        /// Defaults to false, so OnLoaded opens the activity view only if a caller sets this field
        /// to true before the load command runs.
        /// </summary>
        public bool IsShow618ActivityView = false;
        #region Attribute
        /// <summary>
        /// 选项卡索引
        /// </summary>
        private int vipListSelectIndex;

        /// <summary>
        /// 用户名
        /// </summary>
        private string userName;

        /// <summary>
        /// 用户会员状态
        /// </summary>
        private bool isUserVip;

        /// <summary>
        /// 会员到期日
        /// </summary>
        private string expireDate;
        /// <summary>
        /// 是否在点击购买的时候直接生成二维码
        /// </summary>
        private bool isRightNowBuy;

        /// <summary>
        /// 是否显示登录视图
        /// </summary>
        private bool isDispalyLoginView;

        /// <summary>
        /// 是否支付宝支付
        /// </summary>
        private bool isAliPay;

        /// <summary>
        /// 微信支付是否
        /// </summary>
        private bool isWechatPay = true;

        /// <summary>
        /// 支付二维码
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage qRCode;

        /// <summary>
        /// 显示断连按钮
        /// </summary>
        private bool isShowDisconnect;

        /// <summary>
        /// 等待圆圈
        /// </summary>
        private bool isShowProgressBar;

        /// <summary>
        /// 平台
        /// </summary>
        private Platform currentPlatfrom;

        /// <summary>
        /// 登录的状态
        /// </summary>
        private LoginStatus loginStatus;

        /// <summary>
        /// 优惠的状态
        /// </summary>
        public PrivilegeStatus getPrivilegeStatus;

        /// <summary>
        /// 头部
        /// </summary>
        private string bdsemheaderstr;

        /// <summary>
        /// 双击鼠标
        /// </summary>
        private bool purchaseDoubleClickPrevent;


        /// <summary>
        /// 支付结果
        /// </summary>
        private Dictionary<string, PayResult> PayItemInfos = new Dictionary<string, PayResult>();

        /// <summary>
        /// 是否允许进行订阅
        /// </summary>
        private bool isAllowSubscriptions = false;

        /// <summary>
        /// Read by GetOneToOneServerPriceCommand to decide whether the one-to-one list or the saved
        /// standard list is shown.
        /// </summary>
        private bool isCheckedOneToOneServer;

        /// <summary>
        /// The initial value is never kept, because every read of LimitedBuyPermanentVipEnd
        /// recomputes and overwrites it.
        /// </summary>
        private DateTime limitedBuyPermanentVipEnd= DateTime.Now;

        #endregion


        #region Properties
        /// <summary>
        /// Switching tabs also moves the selection: index 0 selects the first standard plan, and
        /// any other index selects the first enterprise plan.
        /// </summary>
        public int VipListSelectIndex
        {
            get => vipListSelectIndex;
            set
            {
                vipListSelectIndex = value;
                if (value == 0)
                {
                    // With a null collection the ?. yields null, and null > 0 is false, so an
                    // empty or missing list leaves SelectedPurchaseItem unchanged instead of
                    // throwing.
                    if (ProductsPurchaseItems?.Count > 0)
                        SelectedPurchaseItem = ProductsPurchaseItems[0];
                }
                else
                {
                    if (EnterprisePurchaseItems?.Count > 0)
                        SelectedPurchaseItem = EnterprisePurchaseItems[0];
                }
                RaisePropertyChanged(() => VipListSelectIndex);
            }
        }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            // A null backing value reads as the "未登录" placeholder. An empty string is returned as
            // it is, so only null means "not logged in" to the bindings.
            get
            {
                if (userName == null)
                {
                    return "未登录";
                }
                else
                {
                    return userName;
                }
            }
            set
            {
                userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        /// <summary>
        /// 用户会员状态
        /// </summary>
        public bool IsUserVip
        {
            get => isUserVip;
            set
            {
                isUserVip = value;
                RaisePropertyChanged("IsUserVip");
            }
        }

        /// <summary>
        /// 会员到期日
        /// </summary>
        public string ExpireDate
        {
            get => expireDate;
            set
            {
                expireDate = value;
                RaisePropertyChanged("ExpireDate");
            }
        }
        /// <summary>
        /// 是否在点击购买的时候直接生成二维码
        /// </summary>
        public bool IsRightNowBuy {
            // Has no change notification. GeneratePrivilege reads it once and clears it before
            // calling Login, so a buy-now request fires at most once for each time it is set.
            get => isRightNowBuy;
            set
            {
                isRightNowBuy = value;
            }
        }

        /// <summary>
        /// 是否显示登录视图
        /// </summary>
        public bool IsDispalyLoginView
        {
            get => isDispalyLoginView;
            // MVVM Light's Set raises PropertyChanged only when the value actually changes; with
            // broadcast true it also sends a PropertyChangedMessage through the Messenger. The
            // same applies to the other Set-based properties below.
            set => Set("IsDispalyLoginView", ref isDispalyLoginView, value, true);
        }

        /// <summary>
        /// 是否支付宝支付
        /// </summary>
        public bool IsAliPay
        {
            get => isAliPay;
            set => Set("IsAliPay", ref isAliPay, value, true);
        }

        /// <summary>
        /// 是否微信支付
        /// </summary>
        public bool IsWechatPay
        {
            // Starts as true so WeChat is the default channel until AlipaySigningPayment switches
            // both payment flags.
            get => isWechatPay;
            set => Set("IsWechatPay", ref isWechatPay, value, true);
        }

        /// <summary>
        /// 支付二维码
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage QRCode
        {
            get => qRCode;
            set => Set("QRCode", ref qRCode, value, true);
        }

        /// <summary>
        /// Set by each payment path just before it requests an order: a fixed channel string, or
        /// the platform enum name on the put path. PurchaseOrder below keeps the order from the
        /// latest result.
        /// </summary>
        public string PayChannel { get; set; }
        public string PurchaseOrder { get; set; }

        /// <summary>
        /// 显示断连按钮
        /// </summary>
        public bool IsShowDisconnect
        {
            get => isShowDisconnect;
            set => Set("IsShowDisconnect", ref isShowDisconnect, value, true);
        }


        /// <summary>
        /// 显示支付加载循环
        /// </summary>
        public bool IsShowProgressBar
        {
            get => isShowProgressBar;
            set => Set("IsShowProgressBar", ref isShowProgressBar, value, true);
        }

        /// <summary>
        /// 是否显示已购买
        /// </summary>
        public bool IsShowAlReadyBuy => UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsVIP;

        /// <summary>
        /// 是否立即购买
        /// </summary>
        public bool IsReadyToBuy => UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null;


        /// <summary>
        /// 是否联想购买
        /// </summary>
        public bool IsEvritraLyPay => UserAccountHelper.IsEvritraLYMode;


        /// <summary>
        /// 获取购买类型
        /// </summary>
        public Platform CurrentPlatfrom
        {
            // Assigned once in the constructor from the account and raises no notification, so
            // IsShowSubcribe and the discount flags that depend on it assume the platform never
            // changes while the screen is open.
            get => currentPlatfrom;
            set => currentPlatfrom = value;
        }

        /// <summary>
        /// 用户登录的状态
        /// </summary>
        public LoginStatus UserLoginStatus
        {
            get
            {
                return loginStatus;
            }

            // Raises the dependent flags first, then fills the name, VIP flag and expiry text. On
            // Suc it reads DefaultAccount.User directly, so the account must already hold a user
            // object whenever it reports Suc.
            set
            {
                loginStatus = value;

                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowAlReadyBuy");
                RaisePropertyChanged("IsReadyToBuy");
                RaisePropertyChanged("UserLoginStatus");
                if (loginStatus == LoginStatus.Suc)
                {
                    // Prefers ShowName and falls back to UserName when ShowName is null, empty or
                    // whitespace; for example, ShowName "  " with UserName "u1" shows "u1".
                    UserName = string.IsNullOrWhiteSpace(UserAccountHelper.DefaultAccount.User.ShowName) ? UserAccountHelper.DefaultAccount.User.UserName : UserAccountHelper.DefaultAccount.User.ShowName;
                    if (IsEvritraLyPay)
                    {
                        // When IsEvritraLyPay is true the display name gets a fixed word prefixed,
                        // so this check must come after the name is chosen.
                        UserName = "Evritra " + UserName;
                    }
                    IsUserVip = UserAccountHelper.DefaultAccount.User.IsVIP;
                    if (UserAccountHelper.DefaultAccount.User.IsForeverVIP)
                    {
                        // Members with IsForeverVIP show a fixed "never expires" text; all others
                        // show a label followed by ExpiredDate in whatever string form the user
                        // object gives.
                        ExpireDate = "永不过期";
                    }
                    else
                    {
                        ExpireDate = "到期时间: " + UserAccountHelper.DefaultAccount.User.ExpiredDate;
                    }

                }
                else
                {
                    // Any status other than Suc (Loading or Fail) clears the name, the VIP flag and
                    // the expiry text, so a logout does not leave a stale user shown.
                    userName = null;
                    IsUserVip = false;
                    ExpireDate = "";
                }
                // UserName is raised again because the non-Suc branch clears only its field, so
                // without this the bindings would not re-read the placeholder after a logout.
                RaisePropertyChanged("UserName");
                RaisePropertyChanged("IsUserVip");
                RaisePropertyChanged("ExpireDate");
            }

        }


        /// <summary>
        /// 用户折扣获取状态
        /// </summary>
        public PrivilegeStatus GetPrivilegeStatus
        {
            get => getPrivilegeStatus;
            // Raises only the three derived flags. Bindings to GetPrivilegeStatus itself get no
            // notification from this setter.
            set
            {
                getPrivilegeStatus = value;
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowReloading");
                RaisePropertyChanged("IsShowVIPPrivilege");
            }
        }

        /// <summary>
        /// 显示等待视图
        /// </summary>
        public bool IsShowCircleProgress
        {
            // The waiting spinner stays visible while either the discount request or the login
            // request is still loading.
            get => GetPrivilegeStatus == PrivilegeStatus.Loading || UserLoginStatus == LoginStatus.Loading;
        }

        /// <summary>
        /// 显示重新加载视图
        /// </summary>
        public bool IsShowReloading
        {
            get => GetPrivilegeStatus == PrivilegeStatus.Fail;
        }

        /// <summary>
        /// 显示VIP折扣
        /// </summary>
        public bool IsShowVIPPrivilege
        {
            get => GetPrivilegeStatus == PrivilegeStatus.Suc;
        }


        /// <summary>
        /// 显示企业优惠
        /// </summary>
        public bool IsShowEnporePrivilege
        {
            // Compares the test-group string with a lowercase "b" using ordinal, case-sensitive
            // string equality, so "B" or any other value counts as the default group.
            get => UserAccountHelper.ABSemIsShowEnporePrivilege.Equals("b");
        }


        /// <summary>
        /// 不显示企业优惠
        /// </summary>
        public bool IsNoShowEnporePrivilege
        {
            get => !IsShowEnporePrivilege;
        }

        /// <summary>
        /// 头部显示内容
        /// </summary>
        public string BDSEMHeaderStr
        {
            // The getter recomputes the header from IsShowEnporePrivilege on every read, so a
            // value passed to the setter is replaced on the next read. The setter mainly serves to
            // raise a change notification.
            get
            {
                if (IsShowEnporePrivilege)
                {
                    bdsemheaderstr = "个人会员";
                }
                else
                {
                    bdsemheaderstr = "会员中心";
                }
                return bdsemheaderstr;
            }
            set
            {
                bdsemheaderstr = value;
                RaisePropertyChanged("BDSEMHeaderStr");
            }
        }

        /// <summary>
        /// 显示订阅
        /// </summary>
        public bool IsShowSubcribe
        {
            // The subscription controls are offered only on the win32 platform.
            get => CurrentPlatfrom == Platform.win32;
        }

        /// <summary>
        /// 防止双击购买按钮
        /// </summary>
        public bool PurchaseDoubleClickPrevent
        {
            // A plain flag with no notification. CanPurchase reads it to block a purchase while it
            // is set.
            get => purchaseDoubleClickPrevent;
            set => purchaseDoubleClickPrevent = value;
        }

        /// <summary>
        /// 限时买永久vip结束日期
        /// </summary>
        public DateTime LimitedBuyPermanentVipEnd
        {
            // Each read recomputes the end of the offer window as FirstVisitVipTime plus one day.
            // For example, a first visit at 10:00 gives an end of 10:00 the next day, and the
            // setter's value is lost on the next read.
            get { limitedBuyPermanentVipEnd = Convert.ToDateTime(UserAccountHelper.FirstVisitVipTime).AddDays(1); return limitedBuyPermanentVipEnd; }
            set => limitedBuyPermanentVipEnd = value;
        }


        /// <summary>
        /// 限时买永久vip顶部横幅文字
        /// </summary>
        public string BannerTitle
        {
            get {
                // The generic title appears only when the one-day window has passed and the user
                // is in group "b". Group "b" inside the window, and all other groups, see the
                // permanent-membership wording.
                if (DateTime.Now > LimitedBuyPermanentVipEnd && "b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))   
                {
                    return "购买VIP会员";
                }
                return "购买永久会员";
            }
        }

        /// <summary>
        /// 限时买永久vip顶部横幅副标题文字
        /// </summary>
        public string BannerDescription
        {
            get {
                // Uses the same rule as BannerTitle, so the subtitle always changes together with
                // the title.
                if (DateTime.Now > LimitedBuyPermanentVipEnd && "b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
                {
                    return "可畅享VIP专属权益";
                }
                return "可畅享终身VIP专属权益";
            }
        }


        /// <summary>
        /// 唤端是否支付方式
        /// </summary>
        public bool IsAllowSubscriptions
        {
            get => isAllowSubscriptions;
            // DoPurchase resets this to false on every attempt. AlipaySigningPayment sets it to
            // true only when a user who is already a VIP picks a signing plan.
            set
            {
                isAllowSubscriptions = value;
                RaisePropertyChanged("IsAllowSubscriptions");
            }
        }

        /// <summary>
        /// 是否显示一对一专属客服单选
        /// </summary>
        public bool IsCheckedOneToOneServer
        {
            get => isCheckedOneToOneServer;
            // Set from the view's check box. The command that follows reads it to pick which list
            // to show.
            set
            {
                isCheckedOneToOneServer = value;
                RaisePropertyChanged("IsCheckedOneToOneServer");
            }
        }

        /// <summary>
        /// 对应一对一服务的支付类
        /// </summary>
        public PurchaseItem PurchaseItemOneToOneServer { get; set; }

        /// <summary>
        /// 前一次支付类的集合
        /// </summary>
        public ObservableCollection<PurchaseItem> PreviousProductsPurchaseItems { get; set; }

        #endregion



        #region Command
        /// <summary>
        /// 窗体加载
        /// </summary>
        public RelayCommand LoadCommand { get; set; }
        /// <summary>
        /// 关闭按钮
        /// </summary>
        public RelayCommand CloseCommand { get; set; }
        /// <summary>
        /// 登录指令
        /// </summary>
        public RelayCommand LoginCommand { get; set; }

        /// <summary>
        /// 支付宝购买
        /// </summary>
        public RelayCommand AliPayCommand { get; set; }

        /// <summary>
        /// 微信购买
        /// </summary>
        public RelayCommand WechatCommand { get; set; }

        /// <summary>
        /// 价格选项改变
        /// </summary>
        public RelayCommand PriceSelectionChangeCommand { get; set; }

        /// <summary>
        /// 是否支持一对一专属客服单选改变
        /// </summary>
        public RelayCommand OneToOneCheckCommand { get; set; }
        #endregion


        #region Construct
        /// <summary>
        /// Only wires commands and captures the platform. No account data is read and no handlers
        /// are subscribed until LoadCommand runs OnLoaded.
        /// </summary>
        public VipProductsListViewModel()
        {
            CurrentPlatfrom = UserAccountHelper.DefaultAccount.CurrentPlatform;
            LoadCommand = new RelayCommand(OnLoaded);
            CloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
            // The check box and the price selection both lead to purchase logic: the toggle swaps
            // lists, and a selection change goes straight to DoPurchase.
            OneToOneCheckCommand = new RelayCommand(GetOneToOneServerPriceCommand);
            PriceSelectionChangeCommand = new RelayCommand(PriceSelectionChange);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Reads the current login and discount state first so the screen reflects it at once. It
        /// then subscribes to changes, so later updates flow through the same two methods, and
        /// finally loads prices and any activity dialogs.
        /// </summary>
        private async void OnLoaded()
        {
            AnalysisServices.SendDataBuriedPoint("VIP页面");

            //获取登录相关消息
            GetLoginMessage();

            //获取优惠信息
            GetPrivilegeMessage();


            //订阅登录与VIP优惠改变事件
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            // The status handlers are removed in OnClose, and VipPurchased is also removed in its
            // own handler. Loading twice without closing in between would subscribe each handler
            // twice.
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;
            UserAccountHelper.StartTimer();

            //获取优惠信息
            if (IsShowDiscountNative)
            {
                // An empty FirstLaunchTime selects GetItemPriceById24Between72; any stored launch
                // time selects GetItemPriceById.
                if (string.IsNullOrEmpty(UserAccountHelper.FirstLaunchTime))
                {
                    GetItemPriceById24Between72();
                }
                else
                {
                    GetItemPriceById();
                }
            }
            else
            {
                //获取优惠信息
                if (GetPrivilegeStatus == PrivilegeStatus.Fail)
                {
                    // On other platforms the discounts are requested again only after a failed
                    // fetch. The status change that follows reaches GeneratePrivilege through the
                    // privilege handler.
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem();
                }
            }

            //在会员支付窗口打开时显示续费领优惠券的弹窗活动
            if (IsShow618ActivityView) {
                // The activity view is hosted in the dialog container named "VIPProductsControl",
                // the same token the login and limited-offer dialogs use.
                ActivityHelp.ShowActivitiesView(ActivityEnum.LY618_Ordinary, "VIPProductsControl");
            }
            //AB实验-加载限时买永久vip获取时间数据
            if ("b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip) && !GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.LimitedBuyPermanentVip)
            {
                    // The limited-offer dialog is considered only for group "b" and only when the
                    // config flag LimitedBuyPermanentVip is false. LimitedBuyPermanentVipShow
                    // repeats these checks and also requires the time window to be open.
                    LimitedBuyPermanentVipShow();    
            }
        }

        /// <summary>
        /// 限时买永久vip优惠文案
        /// </summary>
        private void LimitedBuyPermanentVipShow()
        {     
            // All three conditions must hold: the current time is before the one-day end, the
            // config flag is off, and the test group is "b". Converting a DateTime with
            // Convert.ToDateTime returns the same value.
            if(DateTime.Now < Convert.ToDateTime(LimitedBuyPermanentVipEnd) && !GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.LimitedBuyPermanentVip && "b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
            {
                // Dispatcher.Invoke creates the dialog on the UI thread. GetResultAsync is not
                // awaited, so this method returns as soon as the dialog is shown.
                Application.Current.Dispatcher.Invoke(
                () =>
                {          
                    Dialog.Show(new LimitedBuyPermanentVipControl(), "VIPProductsControl").GetResultAsync<bool>();
                });                   
            }
        }

        /// <summary>
        ///  购买成功之后直接关闭页面
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="unit"></param>
        /// <param name="kind"></param>
        /// <param name="channel"></param>
        /// <param name="orderNo"></param>
        /// <param name="suc"></param>
        /// <param name="source"></param>
        /// <param name="isRenewal"></param>
        /// <param name="purchaseContent"></param>
        private void DefaultAccount_VipPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc, string source, bool isRenewal, string purchaseContent)
        {
            ((BaseUserAccount)UserAccountHelper.DefaultAccount).IsHasShowVip = false;
            // Removes itself before closing so a later purchase event cannot call CloseAction
            // again on a screen that is already closed. Unlike CloseVIPPage4ForeverVIP, it leaves
            // Result as it was.
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            CloseAction();
        }


        /// <summary>
        /// 购买终身会员成功关闭弹窗
        /// </summary>
        private async void CloseVIPPage4ForeverVIP(bool showVipInfo = true)
        {
            // Refreshes the user info with the argument true before closing, so the membership
            // shown afterwards is current. Result is then set and the window closes on the UI
            // thread.
            await UserAccountHelper.DefaultAccount.GetUserInfo(true);
            Result = true;
            Application.Current.Dispatcher.Invoke(
        () =>
        {
            ((BaseUserAccount)UserAccountHelper.DefaultAccount).IsHasShowVip = false;
            CloseAction?.Invoke();
            // DoPurchase calls this with the default true, so a lifetime member who tries to buy
            // again sees the VIP info panel after the screen closes.
            if (showVipInfo)
            {
                UserAccountHelper.DefaultAccount.ShowVipInfo();
            }
        });
        }

        /// <summary>
        ///  唤出登录操作
        /// </summary>
        private async void Login()
        {
            // "0" is always sent on the LoginStatue channel first. Only the partner auto-login
            // branch follows it with "1" or "-1", and nothing else happens unless the platform is
            // win32 and the status is Fail.
            Messenger.Default.Send("0", "LoginStatue");
            if (CurrentPlatfrom == Platform.win32 && UserLoginStatus == LoginStatus.Fail)
            {
                if (UserAccountHelper.IsEvritraLYMode)
                {
                    // In IsEvritraLYMode the login runs with the argument false and shows no
                    // dialog.
                    var isSuc = await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(false);
                    if (isSuc)
                    {
                        Messenger.Default.Send("1", "LoginStatue");
                    }
                    else
                    {
                        Messenger.Default.Send("-1", "LoginStatue");
                    }
                    // IsReadyToBuy is read after the await, so it reflects any status the login
                    // produced. A purchase starts if the user is ready then or the login itself
                    // reported success.
                    if (IsReadyToBuy || isSuc)
                    {
                        DoPurchase();
                    }
                }
                else
                {
                    // Shows the login dialog in the "VIPProductsControl" host and waits for its
                    // bool result before deciding whether to buy.
                    var isSuc = await Dialog.Show<UserLogin>("VIPProductsControl").Initialize<UserLoginViewModel>(v => { }).GetResultAsync<bool>();

                    if (IsReadyToBuy || isSuc)
                    {
                        DoPurchase();
                    }
                }

            }

        }

        /// <summary>
        /// 监控优惠改变
        /// </summary>
        /// <param name="obj"></param>
        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            // The passed status is ignored. GetPrivilegeMessage reads the current status from the
            // account again, so events that arrive out of order still end on the latest state.
            GetPrivilegeMessage();
        }

        /// <summary>
        /// 监控登录状态改变
        /// </summary>
        /// <param name="obj"></param>
        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }


        /// <summary>
        /// 获取登录相关信息
        /// </summary>
        public void GetLoginMessage()
        {
            // Invoke runs the update on the UI thread and blocks the caller until it finishes,
            // because status events may be raised from other threads.
            Application.Current.Dispatcher.Invoke(
                () =>
                {

                    //获取登录状态
                    UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
                    // The login view is hidden only when the status is Suc and a user object
                    // exists. A Suc status without a user still shows the login view.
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

        /// <summary>
        /// 获取优惠相关消息
        /// </summary>
        public void GetPrivilegeMessage()
        {
            //获取优惠状态
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    // GeneratePrivilege runs only on Suc, so Loading and Fail keep whatever lists
                    // were built before.
                    GetPrivilegeStatus = UserAccountHelper.DefaultAccount.CurrentLPrivilegeStatus;
                    if (GetPrivilegeStatus == PrivilegeStatus.Suc)
                    {
                        GeneratePrivilege();
                    }
                });
        }

        /// <summary>
        /// 显示优惠活动
        /// </summary>
        public bool IsShowDiscount => CurrentPlatfrom == Platform.win32 || (UserAccountHelper.DefaultAccount.Privileges != null && UserAccountHelper.DefaultAccount.Privileges.Count() > 0 && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY");

        /// <summary>
        ///  显示原生的优惠活动
        /// </summary>
        public bool IsShowDiscountNative => IsShowDiscount && CurrentPlatfrom == Platform.win32;

        /// <summary>
        ///  显示微软的优惠活动
        /// </summary>
        public bool IsShowDiscountMicrosoft => IsShowDiscount && CurrentPlatfrom == Platform.uwp;

        /// <summary>
        /// 显示新版的原生优惠活动
        /// </summary>
        public bool IsShowDiscountNativePut
        {
            get
            {
                // True only when native discounts apply and the platform is FileConverter,
                // PdfFileConverter or a put platform.
                return IsShowDiscountNative && (UserAccountHelper.CurrentPlatform == DataServicesPlatform.FileConverter || UserAccountHelper.CurrentPlatform == DataServicesPlatform.PdfFileConverter || UserAccountHelper.IsPutPlatform);
            }
        }


        /// <summary>
        ///  不显示新版的原生优惠活动
        /// </summary>
        public bool IsNotShowDiscountNativePut {
            get {
                // Within native discounts this is the exact complement of IsShowDiscountNativePut.
                // When native discounts do not apply, both properties are false.
                return IsShowDiscountNative && (UserAccountHelper.CurrentPlatform != DataServicesPlatform.PdfFileConverter  && 
                    UserAccountHelper.CurrentPlatform != DataServicesPlatform.FileConverter && !UserAccountHelper.IsPutPlatform);
            }
        }


        /// <summary>
        /// 添加优惠事件
        /// </summary>
        /// <param name="purchaseItem"></param>
        public void AddPurchaseItem(ref PurchaseItem purchaseItem)
        {
            // Subscribes GeneratePrivilege to the item's callback, so that item can trigger a full
            // rebuild of all lists. The item is never replaced through the ref, so the
            // subscription is made on the object the caller passed.
            purchaseItem.GeneratePrivilegeCallback += GeneratePrivilege;
        }


        /// <summary>
        /// 生成优惠
        /// </summary>
        public void GeneratePrivilege()
        {

            // Lists are rebuilt only when the account has a privilege collection; a null
            // collection leaves all three lists untouched.
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                RaisePropertyChanged("IsShowDiscount");
                RaisePropertyChanged("IsShowDiscountNative");
                RaisePropertyChanged("IsShowDiscountMicrosoft");
                // All three lists are cleared before refilling, because this runs again on every
                // status event and item callback and would otherwise add duplicates.
                ProductsPurchaseItems.Clear();
                EnterprisePurchaseItems.Clear();
                OneToOneServerPurchaseItems.Clear();
                //更新VIP折扣显示
                foreach (var item in UserAccountHelper.DefaultAccount.Privileges)
                {
                    //原生端需要重新处理价格
                    if (CurrentPlatfrom != Platform.win32)
                    {
                        // On non-win32 platforms the shared privilege items are repriced in place.
                        // Later Purchase calls receive these same objects, so the rewritten prices
                        // carry into the orders.
                        RepricingProductByNew(item);
                        RepricingOriginalPrice(item);
                    }
                }
                // Runs after repricing, so it works on the rewritten prices.
                UserAccountHelper.DefaultAccount.AgainToPriceSort();
                var tempItems = new PrivilegeItem[UserAccountHelper.DefaultAccount.Privileges.Count()];
                UserAccountHelper.DefaultAccount.Privileges.CopyTo(tempItems, 0);
                //限时买永久vip左侧列表数据生成逻辑判断
                var abTest = UserAccountHelper.ABIsLimitedTimeBuyPermanentVip;
                foreach (var item in UserAccountHelper.DefaultAccount.Privileges)
                {
                    // On win32 every privilege becomes a plain standard item whose Price,
                    // RealPrice and DisplayPrice are all item.Price, with no currency sign and no
                    // routing by key.
                    if (CurrentPlatfrom == Platform.win32)
                    {
                        //VIP支付列表
                        ProductsPurchaseItems.Add(new PurchaseItem() { Price = item.Price, RealPrice = item.Price, DisplayPrice = item.Price, Name = item.Title, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key }) ;
                    }
                    else
                    {
                        //互斥实验后面的VIP支付列表
                        string name = item.Title;
                        // On other platforms an item without a VIPType is skipped entirely. Each
                        // VIPType case below picks a localized name and routes the item by its
                        // Key.
                        if (item.VIPType.HasValue)
                        {
                            switch (item.VIPType.Value)
                            {
                                // VIPType -7 and 7 both use the week label and always go into the
                                // standard list.
                                case -7:
                                    name = GetI18NString("VIP_Week");
                                    ProductsPurchaseItems.Add(new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key });
                                    break;
                                case VipProductItemType.VIPMONTH:
                                    name = GetI18NString("VIP_Month");
                                    // Key 0461 is never listed. It becomes
                                    // PurchaseItemOneToOneServer, stored both here and on
                                    // UserAccountHelper, and replaces any earlier value.
                                    if (item.Key == "0461")
                                    {
                                        //最顶部的一个套餐数据
                                        PurchaseItemOneToOneServer = new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, AbTtest = abTest };
                                        UserAccountHelper.PurchaseItemOneToOneServer = PurchaseItemOneToOneServer;
                                    }
                                    else
                                    {
                                        ProductsPurchaseItems.Add(new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key });
                                    }
                                    break;
                                case VipProductItemType.VIPQUARTER:
                                    name = GetI18NString("VIP_Quarter");
                                    // Key 0464 goes to the one-to-one list with LimitedNumber 100.
                                    // Every other quarterly item goes to the standard list, and
                                    // both get the rebuild callback.
                                    if (item.Key == "0464")
                                    {
                                        PurchaseItem oneToOneServerPurchaseItem = new PurchaseItem() { LimitedNumber = 100, Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, AbTtest = abTest, IsRecommand = false };
                                        AddPurchaseItem(ref oneToOneServerPurchaseItem);
                                        OneToOneServerPurchaseItems.Add(oneToOneServerPurchaseItem);
                                    }
                                    else
                                    {
                                        PurchaseItem purchaseItem = new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, IsRecommand = false };
                                        AddPurchaseItem(ref purchaseItem);
                                        ProductsPurchaseItems.Add(purchaseItem);
                                    }

                                    break;
                                case VipProductItemType.HALFYEAR:
                                    name = GetI18NString("VIP_SixMonths");
                                    //618活动文案修改
                                    if (ActivityHelp.Is618ActivityGroupC) {
                                        name = GetI18NString("VIP_Quarter");
                                    }
                                    ProductsPurchaseItems.Add(new PurchaseItem() { Price = "¥" + item.Price, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key });
                                    break;
                                case VipProductItemType.TryWeek:
                                    name = GetI18NString("VIP_Week");
                                    ProductsPurchaseItems.Add(new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key });
                                    break;
                                case VipProductItemType.VIPYEAR:
                                    name = GetI18NString("VIP_Year");
                                    // Key 0457 goes to the enterprise list, key 0462 to the
                                    // one-to-one list, and any other yearly item to the standard
                                    // list. Enterprise items are the only ones here built without
                                    // the rebuild callback.
                                    if (item.Key == "0457")
                                    {
                                        // 年会员
                                        PurchaseItem enterprisePurchaseItem = new PurchaseItem() { LimitedNumber = 100, Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, AbTtest = abTest, IsRecommand = false };
                                        EnterprisePurchaseItems.Add(enterprisePurchaseItem);
                                    }
                                    else if (item.Key == "0462")
                                    {
                                        PurchaseItem oneToOneServerPurchaseItem = new PurchaseItem() { LimitedNumber = 100, Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, AbTtest = abTest, IsRecommand = false };
                                        AddPurchaseItem(ref oneToOneServerPurchaseItem);
                                        OneToOneServerPurchaseItems.Add(oneToOneServerPurchaseItem);
                                    }
                                    else
                                    {
                                        PurchaseItem purchaseItem = new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, IsRecommand = false };
                                        AddPurchaseItem(ref purchaseItem);
                                        ProductsPurchaseItems.Add(purchaseItem);
                                    }
                                    break;
                                case VipProductItemType.VIPPERMANENTS:
                                    {
                                        // Lifetime items are marked IsRecommand in all three
                                        // branches: 0455 goes to enterprise, 0463 to one-to-one,
                                        // and any other key to the standard list.
                                        name = GetI18NString("VIP_Fever");
                                        if (item.Key == "0455")
                                        {
                                            PurchaseItem enterprisePurchaseItem = new PurchaseItem() { LimitedNumber = 100, Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, AbTtest = abTest, IsRecommand = true };
                                            // 终身版
                                            EnterprisePurchaseItems.Add(enterprisePurchaseItem);
                                        }
                                        else if (item.Key == "0463")
                                        {
                                            PurchaseItem oneToOneServerPurchaseItem = new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, AbTtest = abTest, IsRecommand = true };
                                            AddPurchaseItem(ref oneToOneServerPurchaseItem);
                                            OneToOneServerPurchaseItems.Add(oneToOneServerPurchaseItem);
                                        }
                                        else
                                        {
                                            PurchaseItem purchaseItem = new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, AbTtest = abTest, IsRecommand = true };
                                            AddPurchaseItem(ref purchaseItem);
                                            ProductsPurchaseItems.Add(purchaseItem);
                                        }
                                        break;
                                    }
                                case 24:
                                    name = GetI18NString("VIP_TwoYears");
                                    //618活动文案修改
                                    if (ActivityHelp.Is618ActivityGroupC) {
                                        name = GetI18NString("VIP_Year");
                                    }
                                    if (item.Key == "0456")
                                    {
                                        // 两年会员
                                        PurchaseItem enterprisePurchaseItem = new PurchaseItem() { LimitedNumber = 100, Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, AbTtest = abTest, IsRecommand = false };
                                        EnterprisePurchaseItems.Add(enterprisePurchaseItem);
                                    }
                                    else if (item.Key == "0465")
                                    {
                                        //终身会员
                                        PurchaseItem oneToOneServerPurchaseItem = new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key, AbTtest = abTest, IsRecommand = true };
                                        AddPurchaseItem(ref oneToOneServerPurchaseItem);
                                        OneToOneServerPurchaseItems.Add(oneToOneServerPurchaseItem);
                                    }
                                    else
                                    {
                                        PurchaseItem purchaseItem = new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key };
                                        AddPurchaseItem(ref purchaseItem);
                                        ProductsPurchaseItems.Add(purchaseItem);
                                    }
                                    break;
                                case VipProductItemType.Triennium:
                                    name = GetI18NString("VIP_Triennium");
                                    // For VIPType 36 only key 0406 is listed, and other keys are
                                    // dropped. A VIPType with no case at all is dropped as well.
                                    if (item.Key == "0406")
                                        ProductsPurchaseItems.Add(new PurchaseItem() { Price = "¥" + item.OriginalPrice, RealPrice = item.Price, DisplayPrice = item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType, Key = item.Key });
                                    break;
                            }
                        }
                    }
                }
                //排序
                EnterprisePurchaseItems = new ObservableCollection<PurchaseItem>(EnterprisePurchaseItems.OrderByDescending(v => v.DigitalDisplayPrice));
                // The enterprise list is replaced by a new collection sorted by
                // DigitalDisplayPrice from high to low, so a change notification is needed. The
                // first, most expensive item is then marked recommended; for example, 298, 268 and
                // 198 make 298 recommended.
                RaisePropertyChanged("EnterprisePurchaseItems");
                //企业优惠通知
                var enterpirseFirstOrDefault = EnterprisePurchaseItems.FirstOrDefault();
                if (enterpirseFirstOrDefault != null)
                    enterpirseFirstOrDefault.IsRecommand = true;

                //排序
                var productsItems = ProductsPurchaseItems.OrderByDescending(item => item.DigitalDisplayPrice).ToList();
                var lifetimeItems = productsItems.Where(item => item.VIPType == VipProductItemType.VIPPERMANENTS).ToList();
                productsItems.RemoveAll(item => item.VIPType == VipProductItemType.VIPPERMANENTS);
                productsItems.AddRange(lifetimeItems);
                ProductsPurchaseItems = new ObservableCollection<PurchaseItem>(productsItems);
            
                // Saves this exact collection instance, which GetOneToOneServerPriceCommand
                // restores when the one-to-one option is unchecked.
                PreviousProductsPurchaseItems = ProductsPurchaseItems;
                RaisePropertyChanged("ProductsPurchaseItems");

                //选项卡
                var productsFirstOrDefaultSelected = ProductsPurchaseItems.FirstOrDefault();
                // The first plan becomes the selection. An empty list leaves the earlier
                // selection, which may refer to an item from a previous build.
                if (productsFirstOrDefaultSelected != null)
                    SelectedPurchaseItem = productsFirstOrDefaultSelected;

                //右键点击购买
                if (IsRightNowBuy && CanPurchase(null))
                {
                    // The flag is cleared before Login, so rebuilds triggered while the login is
                    // running do not start the purchase again.
                    IsRightNowBuy = false;
                    Login();
                }

                // Runs last, after the lists are final and the selection is set.
                UpdateProductDiscountInformation();
            }

        }

        /// <summary>
        /// 判断是否可以购买[后面支持多个产品类型选择]
        /// </summary>
        /// <returns></returns>
        public bool CanPurchase(string arg)
        {
            // A purchase is allowed only with a selected plan and while the double-click guard is
            // clear.
            return (SelectedPurchaseItem != null) && (PurchaseDoubleClickPrevent == false);
        }

        /// <summary>
        /// 获取翻译
        /// </summary>
        /// <param name="i18NKey"></param>
        /// <returns></returns>
        protected string GetI18NString(string i18NKey)
        {
            // Returns the application resource's ToString for a present key. A blank or missing
            // key returns null, so a plan name can end up null when its label resource is absent.
            if (!string.IsNullOrWhiteSpace(i18NKey) && Application.Current.Resources.Contains(i18NKey))
            {
                return Application.Current.Resources[i18NKey].ToString();
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 关闭按钮
        /// </summary>
        public async void OnClose()
        {
            AnalysisServices.SendDataBuriedPoint("VIP页面-关闭");
            //重置登录状态事件
            var account = (BaseUserAccount)UserAccountHelper.DefaultAccount;
            // The handlers are removed first so no account event reaches this model while it
            // closes.
            account.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            account.CurrentPrivilegeStatusChanged -= DefaultAccount_CurrentPrivilegeStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;

            // Closes directly with Result true when the user is already a VIP, the discounts did
            // not load with Suc, or the NotRemindAgain setting is on.
            if (IsShowAlReadyBuy || GetPrivilegeStatus != PrivilegeStatus.Suc || Settings.Default.NotRemindAgain) // 已登录/获取优惠失败/已购
            {
                Result = true;
                account.IsHasShowVip = false;
                CloseAction?.Invoke();
            }
            else
            {
                // Otherwise the window closes first, and a retention popup may follow in the
                // account's WindowKey host. Result stays unset unless that popup is shown and
                // finishes.
                account.IsHasShowVip = false;
                //关闭窗口
                CloseAction?.Invoke();
                AnalysisServices.SendDataBuriedPoint("促销窗");

                //如果是618活动则不显示挽留弹窗
                if (ActivityHelp.Is618ActivityGroupC) {
                    // With ActivityHelp.Is618ActivityGroupC true, the method returns with no popup
                    // and with Result still unset.
                    return;
                }
                //关闭会话框
                if (ProductsPurchaseItems.Count > 0)
                {
                    // The retention offer is built only from the VIPType 24 item in the current
                    // list. If there is none, the method returns without setting Result.
                    var item = ProductsPurchaseItems.FirstOrDefault(y => y.VIPType.Equals(24));

                    if (item == null)
                        return;

                    await Dialog.Show(new KeepPopupWindow(), account.WindowKey).Initialize<KeepPopupViewModel>(x =>
                    {
                        // The popup gets that item, plus the cached PayResult for its StoreID when
                        // an earlier code was generated, so it can show the same payment.
                        x.SelectedPurchaseItem = item;
                        PayResult payResult;
                        if (PayItemInfos.TryGetValue(x.SelectedPurchaseItem.StoreID, out payResult))
                        {
                            x.MaxPrirePayResult = payResult;
                        }

                    }).GetResultAsync<bool>();
                    Result = true;
                }
            }
        }

        /// <summary>
        /// 支付宝购买按钮
        /// </summary>
        public async void OnAliPay()
        {
            // Signing plans are paid through DoPurchase's signing path, so the channel buttons do
            // nothing for them.
            if (SelectedPurchaseItem.IsSigning)
            {
                return;
            }

            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                PayChannel = "alipay";
                IsShowProgressBar = true;
                // The pay type is set before Purchase so the order is created for Alipay. The
                // privilege is found by Key, which GeneratePrivilege copied into StoreID.
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.ALI);
                var privilege = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                var result = await UserAccountHelper.DefaultAccount.Purchase(privilege);
                // ProcessResult runs before PurchaseOrder is stored. The progress bar is cleared
                // only after the awaited order returns.
                ProcessResult(result);
                PurchaseOrder = result.PurchaseOrder;
                IsShowProgressBar = false;
            }

        }

        /// <summary>
        /// 微信购买按钮
        /// </summary>
        public async void OnWechat()
        {
            // Same steps as OnAliPay, but the channel string and pay type are set for WeChat.
            if (SelectedPurchaseItem.IsSigning)
            {
                return;
            }

            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                PayChannel = "wechat";
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.Wechat);
                var privilege = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                var result = await UserAccountHelper.DefaultAccount.Purchase(privilege);
                ProcessResult(result);
                PurchaseOrder = result.PurchaseOrder;
                IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// 联想聚合购买
        /// </summary>
        public async void AggregatePayment()
        {
            // Reuses the cached result for the selected store ID while its amount still matches
            // the plan's real price. Otherwise it drops the cache entry, writes the price onto the
            // privilege and requests a new order.
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                PayChannel = "evritra";
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.EvritraLY);

                PayResult payResult = null;
                PayResult value;
                if (PayItemInfos.TryGetValue(SelectedPurchaseItem.StoreID, out value))
                {
                    payResult = value;
                }

                var realPrice = CommonLibrary.Tools.Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);

                // 后台返回支付金额与
                if (realPrice > 0)
                {
                    // For example, a cached PayAmount of 88 with RealPrice "78" does not match, so
                    // the entry is removed and a new order is placed at 78. A real price of 0 or
                    // less reuses any cached result without checking it.
                    if ((payResult?.PayAmount != realPrice))
                    {
                        payResult = null;
                        PayItemInfos.Remove(SelectedPurchaseItem.StoreID);
                    }
                }

                if (payResult == null)
                {
                    var privilege = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);

                    // 赋支付价格
                    if (realPrice > 0)
                    {
                        // Writes the displayed price onto the shared privilege so the new order is
                        // placed at the amount the user sees.
                        privilege.DigitalPrice = realPrice;
                    }
                    
                    payResult = await UserAccountHelper.DefaultAccount.Purchase(privilege);
                }

                // A null order result returns at once and leaves the progress bar visible.
                if (payResult == null)
                {
                    return;
                }

                // A failed result is replaced by a cached result for the same store ID when one
                // exists. Otherwise the failed result goes to ProcessResult, which hides the code
                // and shows the disconnect button.
                if (payResult.IsSuccess == false)
                {
                    PayResult value1;
                    if (PayItemInfos.TryGetValue(SelectedPurchaseItem.StoreID, out value1))
                    {
                        payResult = value1;
                    }

                    if (payResult == null)
                    {
                        var privilege = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);

                        // 赋支付价格
                        if (realPrice > 0)
                        {
                            privilege.DigitalPrice = realPrice;
                        }

                        payResult = await UserAccountHelper.DefaultAccount.Purchase(privilege);
                    }

                }

                ProcessResult(payResult);
                PurchaseOrder = payResult.PurchaseOrder;
                IsShowProgressBar = false;
            }

        }

        /// <summary>
        /// PUT购买
        /// </summary>
        public async void HWLAggregatePayment()
        {
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                // The channel is the platform enum's name, and the pay type is set to WeChat. The
                // cache check that follows uses the same amount rule as AggregatePayment.
                PayChannel = UserAccountHelper.CurrentPlatform.ToString();
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.Wechat);
                PayResult payResult = null;
                if (payResult == null)
                {
                    PayResult value1;
                    if (PayItemInfos.TryGetValue(SelectedPurchaseItem.StoreID, out value1))
                    {
                        payResult = value1;
                    }
                    //支付金额大于0是为活动的budget筛选条件要确保与budget一致
                    var realPrice = CommonLibrary.Tools.Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);
                    // 后台返回支付金额与
                    if (realPrice > 0)
                    {
                        // Same rule as AggregatePayment: a cached result whose PayAmount differs
                        // from a positive real price is discarded along with its cache entry.
                        if ((payResult?.PayAmount != realPrice))
                        {
                            payResult = null;
                            PayItemInfos.Remove(SelectedPurchaseItem.StoreID);
                        }
                    }

                    if (payResult == null)
                    {
                        var privilege = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);

                        // 赋支付价格
                        if (realPrice > 0)
                        {
                            privilege.DigitalPrice = realPrice;
                        }

                        payResult = await UserAccountHelper.DefaultAccount.Purchase(privilege);
                    }

                }

                // Only a non-null result is processed. A null result leaves the progress bar
                // showing and the previous code in place.
                if (payResult != null)
                {
                    ProcessResult(payResult);
                    PurchaseOrder = payResult.PurchaseOrder;
                    IsShowProgressBar = false;
                }
            }
        }

        /// <summary>
        /// 是否出示支付码一对一客服服务
        /// </summary>
        public void GetOneToOneServerPriceCommand()
        {
            // The position of the current selection is taken before the lists are swapped, so the
            // same slot is selected in the new list; for example, the second-priced plan stays the
            // second one. A slot past the end of a shorter list selects its last plan, and no
            // selection selects the first.
            int index = ProductsPurchaseItems.IndexOf(SelectedPurchaseItem);
            if (IsCheckedOneToOneServer)
            {
                //AB实验改变限时买永久vip判断
                if ("b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
                {
                    // For group "b" the one-to-one list is re-sorted from high to low. After the
                    // offer window ends the lifetime plans (13) are hidden; inside the window the
                    // two-year plans (24) are hidden instead.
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
                    // Outside group "b" the one-to-one list always hides the two-year plans, in
                    // its current order.
                    ProductsPurchaseItems = new ObservableCollection<PurchaseItem>(OneToOneServerPurchaseItems.Where(s => s.VIPType != 24));
                }
                RaisePropertyChanged("ProductsPurchaseItems");
                SelectedPurchaseItem = ProductsPurchaseItems[Math.Min(Math.Max(index, 0), ProductsPurchaseItems.Count - 1)];
            }
            else
            {
                // Unchecking restores the standard list saved by GeneratePrivilege, which is the
                // same instance and keeps its selection order.
                ProductsPurchaseItems = PreviousProductsPurchaseItems;
                RaisePropertyChanged("ProductsPurchaseItems");
                SelectedPurchaseItem = ProductsPurchaseItems[Math.Min(Math.Max(index, 0), ProductsPurchaseItems.Count - 1)];
            }    
            // Runs after either list swap so the discount information matches the newly selected
            // plan.
            UpdateProductDiscountInformation();
        }

        /// <summary>
        /// 处理结果
        /// </summary>
        /// <param name="payResult"></param>
        public void ProcessResult(PayResult payResult)
        {
            // On success the QR code is replaced only when the plan's real price is positive and
            // equals PayAmount; otherwise the previous code stays on screen.
            if (payResult.IsSuccess == true)
            {
                IsShowDisconnect = false;
                var realPrice = CommonLibrary.Tools.Utils.GetDoubleFromString(SelectedPurchaseItem.RealPrice);

                // 后台返回支付金额与
                if ((realPrice > 0) && (payResult != null))
                {
                    if (payResult.PayAmount == realPrice)
                    {
                        QRCode = QRCodeHelper.Code(payResult.SuccessMessage, 5, 8);
                    }
                }

                if (SelectedPurchaseItem.StoreID != null)
                {
                    // Only the first successful result for each store ID is cached. It stays until
                    // AggregatePayment finds a price mismatch or OnProductPriceChanged removes it.
                    if (PayItemInfos?.ContainsKey(SelectedPurchaseItem.StoreID) == false)
                        PayItemInfos.Add(SelectedPurchaseItem.StoreID, payResult);
                }
            }
            else
            {
                // A failure shows the disconnect button, clears the code and caches nothing, so
                // the next attempt requests a new order.
                IsShowDisconnect = true;
                QRCode = null;
            }
        }

        /// <summary>
        /// 开始进行会员购买：会员购买的第一步
        /// </summary>
        private void DoPurchase()
        {
            // The subscription flag is reset on every attempt. The checks then run in order: a
            // selection, a Suc login, a user object, lifetime membership, a signing plan, then the
            // two aggregate modes.
            IsAllowSubscriptions = false;

            if (SelectedPurchaseItem == null)
            {
                return;
            }

            if (UserLoginStatus != LoginStatus.Suc)
            {
                return;
            }

            if (UserAccountHelper.DefaultAccount.User == null)
            {
                return;
            }

            // A lifetime member is not charged again; the page closes and shows the VIP info.
            if ((UserAccountHelper.DefaultAccount.User?.IsForeverVIP ?? false))
            {
                CloseVIPPage4ForeverVIP();
                return;
            }

            // Signing is checked before the channel modes, so a signing plan always uses
            // AlipaySigningPayment whatever the mode.
            if (SelectedPurchaseItem.IsSigning)
            {
                AlipaySigningPayment();
                return;
            }

            if (UserAccountHelper.IsEvritraLYMode)
            {
                AggregatePayment();
                return;
            }

            // When neither mode applies, no code is created here and payment depends on the Alipay
            // and WeChat buttons.
            if (UserAccountHelper.IsPutPlatform)
            {
                HWLAggregatePayment();
                return;
            }
        }

        /// <summary>
        /// 支付宝签约支付
        /// </summary>
        private void AlipaySigningPayment()
        {
            // A user who is already a VIP gets no signing code; the flag is set so the view can
            // offer the subscription instead.
            if (UserAccountHelper.DefaultAccount.User.IsVIP)
            {
                IsAllowSubscriptions = true;
                return;
            }

            // Only a NationUserAccount can produce a signing code; for any other account type this
            // method does nothing.
            var account = UserAccountHelper.DefaultAccount as NationUserAccount;
            if (account != null)
            {
                // The radio flags are switched to Alipay so the view matches the channel of the
                // code about to be shown.
                IsWechatPay = false;
                IsAliPay = true;
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.ALI);
                var qrCodeBase64 = string.Empty;
                // The signing model decides whether the code signs first or pays through direct
                // signing. Both calls return a base64 image string that is decoded into the QR
                // image.
                if (SelectedPurchaseItem.AlipaySigningConfigModel.SigningModel == SigningEnum.SignTheContractFirst)
                {
                    qrCodeBase64 = account.GetAlipayDirectSigningPlayCode(SelectedPurchaseItem.AlipaySigningConfigModel);
                }
                else
                {
                    qrCodeBase64 = account.GetAlipaySigningCode(SelectedPurchaseItem.AlipaySigningConfigModel);
                }

                QRCode = ImageHelp.ConvertBase64ToImage(qrCodeBase64);
                IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// 价格选择改变
        /// </summary>
        private void PriceSelectionChange()
        {
            // Every change of the selected price starts the purchase flow, so the code follows the
            // selection.
            DoPurchase();
        }

        protected override void OnProductPriceChanged(PurchaseItem purchaseItem)
        {
            // The cached result for the changed plan is dropped so its next purchase requests a
            // new order. Only the plan currently selected is paid again at once.
            PayItemInfos.Remove(purchaseItem.StoreID);
            if (purchaseItem == SelectedPurchaseItem)
            {
                DoPurchase();
            }
        }

        /// <summary>
        /// On the listed platforms this overwrites Price by VIPType, Key and the ABQH360PriceTest
        /// group, then updates DigitalPrice; other platforms keep their prices. For example,
        /// VIPType 12 with a plain key in group "b" becomes "80" and DigitalPrice 80.
        /// </summary>
        protected void RepricingProductByNew(PrivilegeItem item)
        {
            switch (UserAccountHelper.CurrentPlatform)
            {
                case DataServicesPlatform.PdfFileConverter:
                case DataServicesPlatform.PDFConverter:
                case DataServicesPlatform.FileConverterUWP:
                case DataServicesPlatform.FC_Store:
                case DataServicesPlatform.FC_Huawei:
                case DataServicesPlatform.FC_Xiaomi:
                case DataServicesPlatform.FC_Tencent:
                case DataServicesPlatform.FC_UC:
                case DataServicesPlatform.FC_OPPO:
                case DataServicesPlatform.FC_VIVO:
                case DataServicesPlatform.FC_HuaweiOld:
                case DataServicesPlatform.FC_XiaomiOld:
                case DataServicesPlatform.FC_TencentOld:
                case DataServicesPlatform.FC_Evritra:
                case DataServicesPlatform.FC_VIVOOld:
                    {
                        if (item.VIPType.HasValue)
                        {
                            switch (item.VIPType.Value)
                            {
                                // Monthly: key 0461 is set to 40, and every other monthly key to
                                // 19.
                                case VipProductItemType.VIPMONTH:
                                    if(item.Key == "0461")
                                    {
                                        item.Price = "40";
                                    }else
                                    {
                                        item.Price = "19";
                                    }
                                    break;
                                // Quarterly: key 0464 is set to 78, and every other quarterly key
                                // to 38.
                                case VipProductItemType.VIPQUARTER:
                                    if (item.Key == "0464")
                                    {
                                        item.Price = "78";
                                    }else
                                    {
                                        item.Price = "38";
                                    }
                                    break;
                                case VipProductItemType.VIPYEAR: //年度会员 198

                                    // Yearly: key 0457 is always 198. Key 0462 is 120 in group "b"
                                    // and 110 otherwise, and other keys are 80 in group "b" and 70
                                    // otherwise.
                                    if (item.Key == "0457")
                                        item.Price = "198";
                                    else if (item.Key == "0462") //专属客服年度会员
                                    {
                                        if ("b".Equals(UserAccountHelper.ABQH360PriceTest)) //错时价实验
                                        {
                                            item.Price = "120";
                                        }
                                        else
                                        {
                                            item.Price = "110";
                                        }
                                    }
                                    else
                                    {
                                        if ("b".Equals(UserAccountHelper.ABQH360PriceTest)) //错时价实验
                                        {
                                            item.Price = "80";
                                        }
                                        else
                                        {
                                            item.Price = "70";
                                        }
                                    }
                                    break;
                                case VipProductItemType.VIPPERMANENTS: // 终身会员
                                    // Lifetime: key 0455 is always 298. Key 0463 is 128 in group
                                    // "b" and 118 otherwise, and other keys are 88 in group "b"
                                    // and 118 otherwise.
                                    if (item.Key == "0455")
                                        item.Price = "298";
                                    else if (item.Key == "0463") // 专属客服终身会员
                                    {
                                        if ("b".Equals(UserAccountHelper.ABQH360PriceTest)) //错时价实验
                                        {
                                            item.Price = "128";
                                        }
                                        else
                                        {
                                            item.Price = "118";
                                        }
                                    }
                                    else
                                    {
                                        if ("b".Equals(UserAccountHelper.ABQH360PriceTest)) //错时价实验
                                        {
                                            item.Price = "88";
                                        }
                                        else
                                        {
                                            item.Price = "118";
                                        }
                                    }
                                    break;
                                case 24: // 两年会员

                                    // Two-year: key 0456 is always 268. Key 0465 is 128 in group
                                    // "b" and 118 otherwise, and other keys are 88 in group "b"
                                    // and 78 otherwise.
                                    if (item.Key == "0456")
                                        item.Price = "268";
                                    else if(item.Key == "0465")
                                    {
                                        if ("b".Equals(UserAccountHelper.ABQH360PriceTest)) //错时价实验
                                        {
                                            item.Price = "128";
                                        }
                                        else
                                        {
                                            item.Price = "118";
                                        }
                                    }
                                    else
                                    {
                                        if ("b".Equals(UserAccountHelper.ABQH360PriceTest)) //错时价实验
                                        {
                                            item.Price = "88";
                                        }
                                        else
                                        {
                                            item.Price = "78";
                                        }
                                    }
                                    break;
                            }

                            // DigitalPrice is parsed even for VIPTypes with no case here, such as
                            // 6, 7 or 36, whose Price is left as it was. A Price that fails to
                            // parse leaves DigitalPrice unchanged.
                            if (double.TryParse(item.Price, out double payPrice))
                            {
                                item.DigitalPrice = payPrice;
                            }
                        }
                        break;
                    }
                // Every other platform leaves the privilege items exactly as received.
                default:
                    break;
            }
        }
        #endregion
    }


}
