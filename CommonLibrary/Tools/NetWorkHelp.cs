using System.Net.NetworkInformation;

namespace CommonLibrary.Tools
{
    public static class NetWorkHelp
    {
        /// <summary>
        /// 是否有可用的网络连接
        /// </summary>
        public static bool IsConnectInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
