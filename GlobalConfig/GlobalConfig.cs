/*
 * Exposes the tool's settings as interfaces that Config.Net turns into live objects, with the
 * user, watermark and activity groups nested under IPDFConverterConfig. The static constructor of
 * GlobalConfig runs once before first use. It binds the lasting settings to an INI file and the
 * temporary flag to the app config store. Callers then read and write settings through the two
 * public static fields.
 */
using Config.Net;
using System;
using System.IO;

namespace GlobalConfig
{
    public interface IPDFConverterConfig
    {
        IUserConfig UserConfig { get; set; }
        IActivityConfig ActivityConfig { get; set; }
    }

    public interface ITemporaryVariable
    {
        /// <summary>
        /// This flag sits in the app config store rather than the INI file, because the static
        /// constructor builds ITemporaryVariable from UseAppConfig in both branches.
        /// </summary>
        [Option(DefaultValue = false)]
        bool IsUsingFeatures { get; set; }
    }

    /// <summary>
    /// 活动
    /// </summary>
    public interface IActivityConfig
    {
        [Option(DefaultValue = false)]
        bool VipTipNotRemindAgain { get; set; }

        [Option(DefaultValue = false)]
        bool NewUserDiscountsRemindAgain { get; set; }

        [Option(DefaultValue = false)]
        bool LY618VIPActivities_NotRemindAgain { get; set; }

        [Option(DefaultValue = false)]
        bool LY618BlindBox_NotRemindAgain { get; set; }

        [Option(DefaultValue = false)]
        bool LimitedBuyPermanentVip { get; set; }

        [Option(DefaultValue = false)]
        bool WeekVip_NotRemindAgain { get; set; }
    }

    public interface IUserConfig
    {
        /// <summary>
        /// Has no declared default. The static constructor replaces it with the user's Documents
        /// folder whenever it does not name an existing folder, which includes an unset value,
        /// since Directory.Exists returns false for null or empty.
        /// </summary>
        string DefaultSavePath { get; set; }

        [Option(DefaultValue = false)]
        bool IsShowCloseTip { get; set; }

        IWatermarkConfig WatermarkConfig { get; set; }

        [Option(DefaultValue = true)]
        bool IsDefaultOpenMethod { get; set; }

        [Option(DefaultValue = true)]
        bool ShowPDF2WordTip { get; set; }

        [Option(DefaultValue = false)]
        bool IncognitoMode { get; set; }

        [Option(DefaultValue = 0)]
        int CajConversionTimes { get; set; }

        [Option(DefaultValue = 0)]
        int OfdConversionTimes { get; set; }

        [Option(DefaultValue = 0)]
        int NoOpenCommentJump { get; set; }

        [Option(DefaultValue = "")]
        string LastOpenCommentJumpTime { get; set; }

        string IsPopUninstallCouponWindow { get; set; }
    }

    public interface IWatermarkConfig
    {
        [Option(DefaultValue = "PDF转换器")]
        string Content { get; set; }

        [Option(DefaultValue = default(float))]
        float Size { get; set; }

        [Option(DefaultValue = 0.5f)]
        float Transparency { get; set; }
    }

    public static class GlobalConfig
    {
        public static IPDFConverterConfig PDFConverterConfig;
        public static ITemporaryVariable TemporaryVariableConfig;


        private const string _configFileName = "PDFConverterConfig.ini";

        private static readonly string _configDirectory;

        private static readonly string _configFilePath;

        static GlobalConfig()
        {
            _configDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PDFConvert";
            _configFilePath = Path.Combine(_configDirectory, _configFileName);
            try
            {
                // Config.Net returns a proxy whose property reads and writes go to the INI file.
                // An exception here or in the save-path check below moves control to the catch
                // branch.
                PDFConverterConfig = new ConfigurationBuilder<IPDFConverterConfig>().UseIniFile(GetConfigFilePath()).Build();
                if (!Directory.Exists(PDFConverterConfig.UserConfig.DefaultSavePath))
                {
                    // Resetting the save folder also clears the comment-jump count and time, so a
                    // missing folder restarts that reminder state.
                    PDFConverterConfig.UserConfig.DefaultSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    PDFConverterConfig.UserConfig.NoOpenCommentJump = 0;
                    PDFConverterConfig.UserConfig.LastOpenCommentJumpTime = "";
                }
            }
            catch (Exception)
            {
                // The fallback binds to the app config store with the same declared defaults, and
                // its resets always run instead of depending on a folder check.
                PDFConverterConfig = new ConfigurationBuilder<IPDFConverterConfig>().UseAppConfig().Build();
                PDFConverterConfig.UserConfig.DefaultSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                PDFConverterConfig.UserConfig.NoOpenCommentJump = 0;
                PDFConverterConfig.UserConfig.LastOpenCommentJumpTime = "";
            }
            TemporaryVariableConfig = new ConfigurationBuilder<ITemporaryVariable>().UseAppConfig().Build();
        }

        /// <summary>
        /// Returns the path fixed in the static constructor: the INI file name inside the
        /// PDFConvert folder under roaming AppData.
        /// </summary>
        public static string GetConfigFilePath()
        {
            return _configFilePath;
        }
    }
}
