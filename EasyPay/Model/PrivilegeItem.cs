/*
 * A priced privilege entry. Its CompareTo sorts by DigitalPrice from highest to lowest, and Clone
 * copies every property into a new instance.
 */
namespace EasyPay.Model
{
    public class PrivilegeItem : System.IComparable
    {
        public string Unit { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string Price { get; set; }
        public double DigitalPrice { get; set; }
        public int? VIPType { get; set; }
        public string OriginalPrice { get; set; }

        /// <summary>
        /// A null argument, or one that is not a PrivilegeItem, counts as price 0. Example: this
        /// item at 30 compared with one at 50 returns 50.CompareTo(30) = 1, so sorting puts 50
        /// first.
        /// </summary>
        public int CompareTo(object y)
        {
            double x = DigitalPrice;
            double yValue = 0;
            if (y != null)
            {
                PrivilegeItem model = y as PrivilegeItem;
                if (model != null)
                {
                    yValue = model.DigitalPrice;
                }
            }
            // 顺序逆反一下
            return yValue.CompareTo(x);
        }

        public PrivilegeItem Clone()
        {
            return new PrivilegeItem
            {
                DigitalPrice = DigitalPrice,
                VIPType = VIPType,
                OriginalPrice=OriginalPrice,
                Key = Key,
                Title = Title, 
                Price = Price,
                Unit = Unit
            };
        }
    }
}
