/*
 * Drives the membership promotion popup around one selected PurchaseItem. The item picks the title
 * texts and loads its coupons from the CouponsConfig singleton. When coupons change, it gets a
 * best-combination price that is also written onto the matching account privilege.
 * PriceSelectionChange then either reuses a QR code cached in UserAccountHelper.ListQRCode for up
 * to 30 minutes or starts a WeChat, Alipay or aggregate purchase, and ProcessResult turns a
 * successful PayResult into a new QR code and cache entry. LoadCommand must run before prices are
 * shown, because OnLoaded subscribes to the account events and reads the login state that
 * PriceSelectionChange checks.
 */
using CouponsMg.Coupons;
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GoogleAnalysis.Shared;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using EasyPay.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using CommonLibrary.Categories;
using EasyPay.View;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// Result and CloseAction form the dialog contract: OnClose and a login as a forever VIP set
    /// Result to true before invoking CloseAction, while a completed purchase invokes CloseAction
    /// with Result left false.
    /// </summary>
    public class KeepPopupViewModel : ViewModelBase, IDialogResultable<bool>
    {
        private PurchaseItem selectedPurchaseItem;

        public PurchaseItem SelectedPurchaseItem
        {
            get => selectedPurchaseItem;
            set
            {
                Set("SelectedPurchaseItem", ref selectedPurchaseItem, value);
                RaisePropertyChanged("Titile");
                RaisePropertyChanged("PurchaseItemTitile");
                RaisePropertyChanged("PurchaseItemDes");
                RaisePropertyChanged("ProductName");
                // Changing the item only refreshes CouponsModels; its price and discount are
                // recomputed when CouponsConfig raises CouponsStatusChanged.
                UpdateCouponsForSelectedPurchaseItem(value);
            }
        }

        public PayResult MaxPrirePayResult { get; set; }
        /// <summary>
        /// Cleared and refilled whenever a selected item with a positive display price is
        /// processed.
        /// </summary>
        public ConcurrentObservableCollection<CouponsBaseModel> CouponsModels { get; set; } =
            new ConcurrentObservableCollection<CouponsBaseModel>();
        
        public string CurrencySymbol => CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;

        /// <summary>
        /// True only when the current culture name is exactly zh-CN.
        /// </summary>
        public bool RegionName => CultureInfo.CurrentCulture.Name == "zh-CN";

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads win32 OR (privileges exist AND there is
        /// at least one AND the first privilege's Unit is CNY): on win32 it is always true,
        /// elsewhere the first privilege decides.
        /// </summary>
        public bool IsShowDiscount => UserAccountHelper.DefaultAccount.CurrentPlatform == Enums.Platform.win32 || UserAccountHelper.DefaultAccount.Privileges is
         { } && UserAccountHelper.DefaultAccount.Privileges.Count() > 0
                                           && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY";

        public bool IsShowDiscountNative => IsShowDiscount
                                            && UserAccountHelper.DefaultAccount.CurrentPlatform == Enums.Platform.win32;

        public bool IsShowDiscountMicrosoft => IsShowDiscount
                                               && UserAccountHelper.DefaultAccount.CurrentPlatform == Enums.Platform.uwp;

        public string PayChannel { get; set; }

        public string PurchaseOrder { get; set; }

        private BitmapImage qRCode;

        public BitmapImage QRCode
        {
            get => qRCode;
            set => Set("QRCode", ref qRCode, value);
        }

        private bool isShowProgressBar;

        public bool IsShowProgressBar
        {
            get => isShowProgressBar;
            set => Set("IsShowProgressBar", ref isShowProgressBar, value);
        }

        public LoginStatus UserLoginStatus { get; set; }

        private bool isDispalyLoginView;

        public bool IsDispalyLoginView
        {
            get => isDispalyLoginView;
            set => Set("IsDispalyLoginView", ref isDispalyLoginView, value);
        }

        private bool isAliPay;

        public bool IsAliPay
        {
            get => isAliPay;
            set => Set("IsAliPay", ref isAliPay, value);
        }

        /// <summary>
        /// WeChat is the default channel: PriceSelectionChange calls OnWechat unless IsAliPay is
        /// true or the EvritraLY mode is on.
        /// </summary>
        private bool isWechatPay = true;

        public bool IsWechatPay
        {
            get => isWechatPay;
            set => Set("IsWechatPay", ref isWechatPay, value);
        }

        public bool IsEvritraLyPay => UserAccountHelper.IsEvritraLYMode;

        /// <summary>
        /// Persisted by OnClose only when true, so closing with the box unticked leaves the stored
        /// setting unchanged.
        /// </summary>
        private bool notRemindAgain;

        public bool NotRemindAgain
        {
            get => notRemindAgain;
            set => Set("NotRemindAgain", ref notRemindAgain, value);
        }

        /// <summary>
        /// Chosen by VIPType and StoreID. Forever and Year2 always return inside the switch,
        /// picking the support variant only for StoreID 0463 or 0465 respectively. OneMonth returns
        /// only for StoreID 0461 and otherwise breaks to the default, as do every other type and a
        /// null item or VIPType. Example: Year2 with StoreID 0461 gives the plain two-year title.
        /// </summary>
        public string Titile
        {
            get
            {
                if (SelectedPurchaseItem != null && SelectedPurchaseItem.VIPType is { } purType)
                {
                    switch (purType)
                    {
                        case LicenseConfig.VipTypes.OneMonth:
                            if (SelectedPurchaseItem.StoreID == "0461")
                            {
                                return "一对一技术支持超值购";
                            }
                            break;
                        case LicenseConfig.VipTypes.Forever:
                            if(SelectedPurchaseItem.StoreID == "0463")
                            {
                                return "永久会员+技术支持超值购";
                            }else
                                return "永久会员超值购";
                        case LicenseConfig.VipTypes.Year2:
                            if (SelectedPurchaseItem.StoreID == "0465")
                            {
                                return "两年会员+技术支持超值购";
                            }
                            else
                                return "两年会员超值购";
                    }
                }
                return "永久会员超值购";
            }
        }

        /// <summary>
        /// Uses the same VIPType and StoreID branches as Titile, so the title texts always describe
        /// the same case.
        /// </summary>
        public string PurchaseItemTitile
        {
            get
            {
                if (SelectedPurchaseItem != null && SelectedPurchaseItem.VIPType is { } purType)
                {
                    switch (purType)
                    {
                        case LicenseConfig.VipTypes.OneMonth:
                            if (SelectedPurchaseItem.StoreID == "0461")
                            {
                                return "购买会员一对一技术支持";
                            }
                            break;
                        case LicenseConfig.VipTypes.Forever:
                            if (SelectedPurchaseItem.StoreID == "0463")
                            {
                                return "购买永久会员及技术支持";
                            }
                            else
                                return "购买永久会员";
                        case LicenseConfig.VipTypes.Year2:
                            if (SelectedPurchaseItem.StoreID == "0465")
                            {
                                return "购买两年会员及技术支持";
                            }
                            else
                                return "购买两年会员";
                    }
                }
                return "购买永久会员";
            }
        }

        public string PurchaseItemDes
        {
            get
            {
                if (SelectedPurchaseItem != null && SelectedPurchaseItem.VIPType is { } purType)
                {
                    switch (purType)
                    {
                        case LicenseConfig.VipTypes.OneMonth:
                            if (SelectedPurchaseItem.StoreID == "0461")
                            {
                                return "可畅享会员一对一服务专属特权";
                            }
                            break;
                        case LicenseConfig.VipTypes.Forever:
                            if (SelectedPurchaseItem.StoreID == "0463")
                            {
                                return "可畅享终身VIP专属权+一对一服务专属特权";
                            }
                            else
                                return "可畅享终身VIP专属权";
                        case LicenseConfig.VipTypes.Year2:
                            if (SelectedPurchaseItem.StoreID == "0465")
                            {
                                return "可畅享两年VIP专属权+一对一服务专属特权";
                            }
                            else
                                return "可畅享两年VIP专属权";
                    }
                }
                return "可畅享终身VIP专属权";
            }
        }

        /// <summary>
        /// Covers more VIP types than the titles and checks two StoreIDs per type: OneMonth and
        /// Forever test 0463 then 0461, Year2 tests 0465 then 0461, while OneDay, Season, Year and
        /// Year3 map to fixed names. A null item, a null VIPType or an unlisted type falls back to
        /// the default name.
        /// </summary>
        public string ProductName
        {
            get
            {
                if (SelectedPurchaseItem != null && SelectedPurchaseItem.VIPType is { } purType)
                {
                    switch (purType)
                    {
                        case LicenseConfig.VipTypes.OneDay:
                            return "一个月会员";
                        case LicenseConfig.VipTypes.OneMonth:
                            if (SelectedPurchaseItem.StoreID == "0463")
                            {
                                return "会员+技术支持";
                            }
                            else if (SelectedPurchaseItem.StoreID == "0461")
                            {
                                return "会员一对一技术支持";
                            }
                            else
                                return "超值会员";
                        case LicenseConfig.VipTypes.Season:
                            return "季度会员";
                        case LicenseConfig.VipTypes.Year:
                            return "年度会员";
                        case LicenseConfig.VipTypes.Forever:
                            if (SelectedPurchaseItem.StoreID == "0463")
                            {
                                return "会员+技术支持(永久)";
                            }
                            else if (SelectedPurchaseItem.StoreID == "0461")
                            {
                                return "会员一对一技术支持";
                            }
                            else
                                return "永久会员";

                        case LicenseConfig.VipTypes.Year3:
                            return "三年会员";
                        case LicenseConfig.VipTypes.Year2:
                            if (SelectedPurchaseItem.StoreID == "0465")
                            {
                                return "会员+技术支持(两年)";
                            }
                            else if (SelectedPurchaseItem.StoreID == "0461")
                            {
                                return "会员一对一技术支持";
                            }
                            else
                                return "两年会员";
                    }
                }
                return "超值会员";
            }
        }

        public RelayCommand OnCloseCommand { get; set; }

        public RelayCommand LoginCommand { get; set; }
        public RelayCommand AliPayCommand { get; set; }
        public RelayCommand WechatCommand { get; set; }

        public RelayCommand LoadCommand { get; set; }

        public RelayCommand<CouponsBaseModel> CouponsPickupCmd { get; set; }

        public KeepPopupViewModel()
        {
            // The coupon list is rebuilt before the price is recomputed; both call GetCoupons
            // again, so a change reported by the singleton is reflected in the list and the price
            // alike.
            var config = CouponsConfig.GetInstance();
            config.CouponsStatusChanged += CouponsConfig_CouponsStatusChanged;
            CouponsPickupCmd = new RelayCommand<CouponsBaseModel>(PickupCoupons, CanPickupCoupons);
            LoadCommand = new RelayCommand(OnLoaded);
            OnCloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
            
        }

        /// <summary>
        /// Detached from the singleton whenever the popup closes, so a closed popup no longer
        /// reprices or starts purchases.
        /// </summary>
        private void CouponsConfig_CouponsStatusChanged()
        {
            UpdateCouponsForSelectedPurchaseItem(SelectedPurchaseItem);
            UpdateProductDiscountInformation();
        }

        /// <summary>
        /// Returns without change when no item is selected, its display price is not positive or
        /// GetCoupons returns no coupons. Otherwise the best price from CaculateBestDiscountPrice
        /// becomes the item's RealPrice and the difference its Discount, both as strings; e.g. 99
        /// with a best price of 79 gives RealPrice "79" and Discount "20".
        /// </summary>
        private void UpdateProductDiscountInformation()
        {
            if (SelectedPurchaseItem is null)
            {
                return;
            }

            var price = SelectedPurchaseItem.DigitalDisplayPrice;

            if (price > 0)
            {
                var coupons = CouponsConfig.GetInstance().GetCoupons(price, SelectedPurchaseItem.VIPType,selectedPurchaseItem.Key);

                if (coupons?.Count > 0)
                {
                    var discountPrice = CaculateBestDiscountPrice(coupons, price);
                    var newDiscount = price - discountPrice;

                    SelectedPurchaseItem.RealPrice = discountPrice.ToString();
                    SelectedPurchaseItem.Discount = newDiscount.ToString();
                    // The discounted price is pushed onto the privilege whose Key equals the
                    // item's StoreID, because OnAliPay, OnWechat and AggregatePayment purchase
                    // that privilege object, not the PurchaseItem.
                    UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID)
                                                                    .DigitalPrice = discountPrice;
                    // Re-run so the QR code follows the new price; a cached code is reused only if
                    // its PayAmount equals the item's DigitalRealPrice.
                    PriceSelectionChange();
                }

            }

        }

        /// <summary>
        /// Leaves CouponsModels untouched when the item is null or its display price is not
        /// positive, so the previous item's coupons stay listed in that case.
        /// </summary>
        private void UpdateCouponsForSelectedPurchaseItem(PurchaseItem purchaseItem)
        {
            if (purchaseItem is null)
            {
                return;
            }

            var price = purchaseItem.DigitalDisplayPrice;

            if (price > 0)
            {
                var coupons = CouponsConfig.GetInstance().GetCoupons(price, purchaseItem.VIPType, purchaseItem.Key);

                CouponsModels.Clear();
                CouponsModels.AddRange(coupons);
                RaisePropertyChanged("CouponsModels");
            }
        }

        /// <summary>
        /// Tries two strategies and keeps the cheaper one. First, every stackable, picked-up,
        /// unexpired coupon whose threshold the original price meets is chained, each
        /// CaculateDiscount call taking the previous result. Second, every eligible coupon,
        /// stackable or not, is applied alone to the original price. If the chain ends at 70 and a
        /// single coupon alone gives 75, 70 is returned; with no eligible coupon the original price
        /// comes back.
        /// </summary>
        internal static double CaculateBestDiscountPrice(List<CouponsBaseModel> coupons, double price)
        {
            double discountPrice = price;

            // Thresholds are compared with the original price, not the running one, so a
            // full-reduction coupon stays in the chain even after a discount coupon has taken the
            // price below its threshold.
            var availableCoupons = coupons.Where(c => c.IsStackable
                                                  && c.ThresholdAmount <= price
                                                  && c.IsPickedUp
                                                  && !c.IsExpired)
                                            .ToList();

            var fullReductionCoupons = availableCoupons.Where(c => c.CouponsType == CouponsType.FullReduction)
                                        .ToList();

            // Discount coupons run before FullReduction coupons, so each full reduction is applied
            // to an already discounted price.
            availableCoupons.Where(c => c.CouponsType == CouponsType.Discount)
                            .ToList()
                            .ForEach(c => discountPrice = c.CaculateDiscount(discountPrice));

            fullReductionCoupons.ForEach(c => discountPrice = c.CaculateDiscount(discountPrice));

            // Stackable coupons are tested here too, so a single one that beats the whole chain
            // still wins.
            coupons.Where(c => c.ThresholdAmount <= price
                                                  && c.IsPickedUp
                                                  && !c.IsExpired)
                            .ToList()
                            .ForEach(c =>
                            {
                                var p = c.CaculateDiscount(price);

                                if (p < discountPrice)
                                {
                                    discountPrice = p;
                                }
                            });

            return discountPrice;
        }

        /// <summary>
        /// A null parameter counts as executable; otherwise the coupon's own CanBePickup decides.
        /// </summary>
        public bool CanPickupCoupons(CouponsBaseModel coupon)
        {
            if (coupon is null)
            {
                return true;
            }

            return coupon.CanBePickup;
        }
        public void PickupCoupons(CouponsBaseModel coupon)
        {
            if (coupon != null)
            {

                coupon.PickUp();
            }
            // Raised after every call, so all pickup buttons re-query CanPickupCoupons and a
            // coupon just picked up can disable its button.
            CouponsPickupCmd.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// GetLoginMessage must run before PriceSelectionChange, because it sets UserLoginStatus,
        /// which decides whether a purchase is started or a cached QR code shown. The status
        /// handler is attached first so a change during these calls is not missed.
        /// </summary>
        private void OnLoaded()
        {
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            GetLoginMessage();
            PriceSelectionChange();
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;
        }

        /// <summary>
        /// Closes on any VipPurchased notification, whatever its amount, success flag or item, and
        /// detaches itself first so a second notification does not close again.
        /// </summary>
        private void DefaultAccount_VipPurchased(int amount, string unit, int kind, string channel,
                                                 string orderNo, bool suc, string source,
                                                 bool isRenewal, string purchaseContent)
        {
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            CouponsConfig.GetInstance().CouponsStatusChanged -= CouponsConfig_CouponsStatusChanged;
            CloseAction();
        }

        public Action CloseAction { get; set; }
        public bool Result { get; set; } = false;

        /// <summary>
        /// The analytics event is sent and the setting saved before closing; both account handlers
        /// and the coupon handler are detached after CloseAction so the closed popup no longer
        /// reacts to login, purchase or coupon events.
        /// </summary>
        private async void OnClose()
        {
            AnalysisServices.SendDataBuriedPoint("促销窗-关闭");

            if (NotRemindAgain)
            {
                Settings.Default.NotRemindAgain = NotRemindAgain;
                Settings.Default.Save();
            }
            
            Result = true;
            CloseAction?.Invoke();
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            CouponsConfig.GetInstance().CouponsStatusChanged -= CouponsConfig_CouponsStatusChanged;
            if ((UserAccountHelper.DefaultAccount.User == null || !UserAccountHelper.DefaultAccount.User.IsVIP))
            {
                if (UserAccountHelper.IsPutPlatform
                    && UserAccountHelper.WeekVipAlipaySigningConfigModel is {} config)
                {
                    var dataAccount = (BaseUserAccount)UserAccountHelper.DefaultAccount;
                    var key = dataAccount.WindowKey;

                    if (!string.IsNullOrEmpty(key))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Sends "0" on the LoginStatue message token at every call, then acts only when
        /// UserLoginStatus is Fail; afterwards "1" reports a successful login and "-1" a false
        /// result. Other statuses send only "0".
        /// </summary>
        private async void Login()
        {
            Messenger.Default.Send("0", "LoginStatue");
            if (UserLoginStatus == LoginStatus.Fail)
            {
                bool loginSucceeded = false;

                //机顶盒模式只能使用默认身份验证自动登录
                if (UserAccountHelper.IsEvritraLYMode) 
                {
                    // The first auto-login result is passed as isAutoLogin to the second
                    // call, whose result decides success.
                    var suc = await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(false);
                    loginSucceeded = await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(suc);
                }
                else
                {
                    // Shows the UserLogin dialog in the host identified by WindowKey and waits for
                    // its bool result.
                    loginSucceeded = await Dialog.Show<UserLogin>(((BaseUserAccount)UserAccountHelper.DefaultAccount).WindowKey)
                                        .Initialize<UserLoginViewModel>(v => { })
                                        .GetResultAsync<bool>();
                }


                if (loginSucceeded)
                {
                    // A forever VIP closes the popup with Result true; any other logged-in user
                    // gets the price and a fresh QR code through PriceSelectionChange, since
                    // the shared QR cache is cleared for the new account.
                    UserAccountHelper.ListQRCode.Clear();
                    if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null &&
                        UserAccountHelper.DefaultAccount.User.IsForeverVIP)
                    {
                        Result = true;
                        CouponsConfig.GetInstance().CouponsStatusChanged -= CouponsConfig_CouponsStatusChanged;
                        CloseAction?.Invoke();
                    }
                    else
                    {
                        PriceSelectionChange();
                    }
                    Messenger.Default.Send("1", "LoginStatue");
                }
                else
                {
                    Messenger.Default.Send("-1", "LoginStatue");
                }
            }
        }

        /// <summary>
        /// 支付宝
        /// </summary>
        public async void OnAliPay()
        {
            // Requires SelectedPurchaseItem to be set. Marks the channel as alipay for reporting,
            // sets the win32 pay type to ALI, purchases the privilege whose Key matches the item's
            // StoreID and shows the result as a QR code; PurchaseOrder keeps the order number for
            // ReportPurchase.
            if (UserAccountHelper.DefaultAccount.Privileges is not null)
            {
                PayChannel = "alipay";
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.ALI);
                var item = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                // When ABQH360PriceTest is "b", the privilege's DigitalPrice is overwritten with
                // 64 before the purchase.
                if(UserAccountHelper.ABQH360PriceTest.Equals("b"))
                {
                    item.DigitalPrice = 64;
                }
                var res = await UserAccountHelper.DefaultAccount.Purchase(item);

                ProcessResult(res);

                PurchaseOrder = res.PurchaseOrder;
                IsShowProgressBar = false;
            }
        }
        
        /// <summary>
        /// Same sequence as OnAliPay with the wechat channel and LoginType.Wechat.
        /// </summary>
        public async void OnWechat()
        {
            if (UserAccountHelper.DefaultAccount.Privileges is not null)
            {
                PayChannel = "wechat";
                IsShowProgressBar = true;
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.Wechat);
                var item = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                if (UserAccountHelper.ABQH360PriceTest.Equals("b"))
                {
                    item.DigitalPrice = 64;
                }
                var res = await UserAccountHelper.DefaultAccount.Purchase(item);

                ProcessResult(res);

                PurchaseOrder = res.PurchaseOrder;
                IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// 聚合支付
        /// </summary>
        public async void AggregatePayment()
        {
            // Used in EvritraLY mode: purchases the selected privilege with LoginType.EvritraLY
            // and makes one more attempt only if the first returns null or fails. ProcessResult
            // runs only on a successful result, so after two failures the QR code keeps its
            // previous value; any exception is swallowed.
            try
            {
                if (UserAccountHelper.DefaultAccount.Privileges is not null)
                {
                    IsShowProgressBar = true;
                    UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.EvritraLY);
                    var payResult = MaxPrirePayResult;
                    var buyItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                    payResult = await UserAccountHelper.DefaultAccount.Purchase(buyItem);

                    if (payResult != null && payResult.IsSuccess)
                    {
                        ProcessResult(payResult);
                        PurchaseOrder = payResult.PurchaseOrder;
                        IsShowProgressBar = false;
                        return;
                    }

                    payResult = await UserAccountHelper.DefaultAccount.Purchase(buyItem);
                    if (payResult != null && payResult.IsSuccess)
                    {
                        ProcessResult(payResult);
                        PurchaseOrder = payResult.PurchaseOrder;
                        IsShowProgressBar = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// On success, encodes SuccessMessage into a QR image and caches it with the item and its
        /// creation time. Any earlier entry for the same StoreID is replaced, so the cache holds at
        /// most one code per StoreID. On failure, only the displayed QRCode is cleared and the
        /// cache is left as it was.
        /// </summary>
        public void ProcessResult(PayResult payResult)
        {
            QRCodeModel qRCodeModel = new QRCodeModel();
            if (payResult.IsSuccess)
            {
                QRCode = QRCodeHelper.Code(payResult.SuccessMessage, 5, 4);
                qRCodeModel.QRCode = QRCode;
                qRCodeModel.payResult = payResult;
                qRCodeModel.purchaseItem = SelectedPurchaseItem;
                qRCodeModel.CreateTime = DateTime.Now;
                QRCodeModel oldQRCodeModel = UserAccountHelper.ListQRCode.Find(x => x.purchaseItem.StoreID == SelectedPurchaseItem.StoreID);
                if (oldQRCodeModel !=null)
                    UserAccountHelper.ListQRCode.Remove(oldQRCodeModel);
                UserAccountHelper.ListQRCode.Add(qRCodeModel);
            }
            else
            {
                QRCode = null;
            }
        }

        /// <summary>
        /// GetLoginMessage wraps its work in Dispatcher.Invoke, so this handler can run on any
        /// thread.
        /// </summary>
        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }

               

        /// <summary>
        /// Runs synchronously on the UI thread. The login view is hidden only when the status is
        /// Suc and a User object exists; any other combination, such as Suc with a null User, shows
        /// it.
        /// </summary>
        public void GetLoginMessage()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;

                if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null)
                {
                    //可用
                    IsDispalyLoginView = false;
                }
                else
                {
                    //不可用
                    IsDispalyLoginView = true;
                }
            });
        }

        /// <summary>
        /// Does nothing without a selected item. For a logged-in user who is not a forever VIP, it
        /// first looks for a cached QR code with the same StoreID and a PayAmount equal to
        /// DigitalRealPrice, so a coupon price change forces a new order. A match created at most
        /// 30 minutes ago is shown; otherwise a purchase is started through the aggregate, Alipay
        /// or WeChat path, in that order of precedence.
        /// </summary>
        private void PriceSelectionChange()
        {
            if (SelectedPurchaseItem != null)
            {
                if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && !UserAccountHelper.DefaultAccount.User.IsForeverVIP)
                {
                    if (UserAccountHelper.ListQRCode != null && UserAccountHelper.ListQRCode.Count > 0)
                    {
                        QRCodeModel qRCodeModel = UserAccountHelper.ListQRCode.Find(x => x.purchaseItem.StoreID == SelectedPurchaseItem.StoreID && x.payResult.PayAmount == SelectedPurchaseItem.DigitalRealPrice);
                        if(qRCodeModel!=null && qRCodeModel.QRCode != null && qRCodeModel.payResult.IsSuccess)
                        {
                            //过期时间半小时
                            double minuts = (DateTime.Now- qRCodeModel.CreateTime).TotalMinutes;
                            // The limit is inclusive: a code 30 minutes old is reused, one 31
                            // minutes old triggers a new purchase.
                            if (minuts <=30)
                            {
                                IsShowProgressBar = false;
                                QRCode = qRCodeModel.QRCode;
                                return;
                            }
                        }
                    }
                    if (UserAccountHelper.IsEvritraLYMode)
                    {
                        AggregatePayment();
                    }
                    else if(IsAliPay)
                    {
                        OnAliPay();
                    }
                    else
                    {
                        OnWechat();
                    }
                }
                else
                {
                    // For users who are logged out or forever VIPs, only the item with Key 0461
                    // still starts a purchase.
                    if(selectedPurchaseItem.Key == "0461")
                    {
                        if (IsAliPay)
                        {
                            OnAliPay();
                        }
                        else
                        {
                            OnWechat();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports only when a PurchaseOrder exists. The privilege is matched by both its price
        /// text, with a leading ¥ removed from the item's Price, and StoreID. The amount is sent as
        /// DigitalPrice times 100 truncated to int (e.g. 79.5 becomes 7950), with currency CNY,
        /// VIPType 0 when null, the stored PayChannel and success true.
        /// </summary>
        private void ReportPurchase(PurchaseItem purchaseItem)
        {
            if (!string.IsNullOrEmpty(PurchaseOrder))
            {
                AnalysisServices.SendDataBuriedPoint("促销窗-购买成功");
                var account = (BaseUserAccount)UserAccountHelper.DefaultAccount;
                var purchaseInfo = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Price == purchaseItem.Price.TrimStart('¥') && v.Key == purchaseItem.StoreID);



                account.NotifyPurchased((int)(purchaseInfo.DigitalPrice * 100),
                                "CNY",
                                purchaseInfo.VIPType ?? 0,
                                PayChannel,
                                PurchaseOrder,
                                true);
            }
        }
    }
}
