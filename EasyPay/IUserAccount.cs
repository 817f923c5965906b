using EasyPay.Enums;
using EasyPay.Model;
using System;
using System.Threading.Tasks;

namespace EasyPay
{
    /// <summary>
    /// 用户账户（UserAccountHelper.DefaultAccount）
    /// </summary>
    public interface IUserAccount
    {
        Platform CurrentPlatform { get; }
        UserInfo User { get; }
        PrivilegeItem[] Privileges { get; }
        LoginStatus CurrentLoginStatus { get; }
        PrivilegeStatus CurrentLPrivilegeStatus { get; }
        bool IsHasShowVip { get; set; }

        event Action<LoginStatus> CurrentLoginStatusChanged;
        event Action<PrivilegeStatus> CurrentPrivilegeStatusChanged;
        event Action<int, string, int, string, string, bool, string, bool, string> VipPurchased;

        void SetWin32LoginType(Func<LoginType> func);
        void SetWin32PayType(Func<LoginType> func);
        Task<bool> ThirdPartLoginAsync();
        Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false);
        Task<bool> GetUserInfo(bool ChangeLoginStatus);
        bool UserLogoutAsync();
        Task<bool> GetAllPrivilegeItem();
        Task<bool> GetAllPrivilegeItem(string[] pricesIds);
        void AgainToPriceSort();
        Task<PayResult> Purchase(PrivilegeItem privilegeItem);
        void ShowVipInfo();
        void ShowPurchaseView(string purchaseSource1, bool isRenewal, string purchaseContent, string SuperWindow = "MainWindow", bool isShow618ActivityView = false);
    }
}
