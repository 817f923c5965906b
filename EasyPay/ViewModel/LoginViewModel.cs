/*
 * Two dialog view models: one reflects the shared account's login state as bindable flags and user
 * details, the other starts an Alipay or WeChat sign-in. UserInfoViewModel reads
 * UserAccountHelper.DefaultAccount when it is built and again each time that account's
 * CurrentLoginStatusChanged event fires. The UserLoginStatus and IsVIP setters re-announce the
 * properties computed from them. Both classes close only through CloseAction, which whoever shows
 * the dialog must supply; if it is unset, closing does nothing. Each user action sends its
 * analytics point before doing any work.
 */
using EasyPay.Enums;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System;

namespace EasyPay.ViewModel
{
    public class UserInfoViewModel : ViewModelBase, HandyControl.Tools.Extension.IDialogResultable<bool>
    {
        private string firstLaunchTime;

        /// <summary>
        /// 是否第一次启动
        /// </summary>
        public string FirstLaunchTime
        {
            get { return firstLaunchTime; }
            set { firstLaunchTime = value; }
        }


        private bool isVIP;
        /// <summary>
        /// 是否VIP
        /// </summary>
        public bool IsVIP
        {
            get { return isVIP; }
            set
            {
                Set(ref isVIP, value);
                // BuyVipButtonContent is computed from IsVIP, so its binding would go stale unless
                // it is re-raised here.
                RaisePropertyChanged(nameof(BuyVipButtonContent));
            }
        }

        private Platform currentPlatfrom;

        /// <summary>
        /// The setter raises no change notification. The platform-based flags are re-read by
        /// bindings only when UserLoginStatus re-raises them or the view first reads them.
        /// </summary>
        public Platform CurrentPlatfrom
        {
            get { return currentPlatfrom; }
            set { currentPlatfrom = value; }
        }

        private LoginStatus loginStatus;
        /// <summary>
        /// 当前登录状态
        /// </summary>
        public LoginStatus UserLoginStatus
        {
            get { return loginStatus; }
            set
            {
                Set(ref loginStatus, value);
                // Each of these four flags is computed from the login status, so each must be
                // re-raised. IsShowExitButton and IsShowDestroyAccountButton depend only on the
                // platform, so they are left out.
                RaisePropertyChanged(nameof(IsShowCircleProgress));
                RaisePropertyChanged(nameof(IsShowWeChatAndAliLoginPopup));
                RaisePropertyChanged(nameof(IsShowReloadButton));
                RaisePropertyChanged(nameof(IsShowUserInfo));
            }
        }

        /// <summary>
        /// 显示加载状态
        /// </summary>
        public bool IsShowCircleProgress => UserLoginStatus == LoginStatus.Loading;


        /// <summary>
        /// 是否显示微信和支付宝登录弹窗
        /// </summary>
        public bool IsShowWeChatAndAliLoginPopup => UserLoginStatus == LoginStatus.Fail && CurrentPlatfrom == Platform.win32;

        /// <summary>
        /// 是否显示重新加载按钮
        /// </summary>
        public bool IsShowReloadButton => UserLoginStatus == LoginStatus.Fail && CurrentPlatfrom == Platform.uwp;


        /// <summary>
        /// 是否显示退出按钮
        /// </summary>
        public bool IsShowExitButton => CurrentPlatfrom == Platform.win32;


        /// <summary>
        /// 是否显示注销账户按钮
        /// </summary>
        public bool IsShowDestroyAccountButton => CurrentPlatfrom == Platform.win32 && !UserAccountHelper.IsEvritraLYMode;


        /// <summary>
        /// 是否显示用户信息
        /// </summary>
        public bool IsShowUserInfo => UserLoginStatus == LoginStatus.Suc;

        /// <summary>
        /// 购买VIP按钮内容
        /// </summary>
        public string BuyVipButtonContent
        {
            get
            {
                // A current VIP sees the renew label ("续费") and anyone else sees the upgrade label
                // ("升级").
                return IsVIP ? "续费" : "升级";
            }
        }


        /// <summary>
        /// 退出登录
        /// </summary>
        public RelayCommand LogoutCommand { get; set; }

        /// <summary>
        /// 账户注销
        /// </summary>
        public RelayCommand AccountCancellationCommand { get; set; }


        /// <summary>
        /// 开通会员
        /// </summary>
        public RelayCommand BuyVipCommand { get; set; }


        private Model.UserInfo userInfo;

        public Model.UserInfo UserInfo
        {
            get { return userInfo; }
            set { Set(ref userInfo, value); }
        }


        /// <summary>
        /// 关闭窗口
        /// </summary>
        public RelayCommand CloseCommand { get; set; }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        public UserInfoViewModel()
        {
            // The state is loaded before the subscription, so the first status change after
            // construction triggers a fresh read rather than the initial one.
            GetUserAccountMessage();
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            BuyVipCommand = new RelayCommand(OnBuyVipComand);
            LogoutCommand = new RelayCommand(Logout);
            CloseCommand = new RelayCommand(Close);
            AccountCancellationCommand = new RelayCommand(AccountCancellation);
            // The platform is assigned after the first state read, so any platform flag evaluated
            // during that read sees the enum's default value.
            CurrentPlatfrom = UserAccountHelper.DefaultAccount.CurrentPlatform;
        }

        public void GetUserAccountMessage()
        {
            // Invoke runs the block synchronously on the UI thread, so the WPF change
            // notifications are raised there whichever thread called in.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
                // When User is null, IsVIP keeps its previous value instead of being cleared.
                if (UserAccountHelper.DefaultAccount.User != null)
                {
                    // VIP status counts only when logged in. For example, a Loading status with
                    // User.IsVIP true gives false.
                    IsVIP = UserAccountHelper.DefaultAccount.CurrentLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User.IsVIP;

                }
                // UserInfo is rebuilt only on success. On any other status the previous object
                // stays, and this code assumes User is non-null whenever the status is Suc.
                if (UserLoginStatus == LoginStatus.Suc)
                {
                    // The display name falls back to UserName when ShowName is null, empty or
                    // whitespace.
                    UserInfo = new Model.UserInfo()
                    {
                        Name = string.IsNullOrWhiteSpace(UserAccountHelper.DefaultAccount.User.ShowName) ? UserAccountHelper.DefaultAccount.User.UserName : UserAccountHelper.DefaultAccount.User.ShowName,
                        IsVIP = UserAccountHelper.DefaultAccount.User.IsVIP,
                        ExpireDate = UserAccountHelper.DefaultAccount.User.ExpiredDate
                    };
                }
            });
        }


        /// <summary>
        /// The status argument is not used; the full state is re-read from DefaultAccount so every
        /// property stays consistent.
        /// </summary>
        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus loginStatus)
        {
            GetUserAccountMessage();
        }

        private void Logout()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-登录界面-退出登录");
            // The shown details are reset even when not logged in. The logout request and the
            // close happen only on success.
            UserInfo?.Reset();
            if (UserLoginStatus == LoginStatus.Suc)
            {
                // The logout task is discarded, so the dialog closes without waiting for it and
                // Result keeps its current value.
                _ = UserAccountHelper.DefaultAccount.UserLogoutAsync();
                UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
                CloseAction?.Invoke();
            }
        }

        private void AccountCancellation()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-登录界面-账号注销");
            // The dialog's bool result is requested but never awaited or read.
            Dialog.Show<View.AccountCancellation>("").GetResultAsync<bool>();
        }

        private void OnBuyVipComand()
        {
            // The first VIP visit is recorded before the analytics point and the purchase view.
            SettingConfig.SaveFirstVisitVip();
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-个人中心-开通VIP");
            UserAccountHelper.DefaultAccount.ShowPurchaseView("直接购买", false, "直接购买", "MainWindow", false);
        }

        private void Close()
        {
            // Close is the only path in this class that sets Result to true.
            Result = true;
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            CloseAction?.Invoke();
        }
    }


    /// <summary>
    /// This class does not derive from ViewModelBase, so none of its properties raise change
    /// notifications.
    /// </summary>
    public class UserLoginViewModel : HandyControl.Tools.Extension.IDialogResultable<bool>
    {
        /// <summary>
        /// 关闭
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand CloseCommand { get; set; }

        /// <summary>
        /// 支付宝登录
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand AliPayCommand { get; set; }

        /// <summary>
        /// 微信登录
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand WechatCommand { get; set; }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        public UserLoginViewModel()
        {
            CloseCommand = new GalaSoft.MvvmLight.Command.RelayCommand(OnClose);
            AliPayCommand = new GalaSoft.MvvmLight.Command.RelayCommand(OnAliPay);
            WechatCommand = new GalaSoft.MvvmLight.Command.RelayCommand(OnWechat);
        }



        /// <summary>
        /// Result stays false here, which tells the caller that no login happened.
        /// </summary>
        public void OnClose()
        {
            CloseAction?.Invoke();
        }

        /// <summary>
        /// 支付宝登录
        /// </summary>
        public async void OnAliPay()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-登录界面-支付宝");
            // The login type is supplied as a delegate and must be set before ThirdPartLoginAsync,
            // which is called next.
            UserAccountHelper.DefaultAccount.SetWin32LoginType(() =>
            {
                return LoginType.ALI;
            });

            var loginSucceeded = await UserAccountHelper.DefaultAccount.ThirdPartLoginAsync();
            // On failure the dialog stays open so the user can retry or choose WeChat instead, and
            // Result stays false.
            if (loginSucceeded)
            {
                Result = true;
                CloseAction?.Invoke();
            }
        }

        /// <summary>
        /// 微信登录
        /// </summary>
        public async void OnWechat()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-登录界面-微信");
            // This mirrors the Alipay path; only the login type and the analytics point differ.
            UserAccountHelper.DefaultAccount.SetWin32LoginType(() =>
            {
                return LoginType.Wechat;
            });
            var loginSucceeded = await UserAccountHelper.DefaultAccount.ThirdPartLoginAsync();
            // The dialog closes with Result true only after a successful login.
            if (loginSucceeded)
            {
                Result = true;
                CloseAction?.Invoke();
            }
        }
    }
}
