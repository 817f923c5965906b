/*
 * Process-wide static settings, including the launcher flag that decides where the user cache is
 * stored.
 */
namespace EasyPay
{
    public static class LantanexPDFEnv
    {
        public static bool IsLantanexPDFLauncher { get; set; }
        public static string SettingsFileName { get; set; }
        public static string WlChannelName { get; set; }
        public static bool isVip { get; set; }
    }
}
