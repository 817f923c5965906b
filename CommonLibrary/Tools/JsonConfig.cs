using Newtonsoft.Json;
using System;
using System.IO;

namespace CommonLibrary.Tools
{
    /// <summary>
    /// 以 JSON 文件保存配置对象；路径为空时使用 %AppData%\PDFConvert\{类型名}.json
    /// </summary>
    public static class JsonConfig
    {
        private static string GetPath<T>(string path)
        {
            return string.IsNullOrEmpty(path)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PDFConvert", typeof(T).Name + ".json")
                : path;
        }

        /// <summary>
        /// 读取配置；文件不存在时保留传入的对象并视为成功
        /// </summary>
        public static (bool success, string msg) LoadConfig<T>(ref T config, string path)
        {
            try
            {
                string file = GetPath<T>(path);
                if (File.Exists(file))
                {
                    config = JsonConvert.DeserializeObject<T>(File.ReadAllText(file));
                }
                return (true, string.Empty);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        public static (bool success, string msg) SaveConfig<T>(T config, string path, bool indented)
        {
            try
            {
                string file = GetPath<T>(path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonConvert.SerializeObject(config, indented ? Formatting.Indented : Formatting.None));
                return (true, string.Empty);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }
    }
}
