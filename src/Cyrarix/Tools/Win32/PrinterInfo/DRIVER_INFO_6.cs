using System.Runtime.InteropServices;

namespace Cyrarix.Tools.Win32.PrinterInfo
{
    /// <summary>
    /// The members of a printer driver's DRIVER_INFO_6 that the print-ticket toolkit reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DRIVER_INFO_6
    {
        public string pName;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftDriverDate;
        public ulong dwlDriverVersion;
        public string pszMfgName;
        public string pszOEMUrl;
        public string pszHardwareID;
        public string pszProvider;
    }
}
