/*
 * Base of the membership purchase view models. It holds the three plan lists and the selected
 * plan, hands the dialog result back to the dialog host, requests the account's prices, reprices
 * privileges from the price table and applies the picked-up coupons to every plan, telling the
 * subclass through OnProductPriceChanged when a plan's real price changes.
 */
using CommonLibrary.Tools;
using CouponsMg.Coupons;
using EasyPay.Model;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using HandyControl.Tools.Extension;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// Result and CloseAction implement HandyControl's IDialogResultable&lt;bool&gt;. The value
    /// left in Result is what the caller awaiting GetResultAsync&lt;bool&gt; receives once
    /// CloseAction closes the dialog.
    /// </summary>
    public class VipBaseViewModel : ViewModelBase, IDialogResultable<bool>
    {
        private PurchaseItem selectedPurchaseItem;
        /// <summary>
        /// The lists start empty rather than null, so UpdateProductDiscountInformation can
        /// concatenate them before any plans are loaded.
        /// </summary>
        private ObservableCollection<PurchaseItem> productsPurchaseItems = new ObservableCollection<PurchaseItem>();
        private ObservableCollection<PurchaseItem> enterprisePurchaseItems = new ObservableCollection<PurchaseItem>();
        private ObservableCollection<PurchaseItem> oneToOneServerPurchaseItems = new ObservableCollection<PurchaseItem>();

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        /// <summary>
        /// 选中的会员方案
        /// </summary>
        public PurchaseItem SelectedPurchaseItem
        {
            get { return selectedPurchaseItem; }
            // MvvmLight's Set raises PropertyChanged only when the new value differs.
            // PlanSelection.Select writes here when a plan is clicked.
            set { Set(nameof(SelectedPurchaseItem), ref selectedPurchaseItem, value); }
        }

        /// <summary>
        /// 个人会员方案
        /// </summary>
        public ObservableCollection<PurchaseItem> ProductsPurchaseItems
        {
            get { return productsPurchaseItems; }
            set { Set(nameof(ProductsPurchaseItems), ref productsPurchaseItems, value); }
        }

        /// <summary>
        /// 企业会员方案
        /// </summary>
        public ObservableCollection<PurchaseItem> EnterprisePurchaseItems
        {
            get { return enterprisePurchaseItems; }
            set { Set(nameof(EnterprisePurchaseItems), ref enterprisePurchaseItems, value); }
        }

        /// <summary>
        /// 一对一服务方案
        /// </summary>
        public ObservableCollection<PurchaseItem> OneToOneServerPurchaseItems
        {
            get { return oneToOneServerPurchaseItems; }
            set { Set(nameof(OneToOneServerPurchaseItems), ref oneToOneServerPurchaseItems, value); }
        }

        /// <summary>
        /// Does nothing by default, so only a subclass that overrides it builds privileges.
        /// </summary>
        public virtual void GeneratePrivilege()
        {
        }

        /// <summary>
        /// 方案实付价发生了改变
        /// </summary>
        protected virtual void OnProductPriceChanged(PurchaseItem purchaseItem)
        {
        }

        /// <summary>
        /// 按价格配置表（渠道 → OldVip / EnterpriseVip → VIPType）改价，未配置或非整数时保持服务端价格
        /// </summary>
        protected virtual void RepricingProduct(PrivilegeItem item)
        {
            // A privilege without a VIPType keeps the server price untouched.
            if (item.VIPType.HasValue)
            {
                // The keys "0455", "0456" and "0457" read the EnterpriseVip column, and every
                // other key reads OldVip. The lookup runs from the channel (CurrentPlatform) to
                // the column to the VIPType name.
                var controlName = item.Key == "0455" || item.Key == "0456" || item.Key == "0457" ? "EnterpriseVip" : "OldVip";
                // Example: a configured "99" gives Price "99" and DigitalPrice 99. A value such as
                // "99.9", or an empty or null one, fails int.TryParse and leaves both fields as
                // they were.
                if (int.TryParse(GetPriceConfigHelper.Instance.GetPriceByVipType(UserAccountHelper.CurrentPlatform.ToString(), controlName, item.VIPType.Value.ToString()), out int price))
                {
                    item.Price = price.ToString();
                    item.DigitalPrice = price;
                }
            }
        }

        /// <summary>
        /// 原价保持服务端的值，数值价格与 Price 同步
        /// </summary>
        protected virtual void RepricingOriginalPrice(PrivilegeItem item)
        {
            // Example: Price "39.9" gives DigitalPrice 39.9. A non-numeric Price leaves
            // DigitalPrice unchanged.
            if (double.TryParse(item.Price, out double result))
            {
                item.DigitalPrice = result;
            }
        }

        /// <summary>
        /// 请求账号的会员价格
        /// </summary>
        protected virtual async void GetItemPriceById()
        {
            // Because the method is async void, callers cannot await it and continue before the
            // prices arrive.
            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem();
        }

        /// <summary>
        /// 首次启动时间未记录时请求价格
        /// </summary>
        protected void GetItemPriceById24Between72()
        {
            // Calls the virtual method, so a subclass override of GetItemPriceById runs here too.
            GetItemPriceById();
        }

        /// <summary>
        /// 用已领取的优惠券计算每个方案的实付价（与挽留弹窗同一算法），并写入下单用的会员权益价格
        /// </summary>
        protected void UpdateProductDiscountInformation()
        {
            // ToList snapshots the personal and enterprise lists before the loop; one-to-one plans
            // never get coupon prices.
            foreach (var item in ProductsPurchaseItems.Concat(EnterprisePurchaseItems).ToList())
            {
                var price = item.DigitalDisplayPrice;
                // A plan priced at 0 or below skips the coupon lookup, as does a plan with no
                // usable coupons, and keeps its current RealPrice.
                var coupons = price > 0 ? CouponsConfig.GetInstance().GetCoupons(price, item.VIPType, item.Key) : null;
                if (coupons == null || coupons.Count == 0)
                {
                    continue;
                }
                // Example: display price 100 and a best price of 80 give RealPrice "80" and
                // Discount "20".
                var discountPrice = KeepPopupViewModel.CaculateBestDiscountPrice(coupons, price);
                // The comparison is against the current RealPrice, so running this again with the
                // same coupons changes nothing and does not raise OnProductPriceChanged a second
                // time.
                if (discountPrice != item.RealPrice.GetDoubleFromString())
                {
                    item.RealPrice = discountPrice.ToString();
                    item.Discount = (price - discountPrice).ToString();
                    // The order privilege is matched by the plan's StoreID against the privilege
                    // Key, and it receives the same discounted price.
                    UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == item.StoreID).DigitalPrice = discountPrice;
                    OnProductPriceChanged(item);
                }
            }
        }
    }
}
