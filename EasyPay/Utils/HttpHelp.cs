using System.Net;
using System.Text;

namespace EasyPay.Utils
{
    public static class HttpHelp
    {
        /// <summary>
        /// GET 网页内容（UTF-8）；失败时抛出异常
        /// </summary>
        public static string GetHtmlContent(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(url);
            }
        }
    }
}
