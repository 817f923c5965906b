using CommonLibrary.Interfaces;
using EasyPay.Enums;
using EasyPay.Tool;
using System;
using System.Configuration;
using System.Linq;

namespace EasyPay
{
    public static class LocalDataFactory
    {
        /// <summary>
        /// 乐易联运（插件）环境下写入 PDFConverter 的 user.config，否则写入本程序的用户设置
        /// </summary>
        public static LocalData GetLocalDataByCurrentEnv()
        {
            if (UserAccountHelper.CurrentLoginWay == LoginWay.EvritraSDK)
            {
                return new EvritraPlugToPDFConverterLocalData();
            }
            return new SettingsLocalData();
        }

        /// <summary>
        /// EasyPay.Properties.Settings 中的用户设置，键名不区分大小写
        /// </summary>
        private class SettingsLocalData : LocalData
        {
            private static SettingsProperty Find(string key)
            {
                return Properties.Settings.Default.Properties.Cast<SettingsProperty>()
                    .FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
            }

            public string GetValue(string key)
            {
                var property = Find(key);
                return property == null ? "" : Properties.Settings.Default[property.Name]?.ToString();
            }

            public void SetValue(string key, string value)
            {
                var property = Find(key);
                if (property != null)
                {
                    Properties.Settings.Default[property.Name] = value;
                    Properties.Settings.Default.Save();
                }
            }

            public void RemoveValue(string key)
            {
                SetValue(key, null);
            }
        }
    }
}
