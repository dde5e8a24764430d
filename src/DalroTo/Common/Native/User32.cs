/*
 * Declares window messaging and desktop device-context calls, together with the style and message
 * constants they use. SendMessage waits for the window to process the message, while PostMessage
 * and PostThreadMessage queue it and return at once. The thread id for PostThreadMessage can come
 * from Kernel32.GetCurrentThreadId. A device context taken with GetWindowDC is given back with
 * ReleaseDC on the same window handle.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace DalroTo.Common.Native
{
    public class User32
    {
        #region WIN32 API

        [DllImport("User32.dll", SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 uMsg, IntPtr wParam, IntPtr lParam);

        [DllImport("User32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, UInt32 uMsg, IntPtr wParam, IntPtr lParam);

        [DllImport("User32.dll", SetLastError = true)]
        public static extern bool PostThreadMessage(UInt32 uThreadId, UInt32 uMessage, IntPtr wParam, IntPtr lParam);

        [DllImport("User32.dll", SetLastError = true)]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("User32.dll", SetLastError = true)]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("User32.dll", SetLastError = true)]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        #endregion WIN32 API

        #region WIN32 APi Constant

        public static UInt32 WS_CHILD;
        public static UInt32 WS_VISIBLE;
        public static UInt32 WS_TABSTOP;

        public static UInt32 WS_EX_RIGHT;
        public static UInt32 WS_EX_LEFT;
        public static UInt32 WS_EX_RTLREADING;
        public static UInt32 WS_EX_LTRREADING;
        public static UInt32 WS_EX_LEFTSCROLLBAR;
        public static UInt32 WS_EX_RIGHTSCROLLBAR;
        public static UInt32 WS_EX_NOPARENTNOTIFY;
        public static UInt32 WS_EX_CLIENTEDGE;

        public static UInt32 CS_VREDRAW;
        public static UInt32 CS_HREDRAW;
        public static UInt32 CS_DBLCLKS;
        public static UInt32 CS_GLOBALCLASS;

        public static UInt32 WM_PAINT;
        public static UInt32 WM_USER;
        public static UInt32 WM_GETFONT;
        public static UInt32 WM_SETFONT;
        public static UInt32 WM_QUIT;

        /// <summary>
        /// Assigns every constant before the first use of any User32 member.
        /// </summary>
        static User32()
        {
            // WndCreateEx Style
            WM_QUIT = 0x0012;
            WM_SETFONT = 0x0030;
            WM_GETFONT = 0x0031;
            // WM_USER is the base for private message numbers; the IPM messages in ComCtl32 start
            // 0x64 above it.
            WM_USER = 0x0400;
            WM_PAINT = 0x000F;

            // Class styles are bit flags that are combined with OR.
            CS_GLOBALCLASS = 0x4000;
            CS_DBLCLKS = 0x0008;
            CS_HREDRAW = 0x0002;
            CS_VREDRAW = 0x0001;

            WS_EX_CLIENTEDGE = 0x00000200;
            WS_EX_NOPARENTNOTIFY = 0x00000004;
            // WS_EX_RIGHTSCROLLBAR, WS_EX_LTRREADING and WS_EX_LEFT are 0, so OR-ing them into a
            // style changes nothing; each names the default of its pair.
            WS_EX_RIGHTSCROLLBAR = 0x00000000;
            WS_EX_LEFTSCROLLBAR = 0x00004000;
            WS_EX_LTRREADING = 0x00000000;
            WS_EX_RTLREADING = 0x00002000;
            WS_EX_LEFT = 0x00000000;
            WS_EX_RIGHT = 0x00001000;

            WS_TABSTOP = 0x00010000;
            WS_VISIBLE = 0x10000000;
            WS_CHILD = 0x40000000;
        }

        #endregion WIN32 APi Constant
    }
}
