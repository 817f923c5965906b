/*
 * Keeps per-user launch and VIP-visit counters in an XML file in the AppData PDFConvert folder.
 * The static constructor loads Instance from that file on first use of the class, or builds and
 * writes defaults when the file is missing or unreadable. The mutating methods change Instance and
 * call SaveConfig to rewrite the whole file. XmlSerializer writes only the public read/write
 * instance properties, so the static members and the cached time fields are not saved.
 */
using System;
using System.IO;
using System.Xml.Serialization;


namespace EasyPay.Utils
{
    public class SettingConfig
    {
        /// <summary>
        /// Older location of the config file; GetDefaultSettingConfig moves a file found here into
        /// the AppData folder.
        /// </summary>
        public static string MyDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\PDFConvert\\";
        public static string FreeConfigName = "Config.xml";

        private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PDFConvert\\";

        public static ConfigModel Config { get; set; }
        public string FirstLaunchTime { get; set; }

        long firstInstallTime = 0L;
        long updateTime = 0L;
        /// <summary>
        /// Lazily caches the last write time of the application's base directory as Unix
        /// milliseconds, where zero or less means not yet read; the cache lives only in memory.
        /// </summary>
        public long GetUpdateTime()
        {
            if (this.updateTime <= 0)
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                updateTime = new DateTimeOffset(dir.LastWriteTime).ToUnixTimeMilliseconds();
            }
            return updateTime;
        }
        static SettingConfig()
        {
            Instance = InitialConfig();
        }

        /// <summary>
        /// 启动天数
        /// </summary>
        public int LaunchDays { get; set; }
        /// <summary>
        /// 启动次数
        /// </summary>
        public int LaunchTimes { get; set; }
        /// <summary>
        /// 最近一次启动时间
        /// </summary>
        public string LastLaunchDate { get; set; }
        /// <summary>
        /// 访问VIP次数
        /// </summary>
        public int VisitVipTimes { set; get; }
        /// <summary>
        /// 第一次访问VIP的时间
        /// </summary>
        public string FirstVisitVipTime { set; get; }

        /// <summary>
        /// 0 表示没有卸载优惠券 ，
        /// 大于0表示卸载优惠券提示出现的次数
        /// -1 表示不再提示
        /// </summary>
        public int UninstallCoupon { set; get; }
        public String IsPopUninstallCouponWindow { set; get; }

        /// <summary>
        /// Counts every call in LaunchTimes but adds to LaunchDays only on the first launch and on
        /// the first launch of a later calendar day. Example: Monday 09:00 and 18:00 give two
        /// launches and one day; Tuesday 08:00 adds a day and becomes LastLaunchDate. A clock set
        /// back changes nothing.
        /// </summary>
        public void UserLaunchedApp()
        {
            LaunchTimes++;
            if (this.LastLaunchDate == null)
            {
                this.LastLaunchDate = DateTime.Now.ToString();
                LaunchDays++;
            }
            else
            {
                // The date is written with ToString() and read back with Convert.ToDateTime, both
                // in the current culture.
                DateTime oldLaunchTime = Convert.ToDateTime(this.LastLaunchDate);
                DateTime CurLaunchTime = DateTime.Now;

                if (CurLaunchTime.CompareTo(oldLaunchTime) > 0 && CurLaunchTime.Date > oldLaunchTime.Date)
                {
                    this.LastLaunchDate = CurLaunchTime.ToString();
                    LaunchDays++;
                }

            }

            SettingConfig.SaveConfig();
        }

        /// <summary>
        /// 是否为新用户
        /// </summary>
        /// <returns></returns>
        public bool IsNewUser()
        {
            // New means at most one launch day, no stored date, or a stored date not earlier than
            // now; after launches on two different days with a correct clock, this returns false.
            if (this.LaunchDays <= 1)
            {
                return true;
            }
            if (string.IsNullOrEmpty(this.LastLaunchDate))
            {
                return true;
            }

            DateTime now = DateTime.Now;
            DateTime lastLaunch = Convert.ToDateTime(this.LastLaunchDate);


            if (now.CompareTo(lastLaunch) <= 0)
            {
                return true;
            }



            return false;

        }

        /// <summary>
        /// Same as IsVip: true only for a signed-in user whose account is VIP.
        /// </summary>
        public bool IsRenewalAction()
        {
            return IsVip();
        }

        public bool IsVip()
        {
            return UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsVIP;
        }


        /// <summary>
        /// 当前配置实例
        /// </summary>
        public static SettingConfig Instance { get; set; }

        /// <summary>
        /// 初始化配置
        /// </summary>
        public static SettingConfig InitialConfig()
        {
            // A file that fails to deserialize lands in the catch, and GetDefaultSettingConfig
            // then rewrites it with defaults.
            try
            {
                if (!File.Exists(AppDataPath + FreeConfigName))
                {
                    return GetDefaultSettingConfig();
                }
                else
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SettingConfig));
                    using (FileStream fs = File.OpenRead(AppDataPath + FreeConfigName))
                    {
                        return (SettingConfig)serializer.Deserialize(fs);
                    }
                }
            }
            catch (Exception)
            {
                return GetDefaultSettingConfig();
            }
        }
        /// <summary>
        /// 保存配置
        /// </summary>
        public static void SaveConfig()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SettingConfig));
            using (FileStream fs = File.Create(AppDataPath + FreeConfigName))
            {
                serializer.Serialize(fs, Instance);
            }
        }

        /// <summary>
        /// 获取默认配置
        /// </summary>
        /// <returns></returns>
        private static SettingConfig GetDefaultSettingConfig()
        {
            // A file from the older Documents location is moved into AppData and read from there;
            // otherwise the AppData folder is created, so the File.Create below has a folder to
            // write to.
            if (File.Exists(MyDocumentsPath + FreeConfigName))
            {
                Directory.CreateDirectory(AppDataPath);
                File.Move(MyDocumentsPath + FreeConfigName, AppDataPath + FreeConfigName);
                return InitialConfig();
            }
            else
            {
                Directory.CreateDirectory(AppDataPath);
            }


            XmlSerializer serializer = new XmlSerializer(typeof(SettingConfig));

            SettingConfig settingConfig = new SettingConfig();

            // FirstLaunchTime is stamped only here, so it marks when the defaults were first
            // written.
            settingConfig.FirstLaunchTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            settingConfig.IsPopUninstallCouponWindow = "true";

            using (FileStream fs = File.Create(AppDataPath + FreeConfigName))
            {
                serializer.Serialize(fs, settingConfig);
            }

            return settingConfig;
        }


        /// <summary>
        /// 保存第一次访问VIP信息
        /// </summary>
        public static void SaveFirstVisitVip()
        {
            // Only the first visit stamps FirstVisitVipTime; later calls just raise the counter,
            // save, and pass the unchanged time to UserAccountHelper.GetFirstVisitTime.
            if(Instance.VisitVipTimes ==0)
            {
                Instance.FirstVisitVipTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }

            Instance.VisitVipTimes += 1;

            SaveConfig(); 

            UserAccountHelper.GetFirstVisitTime(Instance.FirstVisitVipTime);
        }
    }
    public class ConfigModel
    {
    }
}
