using System.Collections.Generic;
using DalroTo.Common.Logging;
using NLog.Config;
using NLog.Targets;

namespace FinishingDetector.Tests
{
    /// <summary>
    /// Points NLog at a memory target and sets DbgLog going, as Program.Main does.
    /// </summary>
    static class LogCapture
    {
        static readonly MemoryTarget mTarget = new MemoryTarget { Layout = "${logger}|${level}|${message}" };

        public static IList<string> Start()
        {
            LoggingConfiguration config = new LoggingConfiguration();
            config.AddRuleForAllLevels(mTarget);
            NLog.LogManager.Configuration = config;
            DbgLog.GetInstance().Initialize();
            mTarget.Logs.Clear();
            return mTarget.Logs;
        }
    }
}
