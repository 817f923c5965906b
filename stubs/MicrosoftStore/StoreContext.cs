/*
 * Stand-in for the Microsoft Store that MicrosoftUserAccount uses in a UWP environment. There is
 * no store here: it lists no products, the app licence is never active, and every purchase
 * request ends not purchased.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MicrosoftStore
{
    public enum StorePurchaseStatus
    {
        Succeeded,
        AlreadyPurchased,
        NotPurchased,
        NetworkError,
        ServerError
    }

    public class StoreProduct
    {
        public string StoreId { get; set; }
        public string Title { get; set; }
        public double Price { get; set; }
    }

    public class StoreContext
    {
        private static readonly StoreContext defaultContext = new StoreContext();

        public static StoreContext GetDefault()
        {
            return defaultContext;
        }

        public Task<List<StoreProduct>> GetStoreProductsAsync(IEnumerable<string> storeIds)
        {
            return Task.FromResult(new List<StoreProduct>());
        }

        public Task<bool> IsLicenseActiveAsync()
        {
            return Task.FromResult(false);
        }

        public Task<StorePurchaseStatus> RequestPurchaseAsync(string storeId)
        {
            return Task.FromResult(StorePurchaseStatus.NotPurchased);
        }
    }
}
