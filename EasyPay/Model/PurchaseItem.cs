/*
 * One purchasable membership plan bound to the UI. It carries the prices and the texts derived
 * from them: a per-day slogan, a tip and a 618 activity slogan. Setting RealPrice or VIPType
 * recomputes the slogan, VIPType also updates the tip, and both raise PropertyChanged so bindings
 * refresh. Instances built under A/B value "b" while the offer is open subscribe to one static
 * DispatcherTimer. On each tick, DoubleEleven items split the time left until one day after
 * FirstVisitVipTime into two-digit fields; other items unsubscribe. When that moment passes, the
 * timer stops for every item and GeneratePrivilegeCallback runs. CompareTo sorts by actual price,
 * lowest first.
 */
using CommonLibrary.Enums;
using CommonLibrary.Tools;
using EasyPay.ViewModel;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace EasyPay.Model
{
    public class PurchaseItem : IComparable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Per instance; once false, this item ignores further ticks and leaves the shared timer.
        /// </summary>
        private bool isTimerActive = true;
        /// <summary>
        /// Static, so one timer drives every PurchaseItem. The 41 ms interval refreshes the
        /// millisecond digits about 24 times a second, and stopping it halts every item's
        /// countdown.
        /// </summary>
        private static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromMilliseconds(41)
        };
        /// <summary>
        /// Computed per instance as FirstVisitVipTime plus one day. If that string cannot be
        /// parsed, Convert.ToDateTime throws here and construction fails.
        /// </summary>
        private DateTime limitedBuyPermanentVipEnd = Convert.ToDateTime(UserAccountHelper.FirstVisitVipTime).AddDays(1);


        /// <summary>
        /// 二维码信息
        /// </summary>
        public QRCodeModel QRCodeInfo { get; set; } = new QRCodeModel();

        /// <summary>
        /// In group "b" the handler is attached and the timer started only while the offer window
        /// is still open; after it closes, nothing starts the shared timer from here.
        /// </summary>
        public PurchaseItem()
        {
           if ("b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
            {
                if (DateTime.Now <= limitedBuyPermanentVipEnd)
                {
                    _dispatcherTimer.Tick += DispatcherTimer_Tick;
                    _dispatcherTimer.Start();
                }
            }
        }
        /// <summary>
        /// Every subscribed item receives each tick; only items whose VIPType is DoubleEleven
        /// update their countdown, and every other item unsubscribes, so the static timer does not
        /// keep it alive.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (isTimerActive)
            {
                if (VIPType == (int)SchemeVipType.DoubleEleven)
                {
                    CaculateRemaindTime();
                    return;
                }
            }
            _dispatcherTimer.Tick -= DispatcherTimer_Tick;
        }

        /// <summary>
        /// 计算倒计时
        /// </summary>
        private void CaculateRemaindTime()
        {
            DateTime now = DateTime.Now;
            // Example: 1 h 2 min 3 s 45 ms left gives FirstNum "01", SecondNum "02", ThirdNum "03"
            // and FourthNum "45". D2 pads to at least two digits, so 456 ms shows as "456".
            TimeSpan timeSpan = limitedBuyPermanentVipEnd - now;

            // On the first tick past the deadline, this item deactivates, runs the callback
            // synchronously on the UI dispatcher and then stops the shared timer. The digits below
            // are still written once from the remaining span.
            if (DateTime.Now >= limitedBuyPermanentVipEnd)
            {
                isTimerActive = false;
                _dispatcherTimer.Tick -= DispatcherTimer_Tick;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    GeneratePrivilegeCallback?.Invoke();
                });

                _dispatcherTimer.Stop();
            }
            int hour = timeSpan.Hours;
            int mintue = timeSpan.Minutes;
            int second = timeSpan.Seconds;
            int millisecond = timeSpan.Milliseconds;
            FirstNum = String.Format("{0:D2}", hour);
            SecondNum = String.Format("{0:D2}", mintue);
            ThirdNum = String.Format("{0:D2}", second);
            FourthNum = string.Format("{0:D2}", millisecond);
        }

        /// <summary>
        /// 限时购结束时间
        /// </summary>
        public DateTime LimitedBuyPermanentVipEnd { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string Name { get; set; }

        private bool isSigning;
        /// <summary>
        /// 是否是签约
        /// </summary>
        public bool IsSigning
        {
            get
            {
                return this.isSigning;
            }
            set
            {
                this.isSigning = value;
                this.OnPropertyChanged("IsSigning");
            }
        }
        /// <summary>
        /// 会员所属 user
        /// </summary>
        public UserBuyVipViewModel user { get; set; }
        private string displayPrice;
        /// <summary>
        /// 展示价格
        /// </summary>
        public string DisplayPrice
        {
            get
            {
                // Falls back to Price while no display price has been set, or when it is
                // whitespace.
                if (string.IsNullOrWhiteSpace(this.displayPrice))
                {
                    return this.Price;
                }
                return displayPrice;
            }
            set
            {
                this.displayPrice = value;
            }
        }
        double digitalDisplayPrice;
        /// <summary>
        /// 数值型展价
        /// </summary>
        public double DigitalDisplayPrice
        {
            get
            {
                // Parsed from DisplayPrice on every read, so it follows Price when no display
                // price was set.
                return this.DisplayPrice.GetDoubleFromString();
            }
            set
            {
                this.digitalDisplayPrice = value;
            }
        }

        /// <summary>
        /// 价格
        /// </summary>
        public string Price { get; set; }

        private string realPrice;
        /// <summary>
        /// 实付价格
        /// </summary>
        public string RealPrice
        {
            get
            {
                return this.realPrice;
            }
            set
            {
                // Raises the change before recomputing the slogan, because the per-day slogan is
                // derived from this value.
                this.realPrice = value;
                this.OnPropertyChanged("RealPrice");
                this.UpdateSloganText();
            }
        }

        /// <summary>
        /// Clamps the parsed real price at 0, so a negative value counts as 0 when sorting.
        /// </summary>
        public double DigitalRealPrice
        {
            get
            {
                double realPrice = this.RealPrice.GetDoubleFromString();
                if (realPrice > 0)
                {
                    return realPrice;
                }
                return 0;
            }
        }

        private string discount = "0";
        /// <summary>
        /// 折扣
        /// </summary>
        public string Discount
        {
            get
            {
                return discount;
            }
            set
            {
                discount = value;
                this.OnPropertyChanged("Discount");
            }
        }
        
        /// <summary>
        /// 是否推荐
        /// </summary>
        private bool isRecommand;

        public bool IsRecommand
        {
            get
            {
                // In 618 group A or B no item shows as recommended, whatever value was stored.
                if (ActivityHelp.Is618ActivityGroupA || ActivityHelp.Is618ActivityGroupB)
                {
                    return false;
                }
                return isRecommand;
            }
            set
            {
                this.isRecommand = value;
                this.OnPropertyChanged("IsRecommand");
            }
        }
        private string firstNum = "0";
        /// <summary>
        /// 第一个坑位，小时
        /// </summary>
        public string FirstNum
        {
            get
            {
                return firstNum;
            }
            set
            {
                // Raises PropertyChanged only when the text actually changes, so repeated ticks do
                // not refresh unchanged digits; the other three digit setters work the same way.
                if (firstNum != value)
                {
                    firstNum = value;
                    this.OnPropertyChanged("FirstNum");
                }
            }
        }

        private string secondNum = "0";
        /// <summary>
        /// 第二个坑位，分钟
        /// </summary>
        public string SecondNum
        {
            get
            {
                return secondNum;
            }
            set
            {
                if (secondNum != value)
                {
                    secondNum = value;
                    this.OnPropertyChanged("SecondNum");
                }
            }
        }

        private string thirdNum = "0";
        /// <summary>
        /// 第三个坑位，秒
        /// </summary>
        public string ThirdNum
        {
            get
            {
                return thirdNum;
            }
            set
            {
                if (thirdNum != value)
                {
                    thirdNum = value;
                    this.OnPropertyChanged("ThirdNum");
                }
            }
        }

        private string fourthNum = "0";
        /// <summary>
        /// 第四个坑位，毫秒
        /// </summary>
        public string FourthNum
        {
            get
            {
                return fourthNum;
            }
            set
            {
                if (fourthNum != value)
                {
                    fourthNum = value;
                    this.OnPropertyChanged("FourthNum");
                }
            }
        }

        /// <summary>
        /// 618活动的规则
        /// </summary>
        public string ActivitySlogan
        {
            // Computed on each read from the activity flags and prices, with precedence A, then B,
            // then C. It has no backing field and no change notification of its own.
            get
            {
                // Signing plans never show an activity slogan.
                if (this.isSigning)
                {
                    return null;
                }
                // Group A shows its coupon text only when the display price reaches
                // GroupA618_ThresholdAmount; below that the getter falls through to null.
                if (ActivityHelp.Is618ActivityGroupA)
                {
                    if (this.DigitalDisplayPrice >= ActivityHelp.GroupA618_ThresholdAmount)
                    {
                        return "618券后仅需" + this.RealPrice + "元";
                    }
                }
                else
                if (ActivityHelp.Is618ActivityGroupB)
                {
                    return "618折后仅需" + this.RealPrice + "元";
                }
                else if (ActivityHelp.Is618ActivityGroupC)
                {
                    if (this.vipType == 13)
                    {
                        return "618专属特惠";
                    }
                    return "618专属特惠买一送一";
                }
                return null;
            }
        }
        /// <summary>
        /// vip type
        /// </summary>
        private int vipType;
        public int? VIPType
        {
            get
            {
                return this.vipType;
            }
            set
            {
                // Assigning null throws InvalidOperationException at value.Value, so VIPType
                // cannot be cleared, and the getter returns 0 before the first assignment. The
                // slogan and tip are refreshed before the VIPType change is raised.
                this.vipType = value.Value;
                this.UpdateSloganText();
                this.UpdateTipText();
                this.OnPropertyChanged("VIPType");
            }
        }

        /// <summary>
        /// 门店ID
        /// </summary>
        public string StoreID { get; set; }
        /// <summary>
        /// Captured from UserAccountHelper when the item is constructed; later platform changes are
        /// not reflected unless the setter is used.
        /// </summary>
        public string currentPlatform = UserAccountHelper.CurrentPlatform.ToString();
        /// <summary>
        /// 登录账号的平台
        /// </summary>
        public string CurrentPlatform
        {
            get
            {
                return this.currentPlatform;
            }
            set
            {
                this.currentPlatform = value;
            }
        }

        private string sloganText = "周年特别活动价";
        /// <summary>
        /// 描述
        /// </summary>
        public string SloganText
        {
            get
            {
                return this.sloganText;
            }
            set
            {
                this.sloganText = value;
                this.OnPropertyChanged("SloganText");
            }
        }

        public string AbTtest { get; set; }

        private string tip = "原价70现价35";
        /// <summary>
        /// 底部人性化提示文案
        /// </summary>
        public string Tip
        {
            get
            {
                return this.tip;
            }
            set
            {
                this.tip = value;
                this.OnPropertyChanged("Tip");
            }
        }

        /// <summary>
        /// Also read once at construction from UserAccountHelper.
        /// </summary>
        public string doubleElevenRole = UserAccountHelper.DoubleEleven2023Role;
        public string DoubleElevenRole
        {
            get
            {
                return this.doubleElevenRole;
            }
            set
            {
                this.doubleElevenRole = value;
                this.OnPropertyChanged("DoubleElevenRole");
            }
        }

        /// <summary>
        /// Orders by DigitalRealPrice from lowest to highest, the reverse of PrivilegeItem. A null
        /// argument, or one that is not a PurchaseItem, counts as 0. Example: 35 compared with 70
        /// returns -1.
        /// </summary>
        public int CompareTo(object y)
        {
            double x = this.DigitalRealPrice;
            double yValue = 0;
            if (y != null)
            {
                PurchaseItem model = y as PurchaseItem;
                if (model != null)
                {
                    yValue = model.DigitalRealPrice;
                }

            }
            return x.CompareTo(yValue);
        }

        private void UpdateTipText()
        {
            // Only ThreeMonth, OneYear and DoubleEleven change the tip; other types keep their
            // previous or default tip.
            switch (this.VIPType)
            {
                case (int)SchemeVipType.ThreeMonth:
                case (int)SchemeVipType.OneYear:
                case (int)SchemeVipType.DoubleEleven:
                    this.Tip = "双十一特惠";
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 更新超值特惠Slogan
        /// </summary>
        private void UpdateSloganText()
        {
            // When RealPrice parses to 0 or less, the slogan is left as it was.
            double digitalRealPrice = this.RealPrice.GetDoubleFromString();
            if (this.VIPType.HasValue && digitalRealPrice > 0)
            {
                switch (this.VIPType.Value)
                {
                    case (int)SchemeVipType.OneMonth:
                        // {0:C2} inserts the current culture's currency symbol before "元".
                        // Example: 30 / 30 = 1, shown as the symbol followed by 1.00.
                        this.SloganText = string.Format("低至每天{0:C2}元", digitalRealPrice / 30);
                        break;
                    case (int)SchemeVipType.ThreeMonth:
                        if (ActivityHelp.Is618ActivityGroupB)
                        {
                            this.SloganText = "618专属特惠";
                        }
                        else
                        {
                            // Example: 45 / 90 days = 0.50 per day.
                            this.SloganText = string.Format("低至每天{0:C2}元", digitalRealPrice / 90);
                        }
                        break;
                    case (int)SchemeVipType.SixMonth:
                        if (ActivityHelp.Is618ActivityGroupA || ActivityHelp.Is618ActivityGroupB)
                        {
                            this.SloganText = "618专属特惠";
                        }
                        else if (ActivityHelp.Is618ActivityGroupC)
                        {
                            this.SloganText = "实际到账六个月会员";
                        }
                        else
                        {
                            // Example: 90 / 180 days = 0.50 per day.
                            this.SloganText = string.Format("低至每天{0:C2}元", digitalRealPrice / 180);
                        }
                        break;
                    case (int)SchemeVipType.OneYear:
                        if (ActivityHelp.Is618ActivityGroupA || ActivityHelp.Is618ActivityGroupB || ActivityHelp.Is618ActivityGroupC)
                        {
                            this.SloganText = "618专属特惠";
                        }
                        else
                        {
                            // Example: 73 / 365 days = 0.20 per day.
                            this.SloganText = string.Format("低至每天{0:C2}元", digitalRealPrice / 365);
                        }
                        break;
                    case (int)SchemeVipType.TwoYear:
                        if (ActivityHelp.Is618ActivityGroupC)
                        {
                            this.SloganText = "实际到账两年会员";
                        }
                        else
                        {
                            // Example: 146 / 730 days = 0.20 per day.
                            this.SloganText = string.Format("低至每天{0:C2}元", digitalRealPrice / 730);
                        }
                        break;
                    // These types leave the slogan unchanged.
                    case (int)SchemeVipType.OneStageAdvance:
                    case (int)SchemeVipType.OneDay:
                        break;
                    case (int)SchemeVipType.OneMoreYear:
                        // Price per day per device over 1095 days, shown to three decimals.
                        // Example: 219 with LimitedNumber 2 gives 219 / 2190 = 0.100.
                        // LimitedNumber is read only when RealPrice or VIPType is set, so changing
                        // it later does not refresh the slogan.
                        this.SloganText = string.Format("低至每天每台{0:C3}元", digitalRealPrice / (1095 * LimitedNumber));
                        break;
                    case (int)SchemeVipType.DoubleEleven:
                        // Any 618 group overrides the Double Eleven wording.
                        if (ActivityHelp.Is618ActivityGroupA || ActivityHelp.Is618ActivityGroupB || ActivityHelp.Is618ActivityGroupC)
                        {
                            this.SloganText = "618专属特惠";
                        }
                        else
                        {
                            this.SloganText = "双十一特惠";
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// 自动续费实体类
        /// </summary>
        public AlipaySigningConfigModel AlipaySigningConfigModel{ get; set; }

        /// <summary>
        /// 云打印专项：1.5台限时购，2.雪花价，实际理应3个配置（1，2，个数），限时购多个用api传参算
        /// 控制一台设备的价格计算  
        /// </summary>
        public double LimitedNumber { get; set; } = 1;

        /// <summary>
        /// Run on the UI dispatcher once the countdown deadline passes; when null, nothing is
        /// called.
        /// </summary>
        public GeneratePrivilegeDelegate GeneratePrivilegeCallback;

        public delegate void GeneratePrivilegeDelegate();
    }
}
