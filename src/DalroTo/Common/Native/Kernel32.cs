/*
 * Declares global-memory locking, which is used in pairs of lock then unlock, and the current
 * thread id, which serves as the target for User32.PostThreadMessage.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace DalroTo.Common.Native
{
    public class Kernel32
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern UInt32 GetCurrentThreadId();
    }
}
