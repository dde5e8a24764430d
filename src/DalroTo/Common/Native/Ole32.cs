/*
 * Declares the call that frees the storage held by a STGMEDIUM structure passed by reference.
 */
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DalroTo.Common.Native
{
    public class Ole32
    {
        [DllImport("Ole32.dll", SetLastError = true)]
        public static extern void ReleaseStgMedium([In, MarshalAs(UnmanagedType.Struct)] ref STGMEDIUM pmedium);
    }
}
