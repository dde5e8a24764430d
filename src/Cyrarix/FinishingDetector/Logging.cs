using DalroTo.Common.Logging;

namespace Cyrarix.FinishingDetector
{
    /// <summary>
    /// Hands out the program's logger. Its calls are dropped until DbgLog.Initialize has
    /// succeeded.
    /// </summary>
    public static class Logging
    {
        private const string sLoggerName = "FinishingDetector";
        private static readonly Logger mLogger = new Logger(sLoggerName);

        public static Logger GetLogger()
        {
            return mLogger;
        }
    }
}
