/*
 * Runs the FileService program in-process on a free localhost port and drives the Remote.File
 * client against it. The tests cover synchronous and asynchronous uploads, size and version
 * queries, a 404 for unknown names, and failure when no server listens. The service starts once,
 * from the static field initializer, and all tests share it and its temporary folder. The last
 * test checks FileVersion formatting, comparison and null handling directly.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cyrarix.Tools.PrintTicket.Remote;
using Xunit;
using RemoteFile = Cyrarix.Tools.PrintTicket.Remote.File;

namespace FinishingDetector.Tests
{
    public class RemoteFileTests
    {
        /// <summary>
        /// Initialized once for the class, so the same service keeps running across every test
        /// here.
        /// </summary>
        static readonly Uri mService = StartService();

        static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused port; stopping the listener
            // releases it for the caller.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static Uri StartService()
        {
            string prefix = "http://localhost:" + FreePort() + "/";
            string folder = Path.Combine(Path.GetTempPath(), "file-service-" + Guid.NewGuid().ToString("N"));
            // A background thread, so the running service does not keep the test process alive
            // after the tests end.
            new Thread(() => FileService.Program.Main(new[] { prefix, folder })) { IsBackground = true }.Start();
            // A fixed half-second wait for the service to start listening; requests sent before
            // that would fail to connect.
            Thread.Sleep(500);
            return new Uri(prefix);
        }

        [Fact]
        public void UploadedFilesReportTheirSizeAndVersion()
        {
            RemoteFile remote = new RemoteFile(mService);
            string program = typeof(Cyrarix.FinishingDetector.InfoForm).Assembly.Location;
            string plain = Path.Combine(Path.GetTempPath(), "plain upload.txt");
            System.IO.File.WriteAllText(plain, "no version here");

            Assert.True(remote.Write(program));
            Assert.True(remote.Write(plain));
            Assert.Equal(new FileInfo(program).Length, remote.GetFileSize(Path.GetFileName(program)));
            // The file holds the 15-character text written above, and its name with a space also
            // has to survive the round trip.
            Assert.Equal(15, remote.GetFileSize("plain upload.txt"));
            Version version = typeof(Cyrarix.FinishingDetector.InfoForm).Assembly.GetName().Version;
            Assert.Equal(version.ToString(), remote.ReadFileVersion(Path.GetFileName(program)).ToString());
            // A text file carries no version resource, so the reported version is zero.
            Assert.True(remote.ReadFileVersion("plain upload.txt").IsZero);
            var missing = Assert.Throws<WebException>(() => remote.GetFileSize("never uploaded.txt"));
            using (HttpWebResponse response = (HttpWebResponse)missing.Response)
            {
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            }
        }

        [Fact]
        public void AsynchronousUploadReportsProgressAndCompletion()
        {
            string file = Path.Combine(Path.GetTempPath(), "async-upload.txt");
            System.IO.File.WriteAllText(file, "sent in the background");
            RemoteFile remote = new RemoteFile(mService);
            ManualResetEvent done = new ManualResetEvent(false);
            Exception error = null;
            long sent = 0;
            remote.UploadProgress += (s, e) => sent = e.BytesSent;
            remote.UploadCompleted += (s, e) => { error = e.Error; done.Set(); };
            Assert.True(remote.Write(file));
            Assert.True(done.WaitOne(10000));
            Assert.Null(error);
            // The text written above is 22 bytes; the last progress report counts more than that,
            // while the stored size below is exactly 22.
            Assert.True(sent > 22);
            Assert.Equal(22, remote.GetFileSize("async-upload.txt"));
        }

        [Fact]
        public void WriteGivesFalseWhenNothingListens()
        {
            RemoteFile remote = new RemoteFile(new Uri("http://localhost:" + FreePort() + "/"));
            // The port was just found free, so no service answers and Write reports failure
            // instead of throwing.
            Assert.False(remote.Write(typeof(RemoteFileTests).Assembly.Location));
        }

        [Fact]
        public void FileVersionRules()
        {
            // The top 16-bit part has its high bit set and prints as a negative number, -32767.
            FileVersion high = FileVersion.FromLong(unchecked((long)0x8001000200030004UL));
            Assert.Equal("-32767.2.3.4", high.ToString());
            FileVersion v = FileVersion.FromVersion(new Version(1, 2, 3, 4));
            Assert.Equal("1.2.3", v.ToString(true));
            Assert.Equal(0, v.Compare(FileVersion.FromVersion(new Version(1, 2, 3, 9))));
            Assert.Equal(-1, v.Compare(FileVersion.FromVersion(new Version(1, 2, 4, 0))));
            Assert.True(FileVersion.FromVersion(null).IsZero);
        }
    }
}
