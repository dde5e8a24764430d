using System.Runtime.InteropServices;

namespace Cyrarix.Tools
{
    public static class OperatingSystem
    {
        /// <summary>
        /// The operating system's architecture, such as "X64" or "X86".
        /// </summary>
        public static string GetArchString()
        {
            return RuntimeInformation.OSArchitecture.ToString();
        }
    }
}
