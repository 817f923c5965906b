using System;
using System.IO;
using System.Xml.Serialization;

namespace EasyPay
{
    /// <summary>
    /// 启动器模式下与 LantanexPDF 共享的用户信息，存为 XML：LantanexPDFEnv.SettingsFileName，
    /// 未设置时为 %AppData%\PDFConvert\UserInfoConfig.xml
    /// </summary>
    public class UserInfoConfig
    {
        public string token { get; set; }
        public string userInfo { get; set; }
        public string falseName { get; set; }

        private static UserInfoConfig instance;
        public static UserInfoConfig Instance
        {
            get
            {
                if (instance == null)
                {
                    Reload();
                }
                return instance;
            }
        }

        private static string FilePath => string.IsNullOrEmpty(LantanexPDFEnv.SettingsFileName)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PDFConvert", "UserInfoConfig.xml")
            : LantanexPDFEnv.SettingsFileName;

        public static void Reload()
        {
            try
            {
                using (var stream = File.OpenRead(FilePath))
                {
                    instance = (UserInfoConfig)new XmlSerializer(typeof(UserInfoConfig)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                instance = new UserInfoConfig();
            }
        }

        public static void SaveConfig()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(UserInfoConfig)).Serialize(stream, Instance);
            }
        }
    }
}
