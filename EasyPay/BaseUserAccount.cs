/*
 * Abstract account base that keeps login and privilege state, raises change events only when a
 * status actually changes, and opens HandyControl dialogs for login, purchase and VIP info.
 * Subclasses supply login, logout, payment and privilege loading, and only they can change User
 * and the status properties because those setters are protected. ShowPurchaseView(string, ...)
 * stores the purchase source, content and renewal flag. NotifyPurchased later attaches them to the
 * VipPurchased event, so ShowPurchaseView must run before a purchase is reported. The user
 * snapshot round-trips through UserInfo's string form, and saving or loading it also recomputes
 * and persists the uninstall coupon flag.
 */
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Utils;
using EasyPay.View;
using EasyPay.View.Control;
using EasyPay.ViewModel;
using EasyPay.ViewModel.ControlViewModel;
using GalaSoft.MvvmLight.Messaging;
using HandyControl.Tools.Extension;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EasyPay
{
    public abstract class BaseUserAccount: IUserAccount
    {
        public abstract UserAccountType AccountType { get; }
        /// <summary>
        /// 用户登录的窗口，用于UWP和win32窗口不能在主线程切换
        /// </summary>
        public string WindowKey { get; set; } = "MainWindow";

        /// <summary>
        /// Starts at Fail, so the first time CurrentLoginStatus is set to Suc the change events are
        /// raised.
        /// </summary>
        private LoginStatus currentLoginStatus = LoginStatus.Fail;
        public event Action<LoginStatus> CurrentLoginStatusChanged;

        /// <summary>
        /// Starts at Fail like the login status, so the first real privilege value is reported
        /// through CurrentPrivilegeStatusChanged.
        /// </summary>
        private PrivilegeStatus currentLPrivilegeStatus = PrivilegeStatus.Fail;
        public event Action<PrivilegeStatus> CurrentPrivilegeStatusChanged;

        public event Action<bool> CurrentVipStatusChanged;

        /// <summary>
        /// Arguments are amount, unit, kind, channel, order number and success, followed by the
        /// stored purchase source, renewal flag and purchase content, in that order.
        /// </summary>
        public event Action<int, string, int, string, string, bool, string, bool, string> VipPurchased;
        public event Action AboutUs;
        public BaseUserAccount()
        {
            // The platform is chosen once at construction from the runtime environment; the
            // protected setter lets subclasses replace it.
            CurrentPlatform = ZenveTor.Utils.EnvironmentHelper.IsUWPEnvironment ? Platform.uwp : Platform.win32;
        }

        /// <summary>
        /// Stays null until the host calls SetWin32LoginType.
        /// </summary>
        protected Func<LoginType> GetLoginType { get; set; }

        /// <summary>
        /// Stays null until the host calls SetWin32PayType; it shares the LoginType return type
        /// with the login selector.
        /// </summary>
        protected Func<LoginType> GetPayType { get; set; }
        public virtual void ChangeLoginType()
        {

        }

        private string purchaseSource;
        public string PurchaseSource { get => purchaseSource; set { purchaseSource = value; } }

        private string purchaseContent;
        public string PurchaseContent { get => purchaseContent; set { purchaseContent = value; } }

        private bool isRenewal;
        public bool IsRenewal { get => isRenewal; set => isRenewal = value; }

        private bool isHasShowVip;
        public bool IsHasShowVip { get => isHasShowVip; set => isHasShowVip = value; }

        /// <summary>
        /// Forwards the outcome together with the context that ShowPurchaseView stored. A failed
        /// purchase raises only VipPurchased, while a successful one also reports VIP status true
        /// without changing User.
        /// </summary>
        public void NotifyPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc)
        {
            VipPurchased?.Invoke(amount, unit, kind, channel, orderNo, suc, PurchaseSource, IsRenewal, PurchaseContent);
            if (suc)
                CurrentVipStatusChanged?.Invoke(true);
        }
        public void SetWin32LoginType(Func<LoginType> func)
        {
            GetLoginType = func;
        }
        public void SetWin32PayType(Func<LoginType> func)
        {
            GetPayType = func;
        }
        /// <summary>
        /// Refreshes the coupon flag from User and persists both. The snapshot is round-tripped
        /// through ToUserInfo: a non-empty expiry date turns the flag off, and an empty one leaves
        /// the flag at whatever value it already had. The flag is saved as the string "true" or
        /// "false". The snapshot string goes to local data under the key UserInfo, and in launcher
        /// mode also to UserInfoConfig, which is where GetUserCache reads it back.
        /// </summary>
        protected void SetUserCache()
        {
            var u = UserInfo.ToUserInfo(User.ToString());
            if (!string.IsNullOrEmpty(u.ExpiredDate))
            {
                UserAccountHelper.IsPopUninstallCouponWindow = false;
            }

            SettingConfig.Instance.IsPopUninstallCouponWindow = UserAccountHelper.IsPopUninstallCouponWindow ? "true" : "false";
            SettingConfig.SaveConfig();

            //保存用户信息
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("UserInfo", User.ToString());
            if (LantanexPDFEnv.IsLantanexPDFLauncher)
            {
                UserInfoConfig.Instance.userInfo = User.ToString();
                UserInfoConfig.SaveConfig();
            }
        }

        protected UserInfo GetUserCache() 
        {
            //取缓存
            string cacheStr = LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("UserInfo");
            // In launcher mode the config value replaces the local-data string, and Reload
            // re-reads the config first.
            if (LantanexPDFEnv.IsLantanexPDFLauncher)
            {
                UserInfoConfig.Reload();
                cacheStr = UserInfoConfig.Instance.userInfo;
            }


            // This is null when the string is blank or does not match the snapshot format.
            UserInfo user= UserInfo.ToUserInfo(cacheStr);
            //如果当前用户信息解析失败，或者是非vip,则弹出用户卸载优惠券窗口
            if (user == null)
            {
                UserAccountHelper.IsPopUninstallCouponWindow = true;
            }
            else
            {
                //当前账号为VIP和永久会员时，不弹出卸载优惠券模块
                if (!string.IsNullOrEmpty(user.ExpiredDate))
                {
                    UserAccountHelper.IsPopUninstallCouponWindow = false;
                }
                else
                {
                    UserAccountHelper.IsPopUninstallCouponWindow = true;
                }
            }

            // Unlike SetUserCache, every path here sets the flag explicitly: a missing snapshot or
            // an empty expiry gives true, and a non-empty expiry gives false.
            SettingConfig.Instance.IsPopUninstallCouponWindow = UserAccountHelper.IsPopUninstallCouponWindow ? "true" : "false";
            SettingConfig.SaveConfig();

            return user;
        }

        /// <summary>
        /// 显示Win32登录时的选择登录窗口，即选择登录方式的田字框
        /// </summary>
        public async void ShowLoginView(string purchaseSource1)
        {
            // In this mode a logged-in user gets the user info dialog. Otherwise the default
            // account attempts an LY auto login, and the outcome is broadcast as "1" or "-1" under
            // the LoginStatue token instead of being shown.
            if (UserAccountHelper.IsEvritraLYMode)
            {
                if (CurrentLoginStatus == LoginStatus.Suc)
                {
                    await HandyControl.Controls.Dialog.Show<View.UserInfo>(WindowKey).GetResultAsync<bool>();
                }
                else
                {
                    try
                    {
                        // This runs on UserAccountHelper.DefaultAccount, which need not be this
                        // instance, and success is judged by its User being non-null rather than
                        // by the returned bool.
                        await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(false);
                        if (UserAccountHelper.DefaultAccount.User != null)
                        {
                            Messenger.Default.Send<string>("1", "LoginStatue");
                        }
                        else
                        {
                            Messenger.Default.Send<string>("-1", "LoginStatue");
                        }
                    }
                    catch(Exception ex) 
                    {
                        throw;
                    }
                }
            }
            else
            {
                await HandyControl.Controls.Dialog.Show<View.UserInfo>(WindowKey).GetResultAsync<bool>();
            }
            // Assigned only after the awaited dialog or login has completed.
            PurchaseSource = purchaseSource1;
        }
        public void ShowPurchaseView(string purchaseSource1, bool isRenewal, string purchaseContent, string SuperWindow= "MainWindow", bool isShow618ActivityView= false)
        {
            // Once a purchase dialog has been opened, further calls only restore the main window
            // and bring it to the front. This class sets the flag but never clears it, so clearing
            // it has to go through the public setter.
            if ( IsHasShowVip)
            {
                System.Windows.Application.Current.MainWindow.Show();
                System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
                System.Windows.Application.Current.MainWindow.Activate();
                return;
            }
            PurchaseSource = purchaseSource1;
            PurchaseContent = purchaseContent;
            IsRenewal = isRenewal;
            IsHasShowVip = true;
            // Redirects this dialog and later ones, including the login dialog, to the given host
            // window.
            WindowKey = SuperWindow;
            ShowPurchaseView(false, isShow618ActivityView);
        }
        /// <summary>
        /// 显示购买界面
        /// </summary>
        public void ShowPurchaseView(bool isRightNowBuy=false,  bool isShow618ActivityView=false)
        {
            // The "b" variant always uses the MainWindow host and ignores WindowKey and both
            // flags, while the other branch passes the flags to its view model. Neither result
            // task is awaited, so the method returns once the dialog is shown.
            if ("b".Equals(UserAccountHelper.ABBenefitAndSvip))
            {
                HandyControl.Controls.Dialog.Show<VipBenefitAndSvipControl>("MainWindow").Initialize<VipBenefitAndSvipViewModel>((v) => { }).GetResultAsync<bool>();
            }
            else
            {
                HandyControl.Controls.Dialog.Show<VIPProductsControl>(WindowKey).Initialize<UserBuyVipViewModel>((v) =>
                {
                    v.IsRightNowBuy = isRightNowBuy;
                    v.IsShow618ActivityView = isShow618ActivityView;
                }).GetResultAsync<bool>();
            }
        }
        /// <summary>
        /// Any exception from opening or awaiting the dialog is caught and dropped, so the caller
        /// never sees it.
        /// </summary>
        public async void ShowVipInfo()
        {
            try
            {
                await HandyControl.Controls.Dialog.Show<VipInfoTip>("MainWindow").Initialize<UserInfoViewModel>((v) =>{ }).GetResultAsync<bool>();
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// 关于我们
        /// </summary>
        public void JumpToAboutUs()
        {
            AboutUs?.Invoke();
        }
        /// <summary>
        /// 当前登录状态。登录之后就会变成成功。查看vip就开始变成已登录。
        /// </summary>
        public LoginStatus CurrentLoginStatus
        {
            get
            {
                return currentLoginStatus;
            }
            protected set
            {
                // Events fire only on a real change and after the field is updated, so handlers
                // that read the property see the new value. The VIP event follows, with false when
                // User is null.
                if (currentLoginStatus != value)
                {
                    currentLoginStatus = value;
                    CurrentLoginStatusChanged?.Invoke(value);
                    CurrentVipStatusChanged?.Invoke(User == null ? false : User.IsVIP);
                }
            }
        }
		public PrivilegeStatus CurrentLPrivilegeStatus
		{
			get
			{
				return currentLPrivilegeStatus;
			}
			protected set
			{
				// Uses the same change-only rule as the login status, but no VIP event follows.
				if (currentLPrivilegeStatus != value)
				{
					currentLPrivilegeStatus = value;
					CurrentPrivilegeStatusChanged?.Invoke(value);
				}
			}
		}

		/// <summary>
		/// 当前平台
		/// </summary>
		public Platform CurrentPlatform { get; protected set; }

        /// <summary>
        /// 所有价格列表,开发者从平台的页面获得配置并复制进去，由于平台更新较慢，所以一般用不上
        /// </summary>
        public PrivilegeItem[] OncePriceList { get; protected set; }
        /// <summary>
        /// Set by subclasses; SetUserCache and the login status setter both read it.
        /// </summary>
        public UserInfo User { get; protected set; }
        public PrivilegeItem[] Privileges { get; protected set; }

        public System.Windows.Window CustomLoginWindow { get; set; }

        /// <summary>
        /// 第三方登录
        /// </summary>
        /// <returns></returns>
        public abstract Task<bool> ThirdPartLoginAsync();
        /// <summary>
        /// 退出登录
        /// </summary>
        /// <returns></returns>
        public abstract bool UserLogoutAsync();
        /// <summary>
        /// 获取当前平台的权限信息
        /// </summary>
        /// <returns></returns>
        public abstract Task<bool> GetAllPrivilegeItem();
        /// <summary>
        /// 获取特定某些权限项信息
        /// </summary>
        /// <param name="pricesIds">权限项id字符串数组</param>
        /// <returns></returns>
        public abstract Task<bool> GetAllPrivilegeItem(string[] pricesIds);

        /// <summary>
        /// 权限支付
        /// </summary>
        /// <param name="privilegeItem"></param>
        /// <returns></returns>
        public abstract Task<PayResult> Purchase(PrivilegeItem privilegeItem);
        /// <summary>
        /// 生成支付二维码
        /// </summary>
        /// <param name="privilegeItem"></param>
        /// <param name="payType">支付方式：微信WeChat，支付宝Alipay，微信WXcode</param>
        /// <returns></returns>

        public abstract Task<string> CreatCodeStr(PrivilegeItem privilegeItem, LoginType payType);
        /// <summary>
        /// 进行自动登录并判断是否为vip
        /// </summary>
        /// <param name="useCache"></param>
        /// <returns></returns>
        public abstract Task<bool> ThirdPartAutoLoginAsync(bool useCache);

        public abstract Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false);
		public abstract Task<bool> GetUserInfo();

		/// <summary>
		/// Reorders by DigitalPrice from highest to lowest, so prices 9, 29 and 19 become 29, 19
		/// and 9. The count check uses this instance's list, while the sorted source is the default
		/// account's list, and the result is stored on this instance.
		/// </summary>
		public void AgainToPriceSort()
        {
            if (Privileges.Count() == 0)
                return;
            Privileges= UserAccountHelper.DefaultAccount.Privileges.OrderByDescending(v => v.DigitalPrice).ToArray();
        }

		public abstract Task<bool> GetUserInfo(bool ChangeLoginStatus);
	}
}
