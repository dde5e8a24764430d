using System;

namespace Cyrarix.Tools.PrintTicket
{
    /// <summary>
    /// The finishing features a driver backs. The values come as numbers from the features file.
    /// </summary>
    [Flags]
    public enum PrinterCapability
    {
        None = 0
    }
}
