using EasyPay.Enums;
using EasyPay.Model;
using MicrosoftStore;
using System.Linq;
using System.Threading.Tasks;

namespace EasyPay
{
    /// <summary>
    /// UWP 环境下的账户：通过微软商店查询产品、许可证与购买，无第三方/乐易登录
    /// </summary>
    public class MicrosoftUserAccount : BaseUserAccount
    {
        private readonly StoreContext storeContext = StoreContext.GetDefault();

        public override UserAccountType AccountType => UserAccountType.Microsoft;

        public MicrosoftUserAccount()
        {
            CurrentPlatform = Platform.uwp;
        }

        public override Task<bool> ThirdPartLoginAsync()
        {
            return GetUserInfo(true);
        }

        public override Task<bool> ThirdPartAutoLoginAsync(bool useCache)
        {
            return GetUserInfo(true);
        }

        public override Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false)
        {
            return GetUserInfo(true);
        }

        public override Task<bool> GetUserInfo()
        {
            return GetUserInfo(false);
        }

        /// <summary>
        /// 商店许可证有效即为会员
        /// </summary>
        public override async Task<bool> GetUserInfo(bool ChangeLoginStatus)
        {
            bool isActive = await storeContext.IsLicenseActiveAsync();
            User = new UserInfo() { IsVIP = isActive };
            if (ChangeLoginStatus)
            {
                CurrentLoginStatus = LoginStatus.Loading;
                CurrentLoginStatus = LoginStatus.Suc;
            }
            return true;
        }

        public override bool UserLogoutAsync()
        {
            User = null;
            CurrentLoginStatus = LoginStatus.Fail;
            return true;
        }

        public override Task<bool> GetAllPrivilegeItem()
        {
            return GetAllPrivilegeItem(new string[0]);
        }

        public override async Task<bool> GetAllPrivilegeItem(string[] pricesIds)
        {
            CurrentLPrivilegeStatus = PrivilegeStatus.Loading;
            var products = await storeContext.GetStoreProductsAsync(pricesIds);
            Privileges = products.Select(p => new PrivilegeItem()
            {
                Key = p.StoreId,
                Title = p.Title,
                Price = p.Price.ToString(),
                DigitalPrice = p.Price
            }).OrderBy(v => v).ToArray();
            CurrentLPrivilegeStatus = Privileges.Length > 0 ? PrivilegeStatus.Suc : PrivilegeStatus.Fail;
            return Privileges.Length > 0;
        }

        public override async Task<PayResult> Purchase(PrivilegeItem privilegeItem)
        {
            var status = await storeContext.RequestPurchaseAsync(privilegeItem.Key);
            bool suc = status == StorePurchaseStatus.Succeeded || status == StorePurchaseStatus.AlreadyPurchased;
            return new PayResult()
            {
                IsSuccess = suc,
                UserAccountType = AccountType,
                PayAmount = privilegeItem.DigitalPrice,
                ErrorMsg = suc ? "" : status.ToString()
            };
        }

        /// <summary>
        /// 商店购买没有二维码
        /// </summary>
        public override Task<string> CreatCodeStr(PrivilegeItem privilegeItem, LoginType payType)
        {
            return Task.FromResult(string.Empty);
        }
    }
}
