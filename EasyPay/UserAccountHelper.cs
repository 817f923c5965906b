/*
 * Holds process-wide account state for the payment module as static members: the A/B test group
 * strings, the active channel and login way, the default account object, and price data fetched
 * for display. The static constructor runs first, starting analytics and choosing the account
 * implementation. Initialize then copies the app's credentials into AccountConfig and starts the
 * coupon countdown. The price loaders read DefaultAccount or call the price service, and they
 * publish their results in static properties that views read later. The uninstall-coupon switch
 * and the QR list are each exposed both as a public field and as a property.
 */
using CommonLibrary.Enums;
using EasyPay.Enums;
using GoogleAnalysis.Shared;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EasyPay.Utils;
using EasyPay.Model;
using EasyPay.JsonModel;
using System.Windows.Threading;

namespace EasyPay
{
    /// <summary>
    /// 国内用户账户静态类(可以省原有的EasyPayAccountHelper)
    /// 为了之前代码的兼容性，才额外封装成此静态类
    /// </summary>
    public class UserAccountHelper
    {
        /// <summary>
        /// Every group below except the blind box one starts in this group, so code that reads a
        /// group before anything assigns it sees "a".
        /// </summary>
        public const string defaultRole = "a";

        private static string userRole = defaultRole;
        private static string transAPIRole = defaultRole;
        private static string doubleElevenRole = defaultRole;
        private static string doubleEleven2023Role = defaultRole;
        private static string trialRole = defaultRole;
        private static string anniversaryRole = defaultRole;
        private static string abLY618ActivityTestRole = defaultRole;
        /// <summary>
        /// This field has no initializer, so it stays null, not "a", until something assigns it.
        /// </summary>
        private static string abBlindBoxActivityTestRole;
        private static string abQH360ConvertLimitNumTestRole = defaultRole;
        private static string abIsLimitedTimeBuyPermanentVip = defaultRole;
        private static string abIsPopFreeTimeRunOutTip = defaultRole;
        private static string abUninstallCoupons = defaultRole;
        private static string abSemIsShowEnporePrivilege = defaultRole;

        public static string UsetRole
        {
            get => userRole;
            set => userRole = value;
        }

        public static string TransAPIRole
        {
            get => transAPIRole;
            set => transAPIRole = value;
        }
        public static string DoubleElevenRole
        {
            get => doubleElevenRole;
            set => doubleElevenRole = value;
        }

        public static string DoubleEleven2023Role
        {
            get => doubleEleven2023Role;
            set => doubleEleven2023Role = value;
        }

        public static string TrialRole
        {
            get => trialRole;
            set => trialRole = value;
        }
        public static string AnniversaryRole
        {
            get => anniversaryRole;
            set => anniversaryRole = value;
        }
        /// <summary>
        /// This and the other auto-properties below hold groups the same way as the field-backed
        /// ones, and they also start at "a".
        /// </summary>
        public static string ConversionPreviewTestRole { get; set; } = defaultRole;
      

        public static string ABLY618ActivityTestRole
        {
            get => abLY618ActivityTestRole;
            set => abLY618ActivityTestRole = value;
        }

        public static string ABBlindBoxActivityTestRole
        {
            get => abBlindBoxActivityTestRole;
            set => abBlindBoxActivityTestRole = value;
        }


        public static string ABQH360PriceTest { get; set; } = defaultRole;

        public static string ABQH360ConvertLimitNumTestRole
        {
            get => abQH360ConvertLimitNumTestRole;
            set => abQH360ConvertLimitNumTestRole = value;
        }

        public static string ABIsLimitedTimeBuyPermanentVip
        {
            get => abIsLimitedTimeBuyPermanentVip;
            set => abIsLimitedTimeBuyPermanentVip = value;
        }

        public static string ABIsPopFreeTimeRunOutTip
        {
            get => abIsPopFreeTimeRunOutTip;
            set => abIsPopFreeTimeRunOutTip = value;
        }

        public static string ABUninstallCoupons
        {
            get => abUninstallCoupons;
            set => abUninstallCoupons = value;
        }

        public static string ABOneToOneServer { get; set; } = defaultRole;

        public static string ABRestrictOpenOFD { get; set; } = defaultRole;

        public static string ABVip13HighPrice { get; set; } = defaultRole;

        public static string ABBenefitAndSvip { get; set; } = defaultRole;

        public static string ABOpenCommentJump { get; set; } = defaultRole;

        public static string ABSemIsShowEnporePrivilege
        {
            get => abSemIsShowEnporePrivilege;
            set => abSemIsShowEnporePrivilege = value;
        }


        /// <summary>
        /// Kept as a string and parsed by Convert.ToDateTime in StartTimer, so it must be in a
        /// format that the current culture can read.
        /// </summary>
        public static string FirstLaunchTime { get; set; }

        public static string FirstVisitVipTime { get; set; }

        /// <summary>
        /// Set by Initialize, and read by IsPutPlatform, IsEvritraLYMode and GetDaysOncePrice.
        /// </summary>
        public static DataServicesPlatform CurrentPlatform { get; set; }

        /// <summary>
        /// Stays null unless StartTimer found the first launch to be less than 24 hours ago.
        /// </summary>
        public static DispatcherTimer CouponCountDownTimer = null;


        /// <summary>
        /// Raised on the UI dispatcher on every timer tick, with the timer as sender.
        /// </summary>
        public static event Action<object, EventArgs> CountdownTask;

        public static bool IsContainOrginUrl { get; set; } = false;


        /// <summary>
        /// The order matters here: FirstLaunchTime is stored before StartTimer runs, because the
        /// timer decision reads it.
        /// </summary>
        public static void Initialize(string wechatAppID, string wechatSecretID, string aliAPPID,
            string packageName, string authKey, string channelName, string versionCode, string dateTime, DataServicesPlatform platform, string firstVisitVipTime)
        {
            AccountConfig.WeChatLogin_WebURL_Arg_APPID = wechatAppID;
            AccountConfig.WeChatLogin_AUTHURL_Arg_Secret = wechatSecretID;
            AccountConfig.ALILogin_WebURL_Arg_APPID = aliAPPID;
            AccountConfig.Lantanex_AUTH_PackageName = packageName;
            AccountConfig.Lantanex_AUTH_Salt = authKey;
            AccountConfig.Lantanex_ChannelName = channelName;
            AccountConfig.Lantanex_AUTH_PackageVersionCode = versionCode;
            CurrentPlatform = platform;
            FirstLaunchTime = dateTime;
            FirstVisitVipTime = firstVisitVipTime;

            StartTimer();
        }


        /// <summary>
        /// 首次弹出vip价格页界面时间
        /// </summary>
        /// <param name="firstVisitVipTime"></param>
        public static void GetFirstVisitTime(string firstVisitVipTime)
        {
            // Only stores the value; unlike Initialize, it starts no timer.
            FirstVisitVipTime = firstVisitVipTime;
        }


        /// <summary>
        /// Starts the countdown only while now is within 24 hours of FirstLaunchTime. For a launch
        /// at 10:00, a call at 09:30 the next day compares 10:00 with 09:30, gets a positive result
        /// and starts the timer, while a call at 10:30 starts nothing. An empty or null launch time
        /// also starts nothing.
        /// </summary>
        public static void StartTimer()
        {
            if (!string.IsNullOrEmpty(FirstLaunchTime))
            {
                if (DateTime.Compare(Convert.ToDateTime(FirstLaunchTime).AddHours(24), DateTime.Now) > 0)
                {
                    CouponCountDownTimer = new DispatcherTimer();
                    // The interval is 30 milliseconds, so tick handlers run roughly 33 times a
                    // second and should be cheap.
                    CouponCountDownTimer.Interval = new TimeSpan(0, 0, 0, 0, 30);
                    CouponCountDownTimer.Tick += (sender, e) =>
                    {
                        // The null-conditional invoke lets the timer keep ticking when nothing is
                        // subscribed.
                        CountdownTask?.Invoke(sender, e);
                    };
                    CouponCountDownTimer.Start();
                }
            }
        }


        /// <summary>
        /// True only when the login way is the Evritra SDK and the platform is Evritra_LY at the same
        /// time; either one alone is not enough.
        /// </summary>
        public static bool IsEvritraLYMode
        {
            get
            {
                return CurrentLoginWay == LoginWay.EvritraSDK && CurrentPlatform == DataServicesPlatform.Evritra_LY;
            }
        }


        /// <summary>
        /// Evaluated when the type is initialized, so the ChannelName entry must already be in the
        /// AppDomain data; a null or non-enum value there makes the type initializer throw.
        /// </summary>
        public static EasyPay.Enums.LoginWay CurrentLoginWay { get; set; } = (DataServicesPlatform)AppDomain.CurrentDomain.GetData("ChannelName") == DataServicesPlatform.Evritra_LY ? LoginWay.EvritraSDK : LoginWay.OAuth2;


        /// <summary>
        /// Only the two Sougou put channels count; GetDaysOncePrice uses this to choose which
        /// product id to price.
        /// </summary>
        public static bool IsPutPlatform
        {
            get
            {
                return CurrentPlatform == DataServicesPlatform.SougouPut360 || CurrentPlatform == DataServicesPlatform.SougouPutBaidu;
            }
        }

        /// <summary>
        /// 默认账户(只读)
        /// </summary>
        public static IUserAccount DefaultAccount { get; private set; }

        /// <summary>
        /// Picks one product id by channel, posts it to the price service on a thread pool task,
        /// and returns at once. OnceDaysPrices is replaced only when the response is OK, so until
        /// then it keeps its earlier value, which is null before the first success.
        /// </summary>
        public static void GetDaysOncePrice()
        {

            try
            {
                string[] productIds = new string[1];
                if (UserAccountHelper.IsPutPlatform)
                {
                    productIds = new string[1] { "0376" };
                }
                else
                {
                    productIds = new string[1] { "0403" };
                }

                System.Threading.Tasks.Task.Run(() =>
                {
                    var jsonModel = LantanexJsonModel.GetPriceItemModel(productIds);
                    var priceRequest = new RestRequest("https://pay.payservice.example/appPay/api/pay/price/getPrice", Method.POST);
                    priceRequest.AddJsonBody(jsonModel);
                    // The client gives up after 30 seconds.
                    var priceResponse = new RestClient { Timeout = 30 * 1000 }.Post<LantanexWrapPrivilegeJsonModel>(priceRequest);
                    if (priceResponse.IsNetResultOK())
                    {
                        // Each returned item becomes a PrivilegeItem that carries the price both
                        // as text and as a number, with buyCount stored in VIPType; the array is
                        // then sorted by PrivilegeItem's own default ordering.
                        OnceDaysPrices = priceResponse.Data.data.Select(v =>
                         {
                             return new PrivilegeItem()
                             {
                                 Key = v.functionId,
                                 Price = v.price.ToString(),
                                 DigitalPrice = v.price,
                                 Title = v.subject,
                                 VIPType = v.buyCount
                             };
                         }).OrderBy(v => v).ToArray();
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 渠道转换为渠道代码
        /// </summary>
        public static string ChangedChannelName(DataServicesPlatform channel)
        {
            // Maps each known platform to its short code, for example Evritra_LY to "WLL"; a
            // platform not listed gives an empty string rather than an error.
            switch (channel)
            {
                case DataServicesPlatform.Official:
                    return "WO";
                case DataServicesPlatform.Qihoo:
                    return "WQ";
                case DataServicesPlatform.Tencent:
                    return "WT";
                case DataServicesPlatform.Evritra:
                    return "WL";
                case DataServicesPlatform.Kingsoft:
                    return "WK";
                case DataServicesPlatform.Netease:
                    return "WN";
                case DataServicesPlatform.Huawei:
                    return "WH";
                case DataServicesPlatform.Evritra_LC:
                    return "WLC";
                case DataServicesPlatform.Evritra_LY:
                    return "WLL";
                case DataServicesPlatform.Sem:
                    return "SEM";
                case DataServicesPlatform.SougouPutBaidu:
                    return "BSEM";
                case DataServicesPlatform.SougouPut360:
                    return "360SEM";
                case DataServicesPlatform.Tuijian:
                    return "TJ";
                case DataServicesPlatform.OB:
                    return "OB";
                case DataServicesPlatform.Aladdin:
                    return "ALD";
                case DataServicesPlatform.Bizhi:
                    return "BZ";
                case DataServicesPlatform.International:
                    return "IN";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 判断功能使用次数是否增加
        /// </summary>
        public static bool UserNumberChange(Dictionary<string, string>[] oldFunctions, Dictionary<string, string>[] newFunctions)
        {
            // Reports whether any function gained uses. With an old list, a new entry counts only
            // when an old entry has the same functionId, the same non-empty purchasingType and a
            // smaller useNumber: old 3 and new 5 gives true, old 5 and new 5 gives false. A
            // missing key or a non-numeric count throws inside and makes the result false.
            try
            {
                bool isChanged = false;
                if (oldFunctions != null)
                {
                    if (newFunctions != null)
                    {
                        foreach (var newFunction in newFunctions)
                        {
                            string newFunctionId = newFunction["functionId"];
                            string newUseNumber = newFunction["useNumber"];
                            string newPurchasingType = newFunction["purchasingType"];
                            foreach (var oldFunction in oldFunctions)
                            {
                                string oldUseNumber = oldFunction["useNumber"];
                                string oldFunctionId = oldFunction["functionId"];
                                string oldPurchasingType = oldFunction["purchasingType"];
                                if (!string.IsNullOrEmpty(newPurchasingType) && !string.IsNullOrEmpty(oldPurchasingType)
                                    && newFunctionId.Equals(oldFunctionId) && newPurchasingType.Equals(oldPurchasingType)
                                    && int.Parse(newUseNumber) > int.Parse(oldUseNumber))
                                {
                                    isChanged = true;
                                }
                            }
                        }
                    }
                    // When an old list is present the method ends here, so the branch below runs
                    // only when oldFunctions is null.
                    return isChanged;
                }

                // With no old list to compare against, any new entry whose useNumber is above 0
                // counts as an increase, whatever its purchasingType.
                if (newFunctions != null)
                {
                    foreach (var newFunction in newFunctions)
                    {
                        string functionId = newFunction["functionId"];
                        if (int.Parse(newFunction["useNumber"]) > 0)
                        {
                            isChanged = true;
                        }
                    }
                }
                return isChanged;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取功能剩余使用次数
        /// </summary>
        public static int GetFunctionOnces()
        {
            // Returns the useNumber of the first function whose count is above 0, not a total: for
            // counts 0, 4, 7 it returns 4. No functions, all counts at zero, a null User, a
            // missing key or a parse failure all give 0.
            try
            {
                int onces = 0;
                if (DefaultAccount.User.functions != null)
                {
                    var functions = DefaultAccount.User.functions;
                    if (functions != null)
                    {
                        foreach (var function in functions)
                        {
                            string useNumber = function["useNumber"];
                            if (int.Parse(useNumber) > 0)
                            {
                                onces = int.Parse(useNumber);
                                return onces;
                            }
                        }
                    }
                    return onces;
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static void FunctionNumReduceHttpSend(string functionId)
        {
        }


        /// <summary>
        /// 周会员大AB测签约金额
        /// </summary>
        public static AlipaySigningConfigModel WeekVipAlipaySigningConfigModel { get; set; }


        /// <summary>
        /// 一对一服务价格配置
        /// </summary>
        public static PurchaseItem PurchaseItemOneToOneServer { get; set; }

        /// <summary>
        /// Filled from the background task in GetDaysOncePrice, and null until that task's first
        /// successful response.
        /// </summary>
        public static EasyPay.Model.PrivilegeItem[] OnceDaysPrices { get; set; } //一次产品

        private EasyPay.Model.PrivilegeItem[] privilegeItems = DefaultAccount.Privileges.Where(item => item.Key == "0461").ToArray();//固定

        /// <summary>
        /// 从get权益接口中获取 一对一服务价格配置信息
        /// </summary>
        public static void GetOneToOneServerItem()
        {
            // Builds the offer from privileges keyed "0461". With several matches the last one
            // wins, and with none PurchaseItemOneToOneServer keeps its previous value. Price shows
            // the original price with a ¥ prefix, while RealPrice and DisplayPrice take the
            // current price, so OriginalPrice 99 and Price 49 give "¥99", 49 and 49.
            foreach (var p in DefaultAccount.Privileges.Where(item => item.Key == "0461").ToArray())
            {
                PurchaseItemOneToOneServer = new PurchaseItem()
                {
                    Price = "¥" + p.OriginalPrice,
                    RealPrice = p.Price,
                    DisplayPrice = p.Price,
                    Name = p.Title,
                    StoreID = p.Key,
                    VIPType = p.VIPType,
                    Key = p.Key
                };
            }
        }



        /// <summary>
        /// Runs once, before any static member is used; the static field initializers such as
        /// CurrentLoginWay have already run by the time this body starts.
        /// </summary>
        static UserAccountHelper()
        {
            // Reads the ChannelName AppDomain entry as an int, so it must be set before this class
            // is first touched.
            var channelName = (int)AppDomain.CurrentDomain.GetData("ChannelName");

            // ToString(3) keeps the first three parts of the running executable's version,
            // major.minor.build, and these are passed to analytics.
            var curVer = Assembly.LoadFrom(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).GetName().Version.ToString(3);
            AnalysisServices.Init("YOUR_ANALYTICS_TRACKING_ID", "PDFconverter", curVer, (DataServicesPlatform)channelName);
            AnalysisServices.Start();
            // Set last, after analytics has started: the Microsoft account is used in a UWP
            // environment and the national account otherwise.
            DefaultAccount =
            ZenveTor.Utils.EnvironmentHelper.IsUWPEnvironment ? (IUserAccount)new MicrosoftUserAccount() :
            new NationUserAccount();
        }



        /// <summary>
        /// 是否为续费用户或续费login调入会员购买页，用于是否弹出优惠券弹窗
        /// </summary>
        public static bool IsFormerlyVip = false;

        /// <summary>
        /// 是否正在签约
        /// </summary>
        public static bool IsSigning = false;

        /// <summary>
        /// 是否在展示广告视频
        /// </summary>
        public static bool IsDisplayAdvertisement = false;

        /// <summary>
        /// 是否展示卸载弹窗
        /// </summary>
        public static bool isPopUninstallCouponWindow = true;


        /// <summary>
        /// 是否显示签约商品
        /// </summary>
        public static bool IsShowSigningProduct => false;

        /// <summary>
        /// Raised with a null sender, because the owner is static, and only when
        /// IsPopUninstallCouponWindow actually changes.
        /// </summary>
        public static event EventHandler IsPopUninstallCouponWindowChanged;


        /// <summary>
        /// 是否展示卸载弹窗，控制优惠券展示
        /// </summary>
        public static bool IsPopUninstallCouponWindow
        {
            get
            {
                return isPopUninstallCouponWindow;
            }
            set
            {
                // The equality check keeps repeated assignments of the same value from raising the
                // event; writing the public field isPopUninstallCouponWindow directly skips the
                // event entirely.
                if (isPopUninstallCouponWindow != value)
                {
                    isPopUninstallCouponWindow = value;
                    OnIsPopUninstallCouponWindowChanged();
                }
            }
        }

        /// <summary>
        /// Public, so callers can also raise the event without changing the value.
        /// </summary>
        public static void OnIsPopUninstallCouponWindowChanged()
        {
            IsPopUninstallCouponWindowChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// 气泡集合
        /// </summary>
        public static List<QRCodeModel> listQRCode = new List<QRCodeModel>();

        /// <summary>
        /// Exposes the same list as the public field listQRCode; the setter replaces the reference,
        /// so anyone holding the old list keeps seeing its old contents.
        /// </summary>
        public static List<QRCodeModel> ListQRCode
        {
            get
            {
                return listQRCode;
            }
            set
            {
                listQRCode = value;
            }
        }
    }
}
