/*
 * Stand-in for the LY (Evritra) sign-in SDK that EasyPay's LyHelper calls. There is no LY
 * account service here, so nobody is ever signed in: Init keeps the parameters and callbacks,
 * the login status always reports "not logged in" with an empty token, Login shows nothing and
 * calls no callback, and Logout reports through the logout callback.
 */
using System;
using System.Text;

namespace TorlaVexZip.LySdk
{
    public static class LidSdk
    {
        private static string initParams;
        private static Action<StringBuilder> loginCallback;
        private static Action<int> logoutCallback;

        public static int LidInit(string jsonParams, Action<StringBuilder> login, Action<int> logout)
        {
            initParams = jsonParams;
            loginCallback = login;
            logoutCallback = logout;
            return 0;
        }

        public static int LidGetLoginStatus(StringBuilder buffer, int size)
        {
            string status = "{\"loginInfo\":{\"token\":\"\",\"loginstatus\":false,\"version\":\"1.0\"}}";
            if (initParams == null || status.Length > size)
            {
                return -1;
            }
            buffer.Clear().Append(status);
            return 0;
        }

        public static int LidLogin(IntPtr hwnd)
        {
            return initParams == null ? -1 : 0;
        }

        public static int LidLogout()
        {
            logoutCallback?.Invoke(0);
            return 0;
        }
    }
}
