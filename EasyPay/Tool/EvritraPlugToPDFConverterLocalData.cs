/*
 * Reads and edits user settings kept in another program's per-user config file under the local
 * application data folder. Each public call goes through TryGetConfigAndSettings. That method
 * finds the newest user.config whose folder name matches the version of the loaded PDFConverter
 * assembly, opens it as a mapped exe configuration, and returns the EasyPay.Properties.Settings
 * user-settings section. Nothing is cached, so every GetValue, SetValue or RemoveValue locates and
 * reopens the file again. When the file or section cannot be reached, GetValue returns an empty
 * string and both write methods do nothing.
 */
using CommonLibrary.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EasyPay.Tool
{
    public class EvritraPlugToPDFConverterLocalData : LocalData
    {
        /// <summary>
        /// Returns false, with both outputs left null, whenever any step fails. The catch also
        /// covers a PDFConverter assembly that cannot be loaded, a missing or unreadable file, and
        /// a missing settings section: the cast then yields null and reading .Settings throws.
        /// </summary>
        private bool TryGetConfigAndSettings(out Configuration config, out SettingElementCollection settings)
        {
            config = null;
            settings = null;
            try
            {
                string localAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "武汉网幂科技有限公司");
                string filePath = "";
                if (!Directory.Exists(localAppData))
                {
                    return false;
                }
                //规避掉低版本的PDFConverter配置
                string[] urlPaths = Directory.GetDirectories(localAppData, "PDFConverter.exe_Url_*");
                Version ver = Assembly.Load("PDFConverter").GetName().Version;
                IEnumerable<string> configFileNames = urlPaths.Select(p => Path.Combine(p, ver.ToString(), "user.config"));
                if (configFileNames.Count() > 0)
                {
                    List<FileInfo> fileInfos = configFileNames.Select(p => new FileInfo(p)).Where(p => p.Exists).ToList();
                    // With several existing candidates, the most recently written file wins. If
                    // none exists, Max on the empty list throws InvalidOperationException, which
                    // the catch turns into false.
                    DateTime maxWriteTime = fileInfos.Max(p => p.LastWriteTime);
                    filePath = fileInfos.First(p => p.LastWriteTime == maxWriteTime).FullName;
                }
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return false;
                }
                // All three map paths name the same file, so whichever user level the
                // configuration resolves, it reads and saves that one file.
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.LocalUserConfigFilename = filePath;
                map.RoamingUserConfigFilename = filePath;
                map.ExeConfigFilename = filePath;
                config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.PerUserRoamingAndLocal);
                ClientSettingsSection settingsSection = (ClientSettingsSection)config.GetSection("userSettings/EasyPay.Properties.Settings");
                settings = settingsSection.Settings;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Linear, case-insensitive search by setting name; returns null when no element matches.
        /// </summary>
        private SettingElement Get(SettingElementCollection settings, string key)
        {
            foreach (SettingElement item in settings)
            {
                if (item.Name.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }
        public string GetValue(string key)
        {
            SettingElementCollection settings;
            Configuration config;
            if (TryGetConfigAndSettings(out config, out settings))
            {
                // A missing key or empty value gives null here. The empty string is returned only
                // when the config file itself could not be opened.
                return Get(settings, key)?.Value?.ValueXml?.InnerText;
            }
            return "";
        }

        public void RemoveValue(string key)
        {
            Configuration config;
            SettingElementCollection settings;
            if (TryGetConfigAndSettings(out config, out settings))
            {
                var element = Get(settings, key);
                if (element != null)
                {
                    settings.Remove(element);
                }
                // Saves even when the key was absent and nothing was removed.
                config.Save();
            }
        }

        public void SetValue(string key, string value)
        {
            Configuration config;
            SettingElementCollection settings;
            if (TryGetConfigAndSettings(out config, out settings))
            {
                var element = Get(settings, key);
                // Unknown keys are never added, and the file is saved only when an existing
                // element was changed.
                if (element != null)
                {
                    //勉强满足下文件树为当前结构，直接赋值否则Save会报节点异常
                    element.Value.ValueXml.InnerText= value;
                    config.Save();
                }
            }
        }
    }

}
