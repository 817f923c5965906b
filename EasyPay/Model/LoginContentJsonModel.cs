/*
 * Maps a JSON object with a loginInfo member onto a token, a login flag and a version string. The
 * JsonProperty names fix the exact keys, for example loginstatus rather than LoginStatus.
 */
using Newtonsoft.Json;

namespace EasyPay.Model
{
    public class LoginContentJsonModel
    {
        [JsonProperty("loginInfo")]
        public LoginInfo LoginInfo { get; set; }
    }

    public class LoginInfo
    {
        /// <summary>
        /// 用户token
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// 用户是否登录
        /// </summary>
        [JsonProperty("loginstatus")]
        public bool LoginStatus { get; set; }

        /// <summary>
        /// 登录控制器当前版本
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
