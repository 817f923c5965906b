// Plays the converter program that uses the settings library: prints some settings and, given a
// value on the command line, writes it as the watermark text so that the next run shows it.
using System;

namespace GlobalConfigExample
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var config = GlobalConfig.GlobalConfig.PDFConverterConfig;
            if (args.Length > 0)
            {
                config.UserConfig.WatermarkConfig.Content = args[0];
            }
            Console.WriteLine("DefaultSavePath: " + config.UserConfig.DefaultSavePath);
            Console.WriteLine("WatermarkConfig.Content: " + config.UserConfig.WatermarkConfig.Content);
            Console.WriteLine("ActivityConfig.VipTipNotRemindAgain: " + config.ActivityConfig.VipTipNotRemindAgain);
            Console.WriteLine("TemporaryVariableConfig.IsUsingFeatures: " + GlobalConfig.GlobalConfig.TemporaryVariableConfig.IsUsingFeatures);
            Console.WriteLine("INI file: " + GlobalConfig.GlobalConfig.GetConfigFilePath());
        }
    }
}
