/*
 * Tests how the print-ticket database opens from a plain summary XML or a resource DLL, each
 * paired with a features file from the test output folder. Data builds paths under the Data
 * folder, and OpenXml opens the XML source with version "7"; BundleTests reuse both. The tests
 * cover driver lookup with capabilities, how the source is described, the installed version read
 * from the Installer products in the registry, and how a missing features file, a missing source,
 * a damaged summary and a DLL without the summary resource are handled.
 */
using System;
using System.IO;
using System.Linq;
using Cyrarix.Tools.PrintTicket;
using Microsoft.Win32;
using Xunit;

namespace FinishingDetector.Tests
{
    public class DatabaseTests
    {
        public static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        public static PrintTicketDatabase OpenXml()
        {
            return new PrintTicketDatabase(DatabaseType.NativeXml, Data("summary.xml"), Data("features.xml"), "7");
        }

        [Fact]
        public void XmlAndDllSourcesGiveTheSameDriversWithCapabilities()
        {
            Assert.Equal(2, OpenXml().Drivers.Count());
            PrintTicketDatabase xml = OpenXml();
            PrintTicketDatabase dll = new PrintTicketDatabase(DatabaseType.EncryptedAndCompressedDll,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database.dll"), Data("features.xml"), null);
            foreach (PrintTicketDatabase db in new[] { xml, dll })
            {
                PrintTicketDriverInfo acme = db["Acme Finisher 100"];
                Assert.Equal("Acme", acme.Manufacturer);
                // Acme has capabilities 6 and BackedCapability set, while Zeta has neither,
                // whichever source is used.
                Assert.Equal(6, (int)acme.Capabilities);
                Assert.True(acme.BackedCapability);
                PrintTicketDriverInfo zeta = db["Zeta Plain"];
                Assert.Equal(PrinterCapability.None, zeta.Capabilities);
                Assert.False(zeta.BackedCapability);
                // Both sources list the drivers in the same order.
                Assert.Equal(new[] { "Acme Finisher 100", "Zeta Plain" }, db.Drivers.Select(d => d.Name));
            }
            // SourceName is the file name without its folder, and the DLL source, opened with a
            // null version, reports an empty version string.
            Assert.Equal(new[] { "summary.xml", "NativeXml", "7" }, new[] { xml.SourceName, xml.SourceTypeName, xml.SourceVersionString });
            Assert.Equal(new[] { "database.dll", "EncryptedAndCompressedDll", "" }, new[] { dll.SourceName, dll.SourceTypeName, dll.SourceVersionString });
        }

        [Fact]
        public void InstalledDatabaseVersionComesFromTheInstallerProducts()
        {
            const string products = @"Installer\Products";
            // Null is expected while no product in the registry matches.
            Assert.Null(PrintTicketDatabase.GetInstalledDatabaseVersion());
            try
            {
                using (RegistryKey other = Registry.ClassesRoot.CreateSubKey(products + @"\A1"))
                {
                    // This product's name does not match, so its version must be ignored.
                    other.SetValue("ProductName", "Another Product");
                    other.SetValue("Version", 0x05000001);
                }
                using (RegistryKey update = Registry.ClassesRoot.CreateSubKey(products + @"\B2"))
                {
                    update.SetValue("ProductName", "DalroTo Update for Finishing Support 2");
                    update.SetValue("Version", 0x0203000A);
                }
                Assert.Equal(new Version(2, 3, 10, 0), PrintTicketDatabase.GetInstalledDatabaseVersion());
            }
            finally
            {
                // Passing false lets cleanup pass silently over a key that was never created, for
                // example when the test failed before creating it.
                Registry.ClassesRoot.DeleteSubKeyTree(products + @"\A1", false);
                Registry.ClassesRoot.DeleteSubKeyTree(products + @"\B2", false);
            }
        }

        [Fact]
        public void MissingFeaturesFileIsLoggedAndDriversComeWithoutCapabilities()
        {
            var logs = LogCapture.Start();
            PrintTicketDatabase db = new PrintTicketDatabase(DatabaseType.NativeXml, Data("summary.xml"), Data("none.xml"), null);
            // A missing features file is only logged as a warning with its path; the database
            // still loads.
            Assert.Equal("FinishingDetector|Warn|Features file not found: " + Data("none.xml"), logs.Single());
            // Without the features file, a known driver comes with no capabilities.
            Assert.Equal(PrinterCapability.None, db["Acme Finisher 100"].Capabilities);
        }

        [Fact]
        public void MissingSourceThrows()
        {
            // A missing summary source, unlike a missing features file, throws
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => new PrintTicketDatabase(DatabaseType.NativeXml, Data("none.xml"), Data("features.xml"), null));
        }

        [Fact]
        public void DamagedSummaryIsLoggedAndGivesNoDriver()
        {
            var logs = LogCapture.Start();
            PrintTicketDatabase db = new PrintTicketDatabase(DatabaseType.NativeXml, Data("damaged.xml"), Data("features.xml"), null);
            // A damaged summary is logged as an Error, and no driver can be looked up from it.
            Assert.Null(db["Acme Finisher 100"]);
            Assert.StartsWith("FinishingDetector|Error|Could not read summary file. Seems to be damaged!", logs.Single());
        }

        [Fact]
        public void DllWithoutTheSummaryResourceIsRefused()
        {
            // This test assembly is a PE file whose resources hold no XML_SUMMARY.
            string dll = typeof(DatabaseTests).Assembly.Location;
            // Assert.Throws needs exactly System.Exception, not a subclass.
            Exception ex = Assert.Throws<Exception>(() => new PrintTicketDatabase(DatabaseType.EncryptedAndCompressedDll, dll, Data("features.xml"), null));
            Assert.StartsWith("Could not find resource.", ex.Message);
        }
    }
}
