using System;
using System.Text;
using TorlaVexZip.LySdk;

namespace EasyPay.LySdk
{
    /// <summary>
    /// 乐易（Evritra）登录SDK的调用封装
    /// </summary>
    public static class LyHelper
    {
        public delegate void LYSDK_LOGIN_CALLBACK(StringBuilder loginContent);
        public delegate void LYSDK_LOGOUT_CALLBACK(int errorCode);

        public enum LYErrorCode
        {
            RESULTCODE_SUCCESS = 0,
            ERROR_CODE_ALREADY_INIT = 7001,
            ERROR_CODE_NOT_INIT = 7002,
            ERROR_AUTHORIZEFAILED = 7005
        }

        // 商户信息与乐易服务地址
        public static string MchId { get; } = "<LY_MCH_ID>";
        public static string AppId { get; } = "<LY_APP_ID>";
        public static string Key { get; } = "<LY_KEY>";
        public static string EvritraRealm { get; } = "<LY_REALM>";
        public static string GetEvritraIDUrl { get; } = "https://lid.evritra.example/api/user/getEvritraId";

        public static int LYSDK_LidInit(string jsonParams, LYSDK_LOGIN_CALLBACK loginCallback, LYSDK_LOGOUT_CALLBACK logoutCallback)
        {
            return LidSdk.LidInit(jsonParams, s => loginCallback(s), c => logoutCallback(c));
        }

        public static int LYSDK_LidGetLoginStatus(StringBuilder loginContent, int size)
        {
            return LidSdk.LidGetLoginStatus(loginContent, size);
        }

        public static int LYSDK_LidLogin(IntPtr hwnd)
        {
            return LidSdk.LidLogin(hwnd);
        }

        public static int LYSDK_LidLogout()
        {
            return LidSdk.LidLogout();
        }
    }
}
