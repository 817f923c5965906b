/*
 * Keeps the application-wide coupon list as a lazily created singleton, saved to an XML file under
 * the user's application data folder. GetInstance loads that file, either as plain text or after
 * MD5EncryptEx.Decrypt, or else builds a default instance. VerityData then rebuilds the coupons
 * from the remote activity feed and InitCouponsData when the stored version differs or the list is
 * empty. A static DispatcherTimer refreshes every coupon's state many times a second, and changes
 * to the state flags raise CouponsStatusChanged and set a dirty flag. A background thread checks
 * that flag once a second and rewrites the file, so Save never blocks its caller.
 */
using CouponsMg.Utils;
using EasyPay;
using ZenveTor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Serialization;
using HttpHelp = EasyPay.Utils.HttpHelp;

namespace CouponsMg.Coupons
{
    /// <summary>
    /// XmlSerializer must have every concrete type stored in CouponsModels declared here; a coupon
    /// of an undeclared subclass fails to serialize or load.
    /// </summary>
    [XmlInclude(typeof(CouponsBaseModel))]
    [XmlInclude(typeof(FullReductionCouponsModel))]
    [XmlInclude(typeof(DiscountCouponsModel))]
    [XmlInclude(typeof(EasyPay.Coupons.GiveCouponsModel))]
    public class CouponsConfig
    {
        #region 常量，参数
        private static readonly string AppName = "PDFConvert";
        /// <summary>
        /// Folder for the saved file; it is public and writable, and both the loader and the save
        /// thread read it.
        /// </summary>
        public static string CurrentPah = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + AppName;
        public const string ConfigFileName = "Coupons.xml";
        public static string ConfigFilePath { get => CurrentPah + @"\" + ConfigFileName; }

        /// <summary>
        /// 优惠券刷新事件
        /// </summary>
        [XmlIgnore]
        public Action CouponsStatusChanged { get; set; }
        #endregion

        #region  更新数据
        /// <summary>
        /// Target version for the stored data. The constructor overwrites it according to the
        /// platform, and VerityData compares it with the saved VersionCode to decide whether to
        /// rebuild the coupons.
        /// </summary>
        private static string UpdateCode = "1.0.0";
        #endregion

        #region 生产优惠券的定时器
        /// <summary>
        /// Static, so a single timer serves every instance; 41 ms gives about 24 ticks per second,
        /// which keeps the millisecond countdown field moving. A DispatcherTimer runs on the
        /// dispatcher of the thread that creates it, here the thread that first touches this type.
        /// </summary>
        private static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromMilliseconds(41)
        }; 
        #endregion

        /// <summary>
        /// 优惠券集合
        /// </summary>
        public ObservableCollection<CouponsBaseModel> CouponsModels { get; set; } = new ObservableCollection<CouponsBaseModel>();


        #region 单实例对象
        /// <summary>
        /// Each instance built here adds its own Tick handler to the shared timer and starts its
        /// own save thread, and it sets UpdateCode before VerityData runs on it.
        /// </summary>
        private CouponsConfig()
        {

            _dispatcherTimer.Tick += DispatcherTimer_Tick;
            _dispatcherTimer.Start();
            AsynSave();
            if (UserAccountHelper.IsPutPlatform)
            {
                UpdateCode = "1.2.0";
            }
            else
            {
                UpdateCode = "1.0.6";
            }
        }

        /// <summary>
        /// Stops the shared timer, which halts ticks for every instance. Only outside the "b"
        /// ABQH360PriceTest value does it also detach this instance's tick and coupon handlers.
        /// </summary>
        ~CouponsConfig()
        {
            if (UserAccountHelper.ABQH360PriceTest.Equals("b"))
            {
                _dispatcherTimer.Stop();
                return;
            }
            _dispatcherTimer.Tick -= DispatcherTimer_Tick;
            _dispatcherTimer.Stop();
            CouponsModels.ToList().ForEach(c => c.PropertyChanged -= Coupons_PropertyChanged);
        }

        private static object locker = new object();
        private static CouponsConfig Instance { get; set; }

        /// <summary>
        /// The lock makes concurrent first calls load the file only once; later calls return the
        /// cached instance.
        /// </summary>
        public static CouponsConfig GetInstance()
        {
            lock (locker)
            {
                if (Instance == null)
                {
                    Instance = LoadConfigFromXML();
                }
            }
            return Instance;
        }

        /// <summary>
        /// Saved version of the stored coupon data; VerityData sets it to UpdateCode.
        /// </summary>
        public string VersionCode { get; set; }

        /// <summary>
        /// Returns the visible coupons whose threshold does not exceed the price, choosing personal
        /// or corporate VIP coupons by vipType. E.g. a price of 69 excludes a coupon with threshold
        /// 70, while a price of 70 includes it.
        /// </summary>
        public List<CouponsBaseModel> GetCoupons(double price, int? vipType, string key)
        {
            List<CouponsBaseModel> couponsList = null;
            switch (vipType)
            {
                // A null vipType and each listed value select personal VIP coupons.
                case null:
                case 24:
                case 13:
                case 12:
                case 7:
                case 6:
                case 3:
                case 1:
                    couponsList = CouponsModels.Where(c => c.ThresholdAmount <= price &&
                    c.CanBeShown &&
                    c.VipCouponType == VipCouponType.PersonalVIPCoupon)
                        .ToList();
                    break;
                case 36:
                    // The value 36 selects personal coupons only for this key and corporate
                    // coupons otherwise; any value not listed selects corporate coupons.
                    if (key == "0406")
                    {
                        couponsList = CouponsModels.Where(c => c.ThresholdAmount <= price &&
                        c.CanBeShown &&
                        c.VipCouponType == VipCouponType.PersonalVIPCoupon)
                            .ToList();
                    }
                    else
                    {
                        couponsList = CouponsModels.Where(c => c.ThresholdAmount <= price &&
                        c.CanBeShown &&
                        c.VipCouponType == VipCouponType.CorporateVIPCoupon)
                            .ToList();
                    }
                    break;
                default:
                    couponsList = CouponsModels.Where(c => c.ThresholdAmount <= price &&
                                c.CanBeShown &&
                                c.VipCouponType == VipCouponType.CorporateVIPCoupon)
                                    .ToList();
                    break;
            }
            return couponsList;
        }
        #endregion

        #region 数据校验和数据改变通知

        /// <summary>
        /// 数据校验
        /// </summary>
        private void VerityData()
        {
            // A version mismatch or an empty list discards the stored coupons and rebuilds them
            // from the remote feed and InitCouponsData; otherwise the loaded coupons are kept as
            // they are.
            if (UpdateCode != VersionCode || CouponsModels.Count == 0)
            {
                CouponsModels.Clear();
                // 活动功能
                GetCustomActivity();

                InitCouponsData();
            }
            VersionCode = UpdateCode;

            // Handlers are attached only after the rebuild because GetCustomActivity replaces
            // CouponsModels with a new collection; Save here only sets the dirty flag for the save
            // thread.
            CouponsModels.ToList().ForEach(c => c.PropertyChanged += Coupons_PropertyChanged);
            Save();
        }

        //当优惠券状态发生改变 状态在整个应用程序内都能进行同步
        private void Coupons_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these four flags raise the event and trigger a save; countdown strings change
            // on every tick but never lead to a file write.
            if (e.PropertyName == nameof(CouponsBaseModel.CanBeShown) ||
                e.PropertyName == nameof(CouponsBaseModel.CanBePickup) ||
                e.PropertyName == nameof(CouponsBaseModel.IsExpired) ||
                e.PropertyName == nameof(CouponsBaseModel.IsPickedUp))
            {
                CouponsStatusChanged?.Invoke();
                Save();
            }
        }

        /// <summary>
        /// Reshapes the first coupon according to UserAccountHelper values and drops all others.
        /// When the list is empty it creates a default full-reduction coupon instead: threshold 70,
        /// reduction 20, two-day windows.
        /// </summary>
        private void InitCouponsData()
        {
            try
            {
                if (CouponsModels != null && CouponsModels.Count > 0)
                {
                    var couponsInfo = CouponsModels[0].ActivityDescription;
                    // A null ActivityDescription makes Equals throw, and the catch block then
                    // installs the default coupon.
                    if (couponsInfo.Equals("双十一") && CouponsModels[0].AvaliablePickUpEndTime >= DateTime.Now && UserAccountHelper.DoubleEleven2023Role.Equals("b"))
                    {
                        var couponsModel = CouponsModels[0] as DiscountCouponsModel;
                        couponsModel.VipCouponType = VipCouponType.PersonalVIPCoupon;
                        couponsModel.IsAutoPickUp = true;
                        couponsModel.ThresholdAmount = 0;
                        couponsModel.DiscountRate = 0.5;
                        couponsModel.ActivityType = ActivityEnum.Double11;
                        couponsModel.CouponDeadline = CouponDeadlineType.SpecifyDate;
                        couponsModel.IsSave = true;
                        CouponsModels.Clear();
                        CouponsModels.Add(couponsModel);
                    }
                    else
                    {
                        // The as casts give null when the first coupon belongs to another
                        // subclass; the assignments that follow then throw, and the catch block
                        // installs the default coupon.
                        var couponInfo = CouponsModels[0] as FullReductionCouponsModel;
                        if ("b".Equals(UserAccountHelper.ABQH360PriceTest))
                        {
                            couponInfo.VipCouponType = VipCouponType.PersonalVIPCoupon;
                            couponInfo.ThresholdAmount = 80d;
                            couponInfo.IsStackable = false;
                            couponInfo.DiscountAmount = 35;
                            couponInfo.IsSave = true;
                            // EffectivePeriodType is set before EffectiveDate here, so under
                            // FixedTime the EffectiveDate setter recomputes ExpireDate as now plus
                            // this period.
                            couponInfo.EffectivePeriodType = CouponsPeriod.OneHour;
                            couponInfo.IsAutoPickUp = true;
                            couponInfo.ExpireDate = DateTime.Now.AddHours(1);
                            couponInfo.EffectiveDate = DateTime.Now;
                        }
                        else if ("b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
                        {
                            couponInfo.VipCouponType = VipCouponType.PersonalVIPCoupon;
                            couponInfo.ThresholdAmount = 70;
                            // The start is set before the end because the end setter rejects an
                            // end earlier than the current start.
                            couponInfo.AvaliablePickUpStartTime = DateTime.Now;
                            couponInfo.AvaliablePickUpEndTime = DateTime.Now.AddHours(1);
                            couponInfo.ExpireDate = DateTime.Now.AddHours(1);
                            couponInfo.EffectiveDate = DateTime.Now;
                            couponInfo.EffectivePeriodType = CouponsPeriod.OneHour;
                            couponInfo.IsStackable = false;
                            couponInfo.DiscountAmount = 20;
                            couponInfo.IsSave = true;
                        }
                        else
                        {
                            couponInfo.VipCouponType = VipCouponType.PersonalVIPCoupon;
                            couponInfo.ThresholdAmount = 70;
                            couponInfo.AvaliablePickUpStartTime = DateTime.Now;
                            couponInfo.AvaliablePickUpEndTime = DateTime.Now.AddDays(2);
                            couponInfo.ExpireDate = DateTime.Now.AddDays(2);
                            // Under FixedTime the EffectiveDate setter replaces the ExpireDate
                            // just assigned with now plus whatever EffectivePeriodType holds at
                            // that moment.
                            couponInfo.EffectiveDate = DateTime.Now;
                            couponInfo.EffectivePeriodType = CouponsPeriod.TwoDays;
                            couponInfo.IsStackable = false;
                            couponInfo.DiscountAmount = 20;
                            couponInfo.IsSave = true;
                            couponInfo.CanBePickup = true;
                            couponInfo.IsAutoPickUp = false;
                            couponInfo.IsPickedUp = false;
                        }

                        CouponsModels.Clear();
                        CouponsModels.Add(couponInfo);
                    }
                }
                else
                {
                    FullReductionCouponsModel couponInfo = new FullReductionCouponsModel();
                    couponInfo.VipCouponType = VipCouponType.PersonalVIPCoupon;
                    couponInfo.ThresholdAmount = 70;
                    couponInfo.AvaliablePickUpStartTime = DateTime.Now;
                    couponInfo.AvaliablePickUpEndTime = DateTime.Now.AddDays(2);
                    couponInfo.ExpireDate = DateTime.Now.AddDays(2);
                    couponInfo.EffectiveDate = DateTime.Now;
                    couponInfo.EffectivePeriodType = CouponsPeriod.TwoDays;
                    couponInfo.IsStackable = false;
                    couponInfo.DiscountAmount = 20;
                    couponInfo.IsSave = true;
                    couponInfo.CanBePickup = true;
                    couponInfo.IsAutoPickUp = false;
                    couponInfo.IsPickedUp = false;

                    CouponsModels.Clear();
                    CouponsModels.Add(couponInfo);
                }
            }
            catch (Exception ex)
            {
                FullReductionCouponsModel couponInfo = new FullReductionCouponsModel();
                couponInfo.VipCouponType = VipCouponType.PersonalVIPCoupon;
                couponInfo.ThresholdAmount = 70;
                couponInfo.AvaliablePickUpStartTime = DateTime.Now;
                couponInfo.AvaliablePickUpEndTime = DateTime.Now.AddDays(2);
                couponInfo.ExpireDate = DateTime.Now.AddDays(2);
                couponInfo.EffectiveDate = DateTime.Now;
                couponInfo.EffectivePeriodType = CouponsPeriod.TwoDays;
                couponInfo.IsStackable = false;
                couponInfo.DiscountAmount = 20;
                couponInfo.IsSave = true;
                couponInfo.CanBePickup = true;
                couponInfo.IsAutoPickUp = false;
                couponInfo.IsPickedUp = false;

                CouponsModels.Clear();
                CouponsModels.Add(couponInfo);
                // Any failure in the branches above ends here: the default coupon is installed and
                // the exception is reported.
                ZenveTorManager.ReportException(ex);
            }
        }
        #endregion

        #region  加载和储存
        /// <summary>
        /// 优惠券配置文件变化
        /// </summary>
        private bool HaveChange { get; set; }

        /// <summary>
        /// Text containing the base type name is read as plain XML, since serialized list items
        /// carry that element name; any other text is decrypted first. A read, decrypt or parse
        /// failure, like a missing file, yields a fresh default instance.
        /// </summary>
        private static CouponsConfig LoadConfigFromXML()
        {
            if (File.Exists(ConfigFilePath))
            {
                try
                {
                    string decryptStr = string.Empty;
                    string str = File.ReadAllText(ConfigFilePath, Encoding.UTF8);
                    if (str.Contains("CouponsBaseModel"))
                    {
                        decryptStr = str;
                    }
                    else
                    {
                        decryptStr = MD5EncryptEx.Decrypt(str);
                    }

                    using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(decryptStr)))
                    {
                        var searializer = new XmlSerializer(typeof(CouponsConfig));
                        var instance = (CouponsConfig)searializer.Deserialize(ms);
                        instance.VerityData();
                        return instance;
                    }
                }
                catch (Exception)
                {
                    var instance = new CouponsConfig();
                    instance.VerityData();
                    instance.Save();
                    return instance;
                }
            }
            else
            {
                var instance = new CouponsConfig();
                instance.VerityData();
                instance.Save();
                return instance;
            }
        }

        //线程阻止标志
        private void Save()
        {
            // Only marks the data as changed; the thread started by AsynSave writes it within
            // about a second.
            HaveChange = true;
        }

        private void AsynSave()
        {
            // The flag is cleared before writing, so changes made during a write are saved on the
            // next pass, and a failed write sets it again to retry a second later. Each write
            // stores plain XML, reads it back and overwrites the file with the encrypted text,
            // which is why the loader accepts both forms. The thread is a background thread, so it
            // does not keep the process alive.
            new Thread(() =>
            {
                while (true)
                {
                    if (HaveChange)
                    {
                        try
                        {
                            HaveChange = false;
                            Directory.CreateDirectory(CurrentPah);
                            XmlSerializer xmlSerializer = new XmlSerializer(typeof(CouponsConfig));
                            using (Stream stream = File.Create(ConfigFilePath))
                            {
                                xmlSerializer.Serialize(stream, this);
                            }
                            var encryptStr = MD5EncryptEx.Encrypt(File.ReadAllText(ConfigFilePath, Encoding.UTF8));
                            File.WriteAllText(ConfigFilePath, encryptStr);
                        }
                        catch (Exception)
                        {
                            HaveChange = true;
                        }
                    }
                    Thread.Sleep(1000);//避免无限循环造成线程一直占用
                }
            })
            { IsBackground = true, Name = "ObservaSaveThread" }.Start();
        }

        #endregion

        #region 优惠券计算
        /// <summary>
        /// Iterates over a copy, so handlers that react to state changes can modify CouponsModels
        /// during the pass.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            CouponsModels.ToList().ForEach(c => c.CheckCouponsState());
        }
        #endregion

        #region 活动
        /// <summary>
        /// 码付自定义活动
        /// </summary>
        private void GetCustomActivity()
        {
            // Keeps only coupons marked IsSave, then adds the remote coupons that can still be
            // picked up. Any failure, including a failed download, is swallowed and leaves the
            // filtered list in place.
            try
            {
                List<CouponsBaseModel> couponsCollection = CouponsModels.ToList();
                couponsCollection.RemoveAll(x => x.IsSave == false);
                // Replaces the collection object, so anything still holding the previous
                // collection no longer sees updates.
                CouponsModels = new ObservableCollection<CouponsBaseModel>(couponsCollection);

                string res = string.Empty;
                // The feed source depends on the account mode; both results go through the same
                // parsing in GetCouponInfo.
                if (UserAccountHelper.IsEvritraLYMode)
                {
                    res = HttpHelp.GetHtmlContent("http://coupons.example/PDFConvert-Coupon-EvritraIntermodal_V6_0.xml");
                }
                else
                {
                    res = GetHtmlStr("http://coupons.example/PDFConvert-Coupon-Other.xml");
                }
                GetCouponInfo(res);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parses the feed as a whole CouponsConfig and keeps coupons of the one activity
        /// description chosen by the role value, adding those whose pickup window has not ended.
        /// Inserting each at index 0 reverses their order: feed order A, B ends as B, A, so
        /// InitCouponsData sees the last match first.
        /// </summary>
        private void GetCouponInfo(string result)
        {
            if (!string.IsNullOrWhiteSpace(result))
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(result)))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(CouponsConfig));
                    CouponsConfig res = (CouponsConfig)xmlSerializer.Deserialize(ms);
                    var couponsList = res.CouponsModels.ToList();
                    if (UserAccountHelper.DoubleEleven2023Role.Equals("b"))
                    {
                        //最新活动
                        couponsList = couponsList.Where(x => x.ActivityDescription == "双十一").ToList();
                    }
                    else
                    {
                        //常规活动
                        couponsList = couponsList.Where(x => x.ActivityDescription == "普通活动").ToList();
                    }

                    foreach (var couponInfo in couponsList)
                    {
                        if (couponInfo.AvaliablePickUpEndTime >= DateTime.Now)
                        {
                            CouponsModels.Insert(0, couponInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Downloads a URL as UTF-8 text with a 10-second timeout, returning an empty string for an
        /// empty URL or on any failure.
        /// </summary>
        public string GetHtmlStr(string url)
        {
            string htmlStr = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    System.Net.WebRequest wRequest = System.Net.WebRequest.Create(url);
                    wRequest.Timeout = 10000;
                    using System.Net.WebResponse wResponse = wRequest.GetResponse();
                    System.IO.Stream stream = wResponse.GetResponseStream();

                    var reader = new System.IO.StreamReader(stream, Encoding.UTF8);
                    htmlStr = reader.ReadToEnd();

                    reader.Close();
                    stream.Close();
                    wResponse.Close();
                }
            }
            catch (Exception)
            {

            }
            return htmlStr;
        }
        #endregion
    }
}
