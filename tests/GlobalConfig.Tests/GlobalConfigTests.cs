/*
 * Runs each program start in a new AppDomain against a temporary config folder. The tests check
 * that values written to the PDFConvert INI file survive a restart, and that unset keys come back
 * as their defaults. They also check that a stored save folder is kept only while it exists.
 */
using System;
using System.IO;
using Xunit;

namespace GlobalConfig.Tests
{
    /// <summary>
    /// Each "run" of the program is a fresh AppDomain, so GlobalConfig's static constructor runs again
    /// against AppData, which XDG_CONFIG_HOME points at a temporary folder under Mono.
    /// </summary>
    public class GlobalConfigTests
    {
        /// <summary>
        /// Each call makes a new folder with an empty PDFConvert subfolder, optionally seeded with
        /// INI text. It then repoints XDG_CONFIG_HOME at it, so the next Run reads that folder.
        /// </summary>
        private static string NewAppData(string ini = null)
        {
            string appData = Path.Combine(Path.GetTempPath(), "GlobalConfigTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(appData, "PDFConvert"));
            if (ini != null)
            {
                File.WriteAllText(Path.Combine(appData, "PDFConvert", "PDFConverterConfig.ini"), ini);
            }
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            return appData;
        }

        /// <summary>
        /// The new domain copies the current setup so it can load the same assemblies. Results come
        /// back only through the "out" slot as a string, and unloading in finally discards
        /// GlobalConfig's statics.
        /// </summary>
        private static string Run(CrossAppDomainDelegate program)
        {
            AppDomain domain = AppDomain.CreateDomain("run", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(program);
                return (string)domain.GetData("out");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// The file path is returned so the caller can read what was stored.
        /// </summary>
        private static void WriteWatermark()
        {
            GlobalConfig.PDFConverterConfig.UserConfig.WatermarkConfig.Content = "机密";
            GlobalConfig.PDFConverterConfig.ActivityConfig.WeekVip_NotRemindAgain = true;
            AppDomain.CurrentDomain.SetData("out", GlobalConfig.GetConfigFilePath());
        }

        /// <summary>
        /// The slot order is: 0 watermark text, 1 transparency, 2 week-VIP flag, 3 PDF-to-Word tip,
        /// 4 save path, 5 comment-jump count, 6 last jump time, 7 features flag.
        /// </summary>
        private static void ReadSettings()
        {
            var user = GlobalConfig.PDFConverterConfig.UserConfig;
            AppDomain.CurrentDomain.SetData("out", string.Join("|", user.WatermarkConfig.Content, user.WatermarkConfig.Transparency,
                GlobalConfig.PDFConverterConfig.ActivityConfig.WeekVip_NotRemindAgain, user.ShowPDF2WordTip, user.DefaultSavePath,
                user.NoOpenCommentJump, user.LastOpenCommentJumpTime, GlobalConfig.TemporaryVariableConfig.IsUsingFeatures));
        }

        [Fact]
        public void WrittenValuePersistsInIniFileAndUnsetValueGivesDeclaredDefault()
        {
            string appData = NewAppData();
            // The path may use backslashes, so they are turned into forward slashes before it is
            // compared and opened.
            string iniPath = Run(WriteWatermark);

            Assert.Equal(Path.Combine(appData, "PDFConvert", "PDFConverterConfig.ini"), iniPath.Replace('\\', '/'));
            Assert.Contains("Content=机密", File.ReadAllText(iniPath.Replace('\\', '/')));
            string[] next = Run(ReadSettings).Split('|');
            Assert.Equal("机密", next[0]);
            // Transparency was never written, so 0.5 is its declared default.
            Assert.Equal("0.5", next[1]);
            Assert.Equal("True", next[2]);
            Assert.Equal("True", next[3]);
            // The features flag is expected false at startup even though the domain ran before.
            Assert.Equal("False", next[7]);
        }

        [Fact]
        public void MissingSaveFolderIsResetToDocumentsAndClearsCommentJump()
        {
            // The INI names a folder that does not exist. The save path is then expected back as
            // the Personal folder, with the jump count reset to 0 and the jump time cleared.
            NewAppData("[UserConfig]\nDefaultSavePath=/no/such/folder\nNoOpenCommentJump=4\nLastOpenCommentJumpTime=2026-01-01\n");
            string[] values = Run(ReadSettings).Split('|');
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), values[4]);
            Assert.Equal("0", values[5]);
            Assert.Equal("", values[6]);
        }

        [Fact]
        public void ExistingSaveFolderIsKept()
        {
            string appData = NewAppData();
            // The first call only creates a folder that exists. The second call points the config
            // at a new folder whose INI names the first, so both the path and the count of 4 must
            // be kept.
            NewAppData("[UserConfig]\nDefaultSavePath=" + appData + "\nNoOpenCommentJump=4\n");
            string[] values = Run(ReadSettings).Split('|');
            Assert.Equal(appData, values[4]);
            Assert.Equal("4", values[5]);
        }
    }
}
