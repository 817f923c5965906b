using System;
using System.IO;
using Xunit;

namespace GlobalConfig.Tests
{
    public class GlobalConfigTests
    {
        private static readonly string AppData;

        static GlobalConfigTests()
        {
            // Point AppData (XDG_CONFIG_HOME under Mono) at a fresh folder before GlobalConfig is touched.
            AppData = Path.Combine(Path.GetTempPath(), "GlobalConfigTests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        [Fact]
        public void WrittenValuePersistsInIniFileAndUnsetValueGivesDeclaredDefault()
        {
            var config = GlobalConfig.PDFConverterConfig;
            Assert.StartsWith(AppData, GlobalConfig.GetConfigFilePath());
            Assert.Equal("PDF转换器", config.UserConfig.WatermarkConfig.Content);
            Assert.Equal(0.5f, config.UserConfig.WatermarkConfig.Transparency);
            Assert.True(config.UserConfig.ShowPDF2WordTip);

            config.UserConfig.WatermarkConfig.Content = "机密";
            config.ActivityConfig.WeekVip_NotRemindAgain = true;
            config.UserConfig.CajConversionTimes = 3;

            string ini = File.ReadAllText(GlobalConfig.GetConfigFilePath());
            Assert.Contains("Content=机密", ini);
            Assert.Contains("WeekVip_NotRemindAgain=True", ini);
            Assert.Equal("机密", config.UserConfig.WatermarkConfig.Content);
            Assert.True(config.ActivityConfig.WeekVip_NotRemindAgain);
            Assert.Equal(3, config.UserConfig.CajConversionTimes);
            Assert.False(GlobalConfig.TemporaryVariableConfig.IsUsingFeatures);
        }
    }
}
