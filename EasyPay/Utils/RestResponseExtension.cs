using RestSharp;
using System.Net;
using System.Reflection;

namespace EasyPay.Utils
{
    public static class RestResponseExtension
    {
        /// <summary>
        /// HTTP 200、无异常、有数据，且数据带 succ 时 succ 为 true
        /// </summary>
        public static bool IsNetResultOK<T>(this IRestResponse<T> restResponse)
        {
            if (restResponse.StatusCode != HttpStatusCode.OK || restResponse.ErrorException != null || restResponse.Data == null)
            {
                return false;
            }
            PropertyInfo property = typeof(T).GetProperty("succ");
            return property == null || bool.TryParse(property.GetValue(restResponse.Data)?.ToString(), out bool result) && result;
        }
    }
}
