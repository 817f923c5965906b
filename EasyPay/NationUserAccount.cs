/*
 * Signs a user in through WeChat or Alipay web authorization, through a saved access token, or
 * through the LyHelper native SDK, then loads the profile and handles purchase orders against the
 * payment server. Web sign-in opens a modal WebBrowser, watches its navigations for the callback
 * address, reads the code or user id from that address's query and exchanges it for a profile.
 * Token sign-in posts the saved token directly and falls back to the third-party profile request
 * when the server rejects it. Each successful server profile load replaces User, stores the
 * returned token and refreshes the user cache. Purchases copy the item, request a QR code or
 * payment link on a background task and append each returned order number to a local JSON order
 * list.
 */
using CommonLibrary.Categories;
using CommonLibrary.Tools;
using EasyPay.Enums;
using EasyPay.JsonModel;
using EasyPay.Model;
using Newtonsoft.Json;
using ZenveTor;
using RestSharp;
using DataFormat = RestSharp.DataFormat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using EasyPay.LySdk;
using Newtonsoft.Json.Linq;

namespace EasyPay
{
    /// <summary>
    /// Drives the inherited CurrentLoginStatus, User and Privileges members. The events that read
    /// them are raised by the base class.
    /// </summary>
    public class NationUserAccount : BaseUserAccount
    {
        #region 字段及属性
        /// <summary> 登录回调委托 </summary>
        public LyHelper.LYSDK_LOGIN_CALLBACK LOGIN_CALLBACK;
        /// <summary> 退出登录回调委托 </summary>
        public LyHelper.LYSDK_LOGOUT_CALLBACK LOGOUT_CALLBACK;

        /// <summary>
        /// Holds the user key of the current sign-in. That is the WeChat openid after a WeChat
        /// exchange, the Alipay userId taken from the redirect, or the server userId after a token
        /// login.
        /// </summary>
        private string userKey;

        /// <summary>
        /// Selects the authorization URL, the redirect-matching rule, the query key that is read
        /// from the redirect, and the profile request model used as a fallback. It is refreshed
        /// from GetLoginType before each web sign-in.
        /// </summary>
        protected Enums.LoginType LoginType = Enums.LoginType.Wechat;

        /// <summary>第三方登录的接口链接</summary>
        protected string LoginURL
        {
            get
            {
                // Any value other than Wechat falls through to the Alipay branch.
                if (LoginType == Enums.LoginType.Wechat)
                {
                    // The redirect address is passed through UrlEncode, which percent-encodes
                    // every byte, so it arrives as a single query value.
                    return string.Format("https://open.weixin.qq.com/connect/qrconnect?appid={0}&redirect_uri={1}&response_type=code&scope=snsapi_login&state=STATE#wechat_redirect", AccountConfig.WeChatLogin_WebURL_Arg_APPID, UrlEncode("https://www.payservice.example"));
                }
                else
                {
                    return string.Format("https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id={0}&scope=auth_user&redirect_uri={1}",
                    AccountConfig.ALILogin_WebURL_Arg_APPID,
                    UrlEncode("https://pay.payservice.example/appPay/api/authorize/callback/alipay"));
                }
            }
        }
        /// <summary>用户账户密钥</summary>
        protected string UserKey
        {
            get { return userKey; }
            set { userKey = value; }
        }

        private Window window;
        private WebBrowser webBrowser;
        /// <summary>
        /// Set as a side effect by the QR-code and payment requests. Purchase reads it right after
        /// GetPurchaseQRCode returns, to fill PurchaseOrder.
        /// </summary>
        private string OrderNo { get; set; }
        /// <summary>
        /// Token sent with the token login, the order history and the Alipay signing requests. It
        /// is replaced by SaveToken and cleared on logout.
        /// </summary>
        public string accessToken { get; set; }

        /// <summary>
        /// 帐户类型
        /// </summary>
        public override Enums.UserAccountType AccountType
        {
            get
            {
                return Enums.UserAccountType.Nation;
            }
        }
        #endregion
        /// <summary>请求客户端</summary>
        protected RestClient restClient = new RestClient()
        {
            Timeout = 30000
        };

        /// <summary>
        /// Loads the saved token so that GetUserInfoByToken can work without a fresh web sign-in.
        /// </summary>
        public NationUserAccount()
        {
            // Makes RestSharp treat a body that cannot be deserialized as a failed response
            // instead of silently leaving Data empty.
            restClient.FailOnDeserializationError = true;
            accessToken = LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("token");
            // In launcher mode the token in UserInfoConfig takes priority over the local store
            // value.
            if (LantanexPDFEnv.IsLantanexPDFLauncher)
            {
                accessToken = EasyPay.UserInfoConfig.Instance.token;
            }
            // The delegates are created once per account and passed to LYSDK_LidInit in
            // LYAutoLoginAsync.
            LOGIN_CALLBACK = new LyHelper.LYSDK_LOGIN_CALLBACK(LoginCallBack);
            LOGOUT_CALLBACK = new LyHelper.LYSDK_LOGOUT_CALLBACK(LogoutCallBack);
        }

        #region OAuth2登录授权服务器的微信接口
        /// <summary>
        /// Exchanges a WeChat authorization code for the openid and stores it in UserKey. It
        /// returns true only when the response carries a non-null openid.
        /// </summary>
        private bool GetWeChatUserKeyByCode(string code)
        {
            // AddParamToURL appends the values unencoded, so the code is sent exactly as it was
            // read from the redirect query.
            RestRequest request = new RestRequest(AddParamToURL("https://api.weixin.qq.com/sns/oauth2/access_token?grant_type=authorization_code"
                , new KeyValuePair<string, string>("appid", AccountConfig.WeChatLogin_WebURL_Arg_APPID)
                , new KeyValuePair<string, string>("secret", AccountConfig.WeChatLogin_AUTHURL_Arg_Secret)
                , new KeyValuePair<string, string>("code", code))
                );
            // The content type is forced to JSON before deserialization, so RestSharp uses its
            // JSON deserializer whatever type the server declares.
            request.OnBeforeDeserialization = (resp) =>
            {
                resp.ContentType = @"application/json";
            };
            WechatLoginJsonModel wechatLoginJsonModel = restClient.Get<WechatLoginJsonModel>(request).Data;
            // An empty or undeserializable response leaves Data null, which sets UserKey to null
            // and makes the method return false.
            UserKey = wechatLoginJsonModel?.openid;
            return UserKey != null;
        }
        #endregion

        #region 第三方账户登录流程
        /// <summary>
        /// Written by WebBrowser_Navigating when a callback address is seen, and read and cleared
        /// by ThirdPartLoginAsync after the dialog closes.
        /// </summary>
        private Uri redirectUlr;
        /// <summary>
        /// The dialog runs on the calling thread, so this must be called from the UI thread. Only
        /// the profile exchange after it runs on the thread pool.
        /// </summary>
        public override async Task<bool> ThirdPartLoginAsync()
        {
            #region 弹出WebBrowser窗口，导航到登录地址
            LoginType = GetLoginType();
            CurrentLoginStatus = Enums.LoginStatus.Loading;

            // Blocks until the dialog closes, either because the Navigating handler set
            // DialogResult or because the user closed the window.
            OpenLoginWeb(LoginURL);
            #endregion

            #region 获取用户标识
            //判断用户是否登录，读取UserKey

            return await Task.Run(() =>
            {
                // A null address means the window was closed before any navigation matched the
                // callback address.
                if (redirectUlr == null)
                {
                    CurrentLoginStatus = LoginStatus.Fail;
                    return false;
                }
                bool result = GetUserInfoByRedirectURL(redirectUlr);
                // Cleared so that a later sign-in cannot reuse the address from this one.
                redirectUlr = null;
                if (result)
                {
                    CurrentLoginStatus = LoginStatus.Suc;
                    // Notifies the window found by the name "LantanexPDF" that a login happened.
                    // Logout sends the matching "LoginOut" message.
                    EasyPay.Tool.WindowsApiHelper.SendMessagetToOherWindow("LantanexPDF", "Login");
                    return result;
                }
                else
                {
                    CurrentLoginStatus = LoginStatus.Fail;
                    return result;
                }
            });
            #endregion
        }

        /// <summary> 
        /// <para>根据token获取用户信息</para>
        /// <para>调用方式 : </para>
        /// <para>var result = await account.GetUserInfoByToken()</para>
        /// <para>result ? account.User : null</para>
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetUserInfoByToken()
        {
            // Returns false without a network call when no token is available. Any exception,
            // including a response whose body does not deserialize, is swallowed and also gives
            // false.
            return await Task.Run(() =>
            {
                try
                {
                    // The launcher's shared config is read again on every call, so a token saved
                    // by another process is picked up.
                    if (LantanexPDFEnv.IsLantanexPDFLauncher)
                    {
                        accessToken = EasyPay.UserInfoConfig.Instance.token;
                    }
                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        //有缓存的情况下使用缓存登录
                        LantanexJsonModel SimpleLantanexWrapModel = LantanexJsonModel.GetUserTokenLoginModel(accessToken);
                        RestRequest request = new RestRequest("https://pay.payservice.example/appPay/api/user/info/tokenLogin", Method.POST, DataFormat.Json);
                        request.AddJsonBody(SimpleLantanexWrapModel);
                        var response = restClient.Post(request).Content;
                        // An empty body deserializes to null, and reading succ then throws, which
                        // the catch below turns into false.
                        LantanexWrapUserInfoJsonModel lantanexWrapUserInfoJsonModel = JsonConvert.DeserializeObject<LantanexWrapUserInfoJsonModel>(response);
                        if (lantanexWrapUserInfoJsonModel.succ)
                        {
                            UserInfoJsonModel userInfo = lantanexWrapUserInfoJsonModel.data;
                            bool userIsVip = userInfo.isR;
                            string timeExpireTime = string.Empty;
                            DateTime timeExpire;
                            // The expiry is reformatted as year-month-day. A missing or unparsable
                            // value leaves ExpiredDate as an empty string.
                            if (DateTime.TryParse(userInfo.timeExpire, out timeExpire))
                            {
                                timeExpireTime = timeExpire.ToString("yyyy-MM-dd");
                            }
                            // After a token login the server userId becomes UserKey and UserName.
                            // The third-party path instead keeps the openid or Alipay id there.
                            UserKey = userInfo.userId;

                            // The display name is the falseName saved by the last third-party
                            // login, not a value from this response.
                            User = new UserInfo() { ExpiredDate = timeExpireTime, IsVIP = userIsVip, UserName = UserKey, ShowName = GetFalseUserName() };
                            if (userInfo.functions != null)
                            {
                                User.functions = userInfo.functions;
                            }

  
                            // The server may return a new token. SaveToken ignores a blank one, so
                            // the old token then stays in use.
                            SaveToken(userInfo.accessToken);

                            SetUserCache();
                            return true;
                        }
                        // When the token is rejected, the profile is requested again through the
                        // third-party endpoint with whatever UserKey the account currently holds.
                        if (LoginType == Enums.LoginType.Wechat)
                        {
                            SimpleLantanexWrapModel = LantanexJsonModel.GetWechatUserInfoModel(UserKey);
                        }
                        else
                        {
                            SimpleLantanexWrapModel = LantanexJsonModel.GetALIUserInfoModel(UserKey);
                        }

                        return GetUserInfo(SimpleLantanexWrapModel);
                    }
                    return false;

                }
                catch (Exception)
                {
                    return false;
                }
                

            });
        }

        /// <summary>
        /// 改变登录方式
        /// </summary>
        public override void ChangeLoginType()
        {
            // Points the already open login browser at the URL for the newly chosen login type. It
            // does nothing when no login window has been opened yet.
            LoginType = GetLoginType();
            if (webBrowser != null)
            {
                webBrowser.Navigate(LoginURL);
            }
        }




        /// <summary>
        /// Returns the dialog result: true when the Navigating handler saw the callback address,
        /// otherwise false or null after the window closes.
        /// </summary>
        private bool? OpenLoginWeb(string url)
        {
            // A new browser is created on every call and its handlers are attached here. The
            // Navigating handler detaches itself once a match closes the dialog.
            webBrowser = new WebBrowser();

            webBrowser.Navigating += WebBrowser_Navigating;
            webBrowser.Navigated += WebBrowser_Navigated;

            // A caller-supplied window receives the browser through the WindowExDp attached
            // property. Otherwise a fixed 480 by 560 window hosts it.
            if (CustomLoginWindow != null)
            {
                window = CustomLoginWindow;
                WindowExDp.SetWebBrowser(window, webBrowser);
            }
            else
            {
                window = new Window()
                {
                    Height = 560,
                    Width = 480,
                    ResizeMode = ResizeMode.NoResize,
                };
                window.Content = webBrowser;
            }
            // Requires Application.Current.MainWindow to exist, because the dialog is owned by and
            // centered on it.
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            webBrowser.Navigate(url);


            return window.ShowDialog();

        }


        #region 工具函数
        /// <summary>
        ///url中的特殊字符采用url转义，转为url能识别的纯字母，数字或符号来表示。
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string UrlEncode(string str)
        {
            // 数据源改为unicode字符短UTF-8字符串
            StringBuilder sb = new StringBuilder();
            // Encodes every UTF-8 byte, letters included, as a percent sign followed by lowercase
            // hex. For example "A:" becomes "%41%3a".
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < utf8Bytes.Length; i++)
            {
                sb.Append("%" + Convert.ToString(utf8Bytes[i], 16));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Native WinINet call, used below with a null handle when the Alipay callback address is
        /// reached.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// Decides whether a navigation target is the OAuth callback. WeChat matches on the
        /// callback host alone, while Alipay also requires the path to be exactly "/".
        /// </summary>
        private bool NavigationURLIsMatch(Uri url)
        {
            if (LoginType == Enums.LoginType.Wechat)
            {
                return url.OriginalString.Contains("https://www.payservice.example");
            }
            else
            {
                // Redirects from the Alipay authorization go to the server's callback path first.
                // Only the later navigation to the site root, which carries userId, counts as a
                // match.
                var isMatch = url.OriginalString.Contains("https://pay.payservice.example") && url.AbsolutePath == "/";
                if (isMatch)
                {
                    // Runs only when a match occurs, just before the dialog is closed.
                    InternetSetOption(IntPtr.Zero, 0x2A, IntPtr.Zero, 0);
                }
                return isMatch;
            }
        }

        /// <summary>
        /// 将参数添加到URL的后面
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="keyValues">要添加的参数</param>
        /// <returns></returns>
        protected string AddParamToURL(string URL, params KeyValuePair<string, string>[] keyValues)
        {
            // Appends each pair as "&key=value" without encoding, so URL must already contain a
            // query. For example ("a?x=1", ("code","c1")) gives "a?x=1&code=c1".
            StringBuilder sb = new StringBuilder();
            foreach (var v in keyValues)
            {
                sb.Append("&" + v.Key + "=" + v.Value);
            }
            return URL + sb.ToString();
        }
        #endregion

        #region 事件处理函数

        /// <summary>
        /// Script error dialogs are silenced again after each navigation, because each page load
        /// can bring new scripts.
        /// </summary>
        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            SuppressScriptErrors(webBrowser, true);
        }


        /// <summary>
        /// On the first matching navigation it saves the address and sets DialogResult, which
        /// closes the modal window. The handler is then removed so that later redirects do not fire
        /// it.
        /// </summary>
        private void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (NavigationURLIsMatch(e.Uri))
            {
                redirectUlr = e.Uri;
                // Setting DialogResult a second time on a closed dialog would throw, so it is set
                // only when it is still unset.
                if (!window.DialogResult.HasValue)
                {
                    window.DialogResult = true;
                    webBrowser.Navigating -= WebBrowser_Navigating;
                }
            }
        }
        /// <summary>
        /// Reaches the WebBrowser's private ActiveX field by reflection and sets its Silent
        /// property. If the field is absent or not yet created, the method returns without doing
        /// anything.
        /// </summary>
        public static void SuppressScriptErrors(WebBrowser browser, bool silent)
        {
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
                return;
            object objComWebBrowser = fiComWebBrowser.GetValue(browser);
            if (objComWebBrowser == null)
                return;
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { silent });

        }
        #endregion
        /// <summary>
        /// A response passes when the status is 200 with no transport exception and a deserialized
        /// body. If T has a succ property, that value must also read as true; types without succ
        /// pass on those checks alone.
        /// </summary>
        public bool IsResultOK<T>(IRestResponse<T> restResponse)
        {
            if (restResponse.StatusCode == System.Net.HttpStatusCode.OK && restResponse.ErrorException == null && restResponse.Data != null)
            {
                PropertyInfo Property = typeof(T).GetProperty("succ");
                if (Property != null)
                {
                    bool result;
                    if (bool.TryParse(Property.GetValue(restResponse.Data).ToString(), out result) && result)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            return false;
        }
        #endregion
        #region 获取会员订阅信息
        /// <summary>获取当前产品（包名）的全部可购买产品功能</summary>
        public override Task<bool> GetAllPrivilegeItem()
        {
            // A null id list asks the server for every purchasable item of the current package.
            return GetAllPrivilegeItem(null);
        }

        /// <summary>获取指定可购买产品功能</summary>
        /// <returns>获取是否成功</returns>
        public override Task<bool> GetAllPrivilegeItem(string[] priceIds)
        {
            // Status goes to Loading and then ends at Suc or Fail. Privileges is replaced only on
            // success, so a failed call keeps the previous list.
            return Task.Run(() =>
            {
                CurrentLPrivilegeStatus = PrivilegeStatus.Loading;
                LantanexJsonModel lantanexJsonModel = LantanexJsonModel.GetPriceItemModel(priceIds);
                RestRequest request = new RestRequest("https://pay.payservice.example/appPay/api/pay/price/getPrice", Method.POST, DataFormat.Json);
                request.AddJsonBody(lantanexJsonModel);
                IRestResponse<LantanexWrapPrivilegeJsonModel> restResponse = restClient.Post<LantanexWrapPrivilegeJsonModel>(request);
                if (IsResultOK(restResponse))
                {
                    // Price holds the text form and DigitalPrice the number. VIPType takes the
                    // server's buyCount.
                    this.Privileges = restResponse.Data.data.Select((LantanexPrivilegeJsonModel v) => new PrivilegeItem()
                    {
                        Key = v.functionId,
                        Price = v.price.ToString(),
                        DigitalPrice = v.price,
                        Title = v.subject,
                        VIPType = v.buyCount
                    })
                    .OrderBy(v => v)
                    .ToArray();


                    CurrentLPrivilegeStatus = PrivilegeStatus.Suc;
                    return true;
                }
                CurrentLPrivilegeStatus = PrivilegeStatus.Fail;
                return false;
            });
        }
        #endregion

        #region 开始获取订单二维码，并返回二维码连接
        /// <summary>
        /// 开始购买
        /// </summary>
        /// <param name="privilege"></param>
        /// <returns>支付转态信息</returns>
        public override Task<PayResult> Purchase(Model.PrivilegeItem privilegeItem)
        {
            // The payment channel comes from the base class's GetPayType, not from LoginType.
            Enums.LoginType payType = GetPayType();
            return Purchase(privilegeItem, payType);
        }

        /// <summary>
        /// The item is deep-copied first, so changes the caller makes while the request runs do not
        /// alter the amount or title that are sent. An empty QR string marks failure, and ErrorMsg
        /// carries the server message when there is one.
        /// </summary>
        private Task<PayResult> Purchase(Model.PrivilegeItem privilegeItem, Enums.LoginType payType)
        {
            var privilege = CommonLibrary.Tools.Utils.DeepClone(privilegeItem);
            return Task.Run(() =>
            {
                string str = GetPurchaseQRCode(privilege, payType, out string ErrorMsg);
                if (string.IsNullOrEmpty(str))
                {
                    return new PayResult() { IsSuccess = false, UserAccountType = this.AccountType, PayAmount = privilege.DigitalPrice, ErrorMsg = ErrorMsg };
                }
                else
                {
                    return new PayResult() { IsSuccess = true, UserAccountType = this.AccountType, SuccessMessage = str, PurchaseOrder = OrderNo, PayAmount = privilege.DigitalPrice, ErrorMsg = ErrorMsg };
                }
            });
        }

        /// <summary>
        /// Appends an order number with the current time to the local order file. Blank numbers are
        /// ignored, and a load failure is reported instead of saved, leaving the file untouched.
        /// </summary>
        public void AddOrder(string purchaseOrder)
        {
            if (string.IsNullOrWhiteSpace(purchaseOrder))
            {
                return;
            }
            LocalStorageOrderModel localStorageOrderModel = new LocalStorageOrderModel();
            (bool success, string msg) = JsonConfig.LoadConfig(ref localStorageOrderModel, null);
            if (success)
            {
                var now = DateTime.Now;
                localStorageOrderModel.UpLoadTime = now;
                // An order file that has never held orders deserializes with a null list, so the
                // list is created before the first add.
                if (localStorageOrderModel.OrderInfo == null)
                {
                    localStorageOrderModel.OrderInfo = new List<OrderInfo>();
                }
                localStorageOrderModel.OrderInfo.Add(new OrderInfo() { CreationTime = now, OrderNo = purchaseOrder });
                JsonConfig.SaveConfig(localStorageOrderModel, null, true);
            }
            else
            {
                ZenveTorManager.TrackCustomEventReport("查询会员订单", "新增订单", "", "失败", msg);
            }

        }

        /// <summary>
        /// Returns only the QR or payment string without building a PayResult. The item passed in
        /// is the one sent.
        /// </summary>
        public override Task<string> CreatCodeStr(PrivilegeItem privilegeItem, LoginType payType)
        {
            CommonLibrary.Tools.Utils.DeepClone(privilegeItem);
            return Task.Run(() =>
            {
                return GetPurchaseQRCode(privilegeItem, payType, out string ErrorMsg);
            });
        }

        /// <summary>
        /// Stores a non-blank token in memory, in the local store under "token", and in launcher
        /// mode in the shared UserInfoConfig too. A blank value leaves all three unchanged.
        /// </summary>
        protected void SaveToken(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (value != accessToken)
                {
                    accessToken = value;
                }
                LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("token", value);
                if (LantanexPDFEnv.IsLantanexPDFLauncher)
                {
                    EasyPay.UserInfoConfig.Instance.token = value;
                    EasyPay.UserInfoConfig.SaveConfig();
                }
            }
        }

        /// <summary>
        /// Posts the given login model to the third-party login endpoint and, on succ, rebuilds
        /// User, stores the returned token, saves the userId as the display name and refreshes the
        /// user cache. Failures and exceptions are reported through ZenveTorManager and return
        /// false.
        /// </summary>
        protected bool GetUserInfo(LantanexJsonModel lantanexJsonModel)
        {
            try
            {
                RestRequest request = new RestRequest("https://pay.payservice.example/appPay/api/user/info/threePartiesLogin", Method.POST, DataFormat.Json);
                request.AddJsonBody(lantanexJsonModel);
                var response = restClient.Post(request);
                LantanexWrapUserInfoJsonModel lantanexWrapUserInfoJsonModel = JsonConvert.DeserializeObject<LantanexWrapUserInfoJsonModel>(response.Content);
                if (lantanexWrapUserInfoJsonModel.succ)
                {
                    UserInfoJsonModel userInfo = lantanexWrapUserInfoJsonModel.data;
                    string userFalseNameOrPhone = userInfo.userId;
                    bool userIsVip = userInfo.isR;
                    string timeExpireTime = string.Empty;
                    DateTime timeExpire;
                    if (DateTime.TryParse(userInfo.timeExpire, out timeExpire))
                    {
                        timeExpireTime = timeExpire.ToString("yyyy-MM-dd");
                    }
                    // UserName keeps the third-party UserKey here, while ShowName shows the server
                    // userId. After a token login both refer to the server userId.
                    User = new UserInfo() { ExpiredDate = timeExpireTime, IsVIP = userIsVip, UserName = UserKey, ShowName = userFalseNameOrPhone };

 
                    SaveToken(userInfo.accessToken);

                    // Saving the userId lets a later token login, which does not set ShowName from
                    // the response, show the same name.
                    SaveFalseUserName(userInfo.userId);
                    SetUserCache();
                    return true;
                }
                ZenveTorManager.TrackCustomEventReport("获取用户信息", "获取用户信息", "", "失败", response.Content);
                return false;
            }
            catch (Exception e)
            {
                ZenveTorManager.TrackCustomEventReport("获取用户信息", "获取用户信息", "", "异常", e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Reads the saved display name from the local store. In launcher mode the shared config's
        /// value replaces it.
        /// </summary>
        private string GetFalseUserName()
        {
            string str = string.Empty;

            str = LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("falseName");
            if (LantanexPDFEnv.IsLantanexPDFLauncher)
            {
                str = EasyPay.UserInfoConfig.Instance.falseName;
            }

            return str;
        }

        /// <summary>
        /// Saves the name in both places in launcher mode and always in the local store, so
        /// GetFalseUserName finds it in either mode.
        /// </summary>
        private void SaveFalseUserName(string falseUserName)
        {
            if (LantanexPDFEnv.IsLantanexPDFLauncher)
            {
                EasyPay.UserInfoConfig.Instance.falseName = falseUserName;
                EasyPay.UserInfoConfig.SaveConfig();
            }
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("falseName", falseUserName);
        }

        /// <summary>
        /// Returns the payment link or QR string, or an empty string on failure. In both branches
        /// it also sets OrderNo and records that order locally.
        /// </summary>
        protected string GetPurchaseQRCode(Model.PrivilegeItem privilegeItem, Enums.LoginType payType, out string ErrorMsg)
        {
            ErrorMsg = "";
            DirectoryInfo Root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The attach text is the first launch time, a dash, and the last write time of the
            // application directory as "yyyy-MM-dd HH:mm:ss". It is sent as attach for WeChat and
            // as body for Alipay.
            string strAttach = UserAccountHelper.FirstLaunchTime + "-" + Root.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
            // In LY mode the order is created through CreatePaymentUrl with the SDK user id and
            // token, not with the account's User.
            if (UserAccountHelper.IsEvritraLYMode)
            {
                RestRequest paymentRequest = new RestRequest(AccountConfig.CreatePaymentUrl, Method.POST, DataFormat.Json);
                CreatePaymentModel createPaymentModel = new CreatePaymentModel()
                {
                    userId = LyUserInfo.Instance.EvritraID,
                    token = LyUserInfo.Instance.Token,
                    functionId = privilegeItem.Key,
                    packageName = AccountConfig.Lantanex_AUTH_PackageName,
                    partnerOrder = DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999).ToString(),
                    productName = privilegeItem.Title + "-" + AccountConfig.Lantanex_ChannelName,
                    productDesc = privilegeItem.Title + "-" + AccountConfig.Lantanex_ChannelName,
                    vipLength = privilegeItem.VIPType.GetValueOrDefault(),
                    price = privilegeItem.DigitalPrice,
                    prices = privilegeItem.DigitalPrice.ToString(),
                    installDate = strAttach,
                    ver = AccountConfig.Lantanex_AUTH_PackageVersionCode
                };
                paymentRequest.AddJsonBody(createPaymentModel);

                var paymentResponse = restClient.Post<HttpPurchaseMessageModel>(paymentRequest);

                // IsSuccessful checks only the transport and status. A missing data object makes
                // both returned values null, and null still reads as failure in Purchase.
                if (paymentResponse.IsSuccessful)
                {
                    try
                    {
                        OrderNo = paymentResponse.Data.data?.tradeNo;
                        AddOrder(OrderNo);
                        return paymentResponse.Data.data?.tradeUrl;
                    }
                    catch (Exception e2)
                    {
                        return "";
                    }
                }
                else
                {
                    // On an HTTP failure the server's msg is passed back when the body could be
                    // deserialized, otherwise an empty message.
                    ErrorMsg = paymentResponse.Data?.msg ?? "";
                    return "";
                }
            }            
            else
            { 
                // Items with this one key value are ordered through GetProudctFunctionCode, which
                // sends a functions list with the request.
                if (privilegeItem.Key == "0461")
                {
                    return GetProudctFunctionCode(privilegeItem, payType);
                }
                else
                {

                    // VIPType.Value throws when VIPType is null, and this branch has no catch, so
                    // the exception reaches the task Purchase started.
                    LantanexJsonModel lantanexJsonModelForQRCode = LantanexJsonModel.GetPayQRCodeModel(User.UserName, privilegeItem.DigitalPrice.ToString(),
                privilegeItem.Title + "-" + AccountConfig.Lantanex_ChannelName, privilegeItem.VIPType.Value);
                    string url = string.Empty;
                    if (payType == Enums.LoginType.Wechat)
                    {
                        lantanexJsonModelForQRCode.attach = strAttach;
                        url = @"https://pay.payservice.example/appPay/api/weixin/order/getQrCode";
                    }
                    else
                    {
                        lantanexJsonModelForQRCode.body = strAttach;
                        url = @"https://pay.payservice.example/appPay/api/alipay/order/getQrCode";
                    }
                    RestRequest restRequest = new RestRequest(url, Method.POST, DataFormat.Json);
                    restRequest.AddJsonBody(lantanexJsonModelForQRCode);
                    var restResponse = restClient.Post<LantanexWrapPurchaseJsonModel>(restRequest);
                    if (IsResultOK(restResponse))
                    {
                        if (payType == Enums.LoginType.Wechat)
                        {
                            // WeChat returns the order number in the typed outTradeId. For Alipay
                            // it is read from the raw JSON at data.out_trade_no.
                            OrderNo = restResponse.Data.data.outTradeId;
                        }
                        else
                        {
                            JObject jo = JObject.Parse(restResponse.Content);
                            OrderNo = jo["data"]["out_trade_no"].ToString();
                        }
                        AddOrder(OrderNo);
                        // The QR content comes from code_url when present, otherwise from qr_code.
                        if (restResponse.Data.data.code_url == null)
                        {
                            return restResponse.Data.data.qr_code;
                        }
                        else
                        {
                            return restResponse.Data.data.code_url;
                        }
                    }
                    else
                    {
                        ErrorMsg = restResponse.Data?.msg ?? "";
                        return "";
                    }
                }

            }

        }

        /// <summary>
        /// 支付宝免密支付获取链接
        /// </summary>
        /// <returns></returns>
        public string GetAlipayDirectSigningPlayCode(AlipaySigningConfigModel configModel)
        {
            // Uses the default account's user name rather than this instance's User, together with
            // this instance's token. The server's outTradeNo is recorded as an order before the
            // signing link is returned.
            AlipayDirectSigningModel alipayDirectSigningModel = AlipayDirectSigningModel.GetAlipayDirectSigningModel(UserAccountHelper.DefaultAccount.User.UserName, accessToken, UserAccountHelper.FirstLaunchTime, configModel);
            RestRequest restRequest = new RestRequest("https://pay.payservice.example/appPay/api/alipay/order/pageSign", Method.POST, DataFormat.Json);
            restRequest.AddJsonBody(alipayDirectSigningModel);
            var restResponse = restClient.Post<AlipaySigningJsonModel>(restRequest);
            if (IsResultOK(restResponse))
            {
                AddOrder(restResponse.Data.data.outTradeNo);
                return restResponse.Data.data.signOrQrCode;
            }
            return string.Empty;
        }

        /// <summary>
        /// 支付宝签订获取二维码
        /// </summary>
        /// <returns></returns>
        public string GetAlipaySigningCode(AlipaySigningConfigModel configModel)
        {
            // Same request shape as the direct-signing call, but against the endpoint that creates
            // a first payment together with the signing. It returns the QR or link, or an empty
            // string.
            AlipaySigningModel alipaySigningModel = AlipaySigningModel.GetAlipaySigningModel(UserAccountHelper.DefaultAccount.User.UserName, accessToken, UserAccountHelper.FirstLaunchTime, configModel);
            RestRequest restRequest = new RestRequest("https://pay.payservice.example/appPay/api/alipay/order/generateSignOfFirstPay", Method.POST, DataFormat.Json);
            restRequest.AddJsonBody(alipaySigningModel);
            var restResponse = restClient.Post<AlipaySigningJsonModel>(restRequest);
            if (IsResultOK(restResponse))
            {
                AddOrder(restResponse.Data.data.outTradeNo);
                return restResponse.Data.data.signOrQrCode;
            }
            return string.Empty;
        }

        /// <summary>
        /// 支付宝签约状态查询
        /// </summary>
        /// <returns></returns>
        public bool GetSigningStatusQuery()
        {
            // Returns true only when the request passes IsResultOK and the reported status equals
            // 2. Any other status or a failed request gives false.
            SigningStatusQueryModel alipayDirectSigningModel = SigningStatusQueryModel.GetSigningStatusQueryModel(UserAccountHelper.DefaultAccount.User.UserName, accessToken);
            RestRequest restRequest = new RestRequest("https://pay.payservice.example/appPay/api/alipay/order/querySingStatus", Method.POST, DataFormat.Json);
            restRequest.AddJsonBody(alipayDirectSigningModel);
            var restResponse = restClient.Post<SigningStatusQueryJsonModel>(restRequest);
            if (IsResultOK(restResponse))
            {
                if (restResponse.Data.data.status.Equals(2))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Builds the usual QR request with a count of 1, turns it into a dictionary and adds a
        /// one-element functions list with the item key, "times", the item's VIPType and its price.
        /// Any exception, including a null map from ObjectToMap, gives an empty string.
        /// </summary>
        public string GetProudctFunctionCode(Model.PrivilegeItem privilegeItem, Enums.LoginType payType)
        {
            try
            {
                DirectoryInfo Root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                string strAttach = UserAccountHelper.FirstLaunchTime + "-" + Root.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
                LantanexJsonModel lantanexJsonModelForQRCode = LantanexJsonModel.GetPayQRCodeModel(User.UserName, privilegeItem.DigitalPrice.ToString(),
                privilegeItem.Title + "-" + AccountConfig.Lantanex_ChannelName, 1);
                string url = string.Empty;
                if (payType == Enums.LoginType.Wechat)
                {
                    lantanexJsonModelForQRCode.attach = strAttach;
                    url = @"https://pay.payservice.example/appPay/api/weixin/order/getQrCode";
                }
                else
                {
                    lantanexJsonModelForQRCode.body = strAttach;
                    url = @"https://pay.payservice.example/appPay/api/alipay/order/getQrCode";
                }
                Dictionary<string, object> Map = ObjectToMap(lantanexJsonModelForQRCode);
                Dictionary<string, string> Function = new Dictionary<string, string>();
                Function.Add("functionId", privilegeItem.Key);
                Function.Add("purchasingType", "times");
                // VIPType is nullable, so a missing value is sent as an empty string.
                Function.Add("buyCount", privilegeItem.VIPType.ToString());
                Function.Add("price", privilegeItem.DigitalPrice.ToString());
                Dictionary<string, string>[] Functions = { Function };
                Map.Add("functions", Functions);


                RestRequest restRequest = new RestRequest(url, Method.POST, DataFormat.Json);
                restRequest.AddJsonBody(Map);

                var restResponse = restClient.Post<LantanexWrapPurchaseJsonModel>(restRequest);
                if (IsResultOK(restResponse))
                {
                    if (payType == Enums.LoginType.Wechat)
                    {
                        OrderNo = restResponse.Data.data.outTradeId;
                    }
                    else
                    {
                        JObject jo = JObject.Parse(restResponse.Content);
                        OrderNo = jo["data"]["out_trade_no"].ToString();
                    }
                    AddOrder(OrderNo);
                    // Unlike GetPurchaseQRCode, this tests code_url first, with the same outcome:
                    // code_url when set, otherwise qr_code.
                    if (restResponse.Data.data.code_url != null)
                    {
                        return restResponse.Data.data.code_url;
                    }
                    else
                    {
                        return restResponse.Data.data.qr_code;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception e)
            {

                return "";
            }

        }

        //  将参数为对象转换map
        public static Dictionary<string, object> ObjectToMap(object obj, bool isIgnoreNull = false)
        {
            // Collects public instance properties with public getters into a name-to-value
            // dictionary, skipping null values when isIgnoreNull is set. Fields are not included,
            // and any exception returns null.
            try
            {

                var map = new Dictionary<string, object>();
                //指定要获取的属性内容 BindingFlags(指定执行搜索时将考虑的绑定和访问的标志)
                var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (var property in properties)
                {
                    //property.Name 属性名称
                    MethodInfo mi = property.GetGetMethod();
                    if (mi != null && mi.IsPublic)
                    {
                        //mi.Invoke(obj, new object[] { }) 调用属性 method.invoke 执行此方法
                        if (mi.Invoke(obj, new object[] { }) != null || !isIgnoreNull)
                        {
                            map.Add(property.Name, mi.Invoke(obj, new object[] { }));
                        }

                    }
                }

                return map;
            }
            catch (Exception e)
            {
                return null;
            }

        }

        /// <summary>
        /// 从返回的网页URL中获取登录用户的唯一键（微信的OpenID，支付宝UserID）
        /// </summary>
        /// <param name="URL">返回的URL</param>
        /// <returns></returns>
        protected bool GetUserInfoByRedirectURL(Uri URL)
        {
            // For WeChat the code in the query is exchanged for an openid first. Alipay redirects
            // already carry userId, which becomes UserKey directly. Both then load the profile
            // through GetUserInfo.
            if (LoginType == Enums.LoginType.Wechat)
            {
                string code = Get3rdUserPrimaryKeyValueByName(URL, "code");
                if (code != null && GetWeChatUserKeyByCode(code))
                {
                    LantanexJsonModel lantanexJsonModelForUserInfo = LantanexJsonModel.GetWechatUserInfoModel(UserKey);
                    return GetUserInfo(lantanexJsonModelForUserInfo);
                }

                return false;
            }
            else
            {
                UserKey = Get3rdUserPrimaryKeyValueByName(URL, "userId");
                if (UserKey != null)
                {
                    LantanexJsonModel lantanexJsonModelForUserInfo = LantanexJsonModel.GetALIUserInfoModel(UserKey);
                    return GetUserInfo(lantanexJsonModelForUserInfo);
                }
                return false;
            }
        }

        /// <summary>
        /// 从URL中获取query中指定参数的值
        /// </summary>
        /// <param name="URL">跳转的URL</param>
        /// <returns></returns>
        protected string Get3rdUserPrimaryKeyValueByName(Uri URL, string PrimayKeyName)
        {
            // Finds the first "name=value" pair whose name matches case-insensitively and returns
            // the value without URL decoding. For "?code=A1&state=S", "code" gives "A1"; a pair
            // such as "a=b=c" splits into three parts and is skipped.
            string keyValuePair = URL.Query.Replace(@"?", "").Split('&').FirstOrDefault((string v) =>
            {
                if (!string.IsNullOrWhiteSpace(v))
                {
                    string[] strArr = v.Split('=');
                    if (strArr.Length == 2 && strArr[0].Equals(PrimayKeyName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            });
            if (keyValuePair == null) return null;
            return keyValuePair.Split('=')[1];
        }
        #endregion

        /// <summary>用户账户退出登录</summary>
        public override bool UserLogoutAsync()
        {
            // Clears the token, display name and cached user in the local store and in memory and
            // sets the status to Fail. The method runs synchronously and returns true when it
            // completes.
            accessToken = null;
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("token", "");
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("falseName", "");
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("UserInfo", null);
            accessToken = null;
            userKey = null;
            User = null;
            CurrentLoginStatus = LoginStatus.Fail;
            // The launcher config is reloaded first so that the check sees the latest file. The
            // other window is told about the logout only when stored user info existed.
            if (LantanexPDFEnv.IsLantanexPDFLauncher)
            {
                EasyPay.UserInfoConfig.Reload();
                if (!string.IsNullOrEmpty(EasyPay.UserInfoConfig.Instance.userInfo))
                {
                    EasyPay.UserInfoConfig.Instance.userInfo = null;
                    EasyPay.UserInfoConfig.Instance.token = null;
                    EasyPay.UserInfoConfig.Instance.falseName = null;
                    EasyPay.UserInfoConfig.SaveConfig();
                    EasyPay.UserInfoConfig.Reload();
                    EasyPay.Tool.WindowsApiHelper.SendMessagetToOherWindow("LantanexPDF", "LoginOut");
                }
            }
            // On the LY platform the SDK session and the shared LyUserInfo are cleared as well.
            if (UserAccountHelper.CurrentPlatform == CommonLibrary.Enums.DataServicesPlatform.Evritra_LY)
            {
                LyHelper.LYSDK_LidLogout();
                LyUserInfo.Instance.Clear();
            }
            return true;
        }

        #region 自动登录

        /// <summary>
        /// 三方平台自动登录
        /// </summary>
        /// <param name="useCache"></param>
        /// <returns></returns>
        public async override Task<bool> ThirdPartAutoLoginAsync(bool useCache = true)
        {

            // A cached user updated less than 7 days ago is used without a request. For example,
            // 6.5 days passes and exactly 7.0 does not. useCache set to false always goes to the
            // token login.
            UserInfo u = GetUserCache();
            if (u != null && (DateTime.Now - u.UpdateDate).TotalDays < 7
                && useCache)
            {
                User = u;
                // The status is set to Loading before Suc, so the cache path goes through the same
                // states as the network path.
                CurrentLoginStatus = Enums.LoginStatus.Loading;
                CurrentLoginStatus = Enums.LoginStatus.Suc;
                return true;
            }
            else
            {
                CurrentLoginStatus = Enums.LoginStatus.Loading;
                var IsSucGetUserInfo = await GetUserInfoByToken();
                if (IsSucGetUserInfo)
                {
                    CurrentLoginStatus = Enums.LoginStatus.Suc;
                }
                else
                {
                    CurrentLoginStatus = Enums.LoginStatus.Fail;
                }
                return IsSucGetUserInfo;
            }
        }

        #region 乐易主连

        /// <summary>
        /// 乐易主连自动登录
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false)
        {
            // Starts the LY SDK on every call, then tries in order a cached permanent VIP, the SDK
            // token and its EvritraID lookup, and finally a cached VIP when the SDK has no token.
            // Any failure or exception returns false.
            try
            {
                #region 使用的平台是乐易版时，使用乐易登录方案
                int initReult = LyHelper.LYSDK_LidInit(JsonConvert.SerializeObject(new LoginParamJsonModel()),
                    LOGIN_CALLBACK, LOGOUT_CALLBACK);
                //使用缓存登录

                UserInfo u = null;
                if (useCache)
                {
                    u = GetUserCache();
                }

                // This first cache shortcut needs a cache no older than 7 days and a user who is
                // both VIP and permanent VIP. The later fallback needs only VIP.
                if (u != null && (DateTime.Now - u.UpdateDate).TotalDays <= 7 && u.IsVIP && u.IsForeverVIP)
                {
                    CurrentLoginStatus = Enums.LoginStatus.Loading;
                    User = u;
                    LyUserInfo.Instance.EvritraID = u.UserName;
                    CurrentLoginStatus = Enums.LoginStatus.Suc;
                    // The profile is refreshed through the token login, but its result is ignored
                    // and the cached sign-in still returns true.
                    await GetUserInfo();
                    return true;
                }
                if (NetWorkHelp.IsConnectInternet())
                {
                    //有网络状态下
                    if (initReult == (int)LyHelper.LYErrorCode.RESULTCODE_SUCCESS)
                    {
                        //首次调用登录，如失败请根据错误返回值重试或者反馈给乐易
                        //获取当前用户登录信息，包含用户UserId及用户Token信息，如用户未登录，将会走登录流程
                        StringBuilder stringBuilder = new StringBuilder(1024);
                        // The SDK writes its login status JSON into a buffer of 1024 characters.
                        // That JSON provides the token and the login flag.
                        LyHelper.LYSDK_LidGetLoginStatus(stringBuilder, 1024);
                        LoginContentJsonModel loginContentJsonModel = JsonConvert.DeserializeObject<LoginContentJsonModel>(stringBuilder.ToString());
                        LyUserInfo.Instance.Token = loginContentJsonModel.LoginInfo.Token;
                        // The SDK's login window is shown only for a login the user started, and
                        // only when the SDK reports no current login.
                        if (!loginContentJsonModel.LoginInfo.LoginStatus && !isAutoLogin)
                        {
                            LyHelper.LYSDK_LidLogin(new WindowInteropHelper(Application.Current?.MainWindow).Handle);
                        }
                        // The SDK may report a missing token as the literal text "null", so that
                        // value is treated like an empty one.
                        if (!string.IsNullOrEmpty(LyUserInfo.Instance.Token) && LyUserInfo.Instance.Token != "null")
                        {
                            RestClient restClient = new RestClient();
                            restClient.Timeout = 30000;
                            //先获取乐易Id
                            RestRequest restRequest = new RestRequest(LyHelper.GetEvritraIDUrl, Method.POST, DataFormat.Json);
                            restRequest.AddHeader("token", LyUserInfo.Instance.Token);
                            restRequest.AddHeader("realm", LyHelper.EvritraRealm);
                            BaseModel baseModel = new BaseModel();
                            // The sign is computed over the model's other fields, which are
                            // serialized into a sorted dictionary before sign is assigned.
                            var signDataDictionary = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(JsonConvert.SerializeObject(baseModel));
                            baseModel.sign = TorlaVexZip.LySdk.ApiSign.SignGenereate.CreateRequestMySign(signDataDictionary);
                            restRequest.AddJsonBody(baseModel);
                            IRestResponse<LySdk.HttpMessageModel> evritraIDResponse =
                                restClient.Post<LySdk.HttpMessageModel>(restRequest);
                            if (evritraIDResponse.IsSuccessful)
                            {
                                LyUserInfo.Instance.EvritraID = evritraIDResponse.Data.data;
                                // With the EvritraID known, the profile is loaded through the
                                // third-party endpoint and the login status is updated.
                                return await GetUserInfo(true);
                            }
                        }
                        else
                        {
                            // When useCache is false, u is still null here, so this fallback never
                            // applies.
                            if (useCache)
                            {
                                u = GetUserCache();
                            }
                            if (u != null && (DateTime.Now - u.UpdateDate).TotalDays <= 7 && u.IsVIP)
                            {
                                CurrentLoginStatus = Enums.LoginStatus.Loading;
                                User = u;
                                LyUserInfo.Instance.EvritraID = u.UserName;
                                CurrentLoginStatus = Enums.LoginStatus.Suc;
                                await GetUserInfo();


                                return true;
                            }
                        }
                    }
                    else
                    {
                        //网络正常，SDK初始化失败
                        if (!isAutoLogin)
                        {
                            //非自动登录才会报错提示
                            //7005服务器后台认证异常
                            if (initReult == (int)LyHelper.LYErrorCode.ERROR_AUTHORIZEFAILED)
                            {
                                // The dialog appears only for the authorization failure code.
                                // Other failures are only reported.
                                MessageBox.Show("后台认证失败\r\n请检查以下情况后重启软件再次尝试: \r\n\r\n1.检查系统日期是否准确，如不正确请同步时间。\r\n" +
                                                "2.检查电脑是否开启VPN，如果有使用请先断开VPN加速器。\r\n\r\n如尝试以上方法后都未解决，请点击上方扫码联系公众号客服");
                            }
                            ZenveTorManager.ReportLoginTrack("LYSDKLogin", "Error", initReult.ToString(), "");
                        }
                    }

                }

                return false;
            }
            catch (Exception e)
            {
                return false;
            }

            #endregion
        }
        #endregion

        public async override Task<bool> GetUserInfo()
        {
            return await GetUserInfoByToken();
        }

        #region 获取用户登陆信息用于登录

        /// <summary>
        /// With an EvritraID the profile is loaded through the third-party endpoint using platform
        /// "LX"; without one, through the saved token. The login status changes only when
        /// ChangeLoginStatus is true.
        /// </summary>
        public override Task<bool> GetUserInfo(bool ChangeLoginStatus)
        {
            var task = Task.Run(async () =>
            {
                bool userInfoLoadStatus = false;
                if (!string.IsNullOrEmpty(LyUserInfo.Instance.EvritraID))
                {
                    LantanexJsonModel lantanexJsonModel = new LantanexJsonModel()
                    {
                        openId = LyUserInfo.Instance.EvritraID,
                        loginPlatform = "LX"

                    };
                    userInfoLoadStatus = GetUserInfo(lantanexJsonModel);
                }
                else
                {
                    userInfoLoadStatus = await GetUserInfoByToken();
                }

                if (ChangeLoginStatus)
                {
                    if (userInfoLoadStatus)
                    {
                        CurrentLoginStatus = Enums.LoginStatus.Loading;
                        CurrentLoginStatus = Enums.LoginStatus.Suc;
                    }
                    else
                    {
                        CurrentLoginStatus = Enums.LoginStatus.Fail;
                    }
                }
                return userInfoLoadStatus;
            });
            // The task is passed to CommonCategory.LogException before it is returned to the
            // caller.
            CommonCategory.LogException(task);
            return task;
        }

        #endregion

        #region 乐易相关回调
        /// <summary>
        /// Maps an SDK result code to an analytics message. Unrecognised codes are sent as unknown,
        /// and any exception from sending is swallowed.
        /// </summary>
        private void ReportLYLoginStatus(int result)
        {
            try
            {
                switch (result)
                {
                    case (int)LyHelper.LYErrorCode.ERROR_CODE_ALREADY_INIT:
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint($"乐易账号登录失败：result = {result}, reason = is already login");
                        break;
                    case (int)LyHelper.LYErrorCode.ERROR_CODE_NOT_INIT:
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint($"乐易账号登录失败：result = {result}, reason = is already init");
                        break;
                    case (int)LyHelper.LYErrorCode.RESULTCODE_SUCCESS:
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint($"乐易账号登录成功 : result = {result}");
                        break;
                    case (int)LyHelper.LYErrorCode.ERROR_AUTHORIZEFAILED:
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint($"乐易账号登录失败：result = {result}, reason = authorize failed");
                        break;
                    default:
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint($"乐易账号登录失败：result = {result}, reason = unknown");
                        break;
                }

            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Called by the SDK with login JSON, from which only the token is kept for the EvritraID
        /// lookup and for LY payments.
        /// </summary>
        private void LoginCallBack(StringBuilder stringBuilder)
        {
            Console.WriteLine(stringBuilder.ToString());
            LoginContentJsonModel loginContentJsonModel = JsonConvert.DeserializeObject<LoginContentJsonModel>(stringBuilder.ToString());
            LyUserInfo.Instance.Token = loginContentJsonModel.LoginInfo.Token;
        }

        private void LogoutCallBack(int errorCode)
        {
            
        }
        #endregion

        #endregion

        #region 获取历史订阅中未过期的订单

        /// <summary>
        /// Runs the order history query on the thread pool.
        /// </summary>
        public async Task<(bool, List<OrderModel>)> GetHistoricalOrders()
        {
            return await Task.Run(QueryHistoricalOrders);
        }

        /// <summary>
        /// Returns true with the list only when the request passes and at least one order comes
        /// back. An empty or missing list gives false and null without any report.
        /// </summary>
        private (bool, List<OrderModel>) QueryHistoricalOrders()
        {
            try
            {
                LantanexJsonModel SimpleLantanexWrapModel = LantanexJsonModel.GetUserTokenLoginModel(accessToken);
                RestRequest request = new RestRequest("https://pay.payservice.example/appPay/api/user/info/getUserOrders", Method.POST, DataFormat.Json);
                request.AddJsonBody(SimpleLantanexWrapModel);
                IRestResponse<UserOrdersModel> response = restClient.Post<UserOrdersModel>(request);
                if (IsResultOK(response))
                {

                    if (response.Data.data?.Count > 0)
                    {
                        return (true, response.Data.data);
                    }

                    return (false, null);
                }

                // Request failures report the response body. Exceptions below are reported both as
                // an event and through ReportException.
                ZenveTorManager.TrackCustomEventReport("查询会员订单", "查询历史订单", "", "失败", response.Content);
                return (false, null);
            }
            catch (Exception e)
            {

                ZenveTorManager.TrackCustomEventReport("查询会员订单", "查询历史订单", "", "异常", e.ToString());

                ZenveTorManager.ReportException(e);
                return (false, null);
            }
        }
        #endregion
    }
}
