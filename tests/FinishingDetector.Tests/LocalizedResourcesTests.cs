/*
 * Exercises LocalizedResources and its ResString and ResObject wrappers against the
 * FinishingDetector.Tests.Strings resource set, which each test's constructor loads and Dispose
 * releases. The tests cover line-break handling, empty results for missing or null keys, and the
 * fact that loaded resources are tied to the thread that called Initialize.
 */
using System;
using System.Threading;
using DalroTo.Common.Localization;
using Xunit;

namespace FinishingDetector.Tests
{
    public class LocalizedResourcesTests : IDisposable
    {
        /// <summary>
        /// A literal backslash followed by n, not a line break; GetString turns it into
        /// Environment.NewLine, while GetObject returns it unchanged.
        /// </summary>
        const string TwoLines = "Line1" + "\\n" + "Line2";

        public LocalizedResourcesTests()
        {
            Assert.True(LocalizedResources.Initialize("FinishingDetector.Tests.Strings"));
        }

        public void Dispose()
        {
            LocalizedResources.Cleanup();
        }

        /// <summary>
        /// Runs func on a fresh thread and waits for it with Join, so the captured result is
        /// written before it is read back.
        /// </summary>
        static T OnOtherThread<T>(Func<T> func)
        {
            T result = default(T);
            Thread thread = new Thread(() => result = func());
            thread.Start();
            thread.Join();
            return result;
        }

        [Fact]
        public void StringsTurnBackslashNIntoLineBreaksAndObjectsComeAsStored()
        {
            Assert.Equal("Line1" + Environment.NewLine + "Line2", LocalizedResources.GetString("TwoLines"));
            Assert.Equal(TwoLines, LocalizedResources.GetObject("TwoLines"));
            Assert.Equal("Line1" + Environment.NewLine + "Line2", new ResString("TwoLines").ResContent);
            Assert.Equal(TwoLines, new ResObject("TwoLines").ResContent);
        }

        [Fact]
        public void UnknownAndNullKeysGiveEmptyResults()
        {
            var logs = LogCapture.Start();
            Assert.Equal("", LocalizedResources.GetString("Missing"));
            // Single also proves that the failed string lookup wrote exactly one log entry up to
            // this point.
            Assert.StartsWith("LocalizedResources.cpp|Error|LocalizedResources.cpp:81 Loading string resource 'Missing' failed", Assert.Single(logs));
            Assert.Null(LocalizedResources.GetObject("Missing"));
            Assert.Equal("", LocalizedResources.GetString(null));
            Assert.Null(LocalizedResources.GetObject(null));
        }

        [Fact]
        public void ResourcesBelongToTheThreadThatInitializedThem()
        {
            Assert.Equal("", OnOtherThread(() => LocalizedResources.GetString("TwoLines")));
            Assert.Null(OnOtherThread(() => new ResObject("TwoLines").ResContent));
            // Another thread's own Initialize and Cleanup must not disturb the resources this
            // thread loaded, as the next assertion checks.
            OnOtherThread(() =>
            {
                LocalizedResources.Initialize("FinishingDetector.Tests.Strings");
                LocalizedResources.Cleanup();
                return LocalizedResources.GetObject("TwoLines");
            });
            Assert.Equal(TwoLines, LocalizedResources.GetObject("TwoLines"));
            LocalizedResources.Cleanup();
            // After this thread's Cleanup, the same key that resolved a line earlier gives an
            // empty string.
            Assert.Equal("", LocalizedResources.GetString("TwoLines"));
        }
    }
}
