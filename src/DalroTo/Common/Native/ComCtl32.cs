/*
 * Declares the common-controls initialization call and the values needed to create and drive an IP
 * address edit control. The static constructor assigns the constants before the first use of any
 * member. The caller fills INITCOMMONCONTROLSEX, with dwSize set to the structure's size and dwICC
 * holding ICC_INTERNET_CLASSES, before creating a window of class WC_IPADDRESS.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace DalroTo.Common.Native
{
    public class ComCtl32
    {
        #region WIN32 API calls
        [DllImport("ComCtl32.dll", SetLastError = true)]
        public static extern bool InitCommonControlsEx([In, MarshalAs(UnmanagedType.Struct)] ref INITCOMMONCONTROLSEX lpInitCtrls);

        #endregion WIN32 API calls

        #region Windows .NET mapping structures

        
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct INITCOMMONCONTROLSEX
        {
            public uint dwSize;
            public uint dwICC;
        }

        public static String WC_IPADDRESS;
        public static UInt32 ICC_INTERNET_CLASSES;
        public static UInt32 WM_REFLECT;
        public static UInt32 IPM_CLEARADDRESS;
        public static UInt32 IPM_SETADDRESS;
        public static UInt32 IPM_GETADDRESS;
        public static UInt32 IPM_SETRANGE;
        public static UInt32 IPM_SETFOCUS;
        public static UInt32 IPM_ISBLANK;

        #endregion Windows .NET mapping structures

        #region WIN32 API Constant

        static ComCtl32()
        {
            ICC_INTERNET_CLASSES = 0x00000800; 

            WC_IPADDRESS = "SysIPAddress32";

            WM_REFLECT = 0x00002000;

            // IPM_CLEARADDRESS is User32.WM_USER (0x0400) plus 0x64, and the five messages after
            // it count up by one.
            IPM_CLEARADDRESS = 0x0464;
            IPM_SETADDRESS =   0x0465;  // lParam = TCP/IP address 
            IPM_GETADDRESS =   0x466;   // lParam = LPDWORD 
            IPM_SETRANGE =     0x467;   // wParam = field, lParam = range 
            IPM_SETFOCUS =     0x468;   // wParam = field 
            IPM_ISBLANK =      0x469;
        }

        #endregion WIN32 API Constant
    }
}
