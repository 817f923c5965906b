using Newtonsoft.Json;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CommonLibrary.Tools
{
    public static class Utils
    {
        /// <summary>
        /// 取字符串中的第一个数字，如 "¥99.00" 得 99；空串或无数字得 0
        /// </summary>
        public static double GetDoubleFromString(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }
            Match match = Regex.Match(str, @"-?\d+(\.\d+)?");
            return match.Success ? double.Parse(match.Value, CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>
        /// 深拷贝（经 JSON 序列化往返）
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }
    }
}
