/*
 * Checks that DbgLog, Logger and Logging.GetLogger all write through NLog, reading back logger
 * name, level and text via LogCapture's logger|level|message layout. Parallel runs are off because
 * tests share LogCapture's static target, the global NLog configuration, and LanguageTests'
 * registry key and config file.
 */
using System.Linq;
using Cyrarix.FinishingDetector;
using DalroTo.Common.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FinishingDetector.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void DbgLogAndLoggerWriteThroughNLog()
        {
            var logs = LogCapture.Start();
            // DbgLog logs under the file name and prefixes the message with file:line, giving
            // Print.cs|Info|Print.cs:42 printed 3 pages.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "Print.cs", 42, "printed {0} pages", 3);
            new Logger("Spooler").Warn("queue {0} stalled", "A");
            Logging.GetLogger().Fatal("giving up");
            Assert.Equal(new[] { "Print.cs|Info|Print.cs:42 printed 3 pages", "Spooler|Warn|queue A stalled", "FinishingDetector|Fatal|giving up" }, logs);
        }

        [Fact]
        public void LevelsOutsideTraceToFatalAreDroppedAndEmptyNamesUseTheDefaultLogger()
        {
            var logs = LogCapture.Start();
            // Levels 0 and 6 fall outside Trace to Fatal and produce no entry, as the expected
            // list shows.
            DbgLog.GetInstance().Log((DbgLog.LogLevel)0, "a.cs", 1, "zero");
            DbgLog.GetInstance().Log((DbgLog.LogLevel)6, "a.cs", 1, "six");
            new Logger(null).Trace("nameless");
            new Logger("").Error("empty");
            Assert.Equal(new[] { "TPLogger|Trace|nameless", "TPLogger|Error|empty" }, logs);
        }
    }
}
