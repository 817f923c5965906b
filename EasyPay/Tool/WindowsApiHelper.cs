using System;
using System.Runtime.InteropServices;

namespace EasyPay.Tool
{
    public static class WindowsApiHelper
    {
        private const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// 以 WM_COPYDATA 把消息发给标题为 windowName 的窗口；找不到窗口返回 false
        /// </summary>
        public static bool SendMessagetToOherWindow(string windowName, string message)
        {
            IntPtr hwnd = FindWindow(null, windowName);
            if (hwnd == IntPtr.Zero)
            {
                return false;
            }
            var data = new COPYDATASTRUCT { dwData = IntPtr.Zero, cbData = (message.Length + 1) * 2, lpData = message };
            SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, ref data);
            return true;
        }
    }
}
