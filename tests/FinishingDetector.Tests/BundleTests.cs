/*
 * Tests how print-ticket bundles are written, read back and zipped. Printer builds a printer info
 * from a driver record, gives it a fixed UTF-8 ticket, and copies capabilities when the database
 * knows the driver. Save writes a bundle to memory and rewinds it, so the result can be
 * hash-checked, reloaded or parsed. The tests cover a round trip with shared drivers and general
 * data, a hash that catches an edit, structure versions that are refused or accepted, zipping from
 * a stream's position, and preview mode.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using Cyrarix.Tools.PrintTicket;
using Cyrarix.Tools.Win32.PrinterInfo;
using Xunit;

namespace FinishingDetector.Tests
{
    public class BundleTests
    {
        const string Ticket = "<PrintTicket version=\"1\"><Feature name=\"Staple\" /></PrintTicket>";

        // Driver instances are shared for the whole process, so each test names its own drivers.
        static PrintTicketPrinterInfo Printer(string printer, string manufacturer, string driver, PrintTicketDatabase db)
        {
            DRIVER_INFO_6 di = new DRIVER_INFO_6 { pszMfgName = manufacturer, pName = driver, dwlDriverVersion = 0x0003000200010000 };
            PrintTicketPrinterInfo info = PrintTicketPrinterInfo.Create(printer, di);
            info.Driver.PrintTicket = new MemoryStream(Encoding.UTF8.GetBytes(Ticket));
            PrintTicketDriverInfo known = db[driver];
            if (known != null)
            {
                info.Driver.Capabilities = known.Capabilities;
            }
            return info;
        }

        static MemoryStream Save(PrintTicketBundle bundle)
        {
            MemoryStream saved = new MemoryStream();
            bundle.Save(saved);
            // Rewinding is needed because IsHashCorrect, the loading constructor and
            // XmlDocument.Load all read from the current position.
            saved.Position = 0;
            return saved;
        }

        [Fact]
        public void BundleRoundTripsPrintersDriversAndGeneralData()
        {
            PrintTicketDatabase db = DatabaseTests.OpenXml();
            DRIVER_INFO_6 acme = new DRIVER_INFO_6 { pszMfgName = "ACME", pName = "ACME FINISHER 100" };
            // Before any printer is created for it, the driver is unknown; after the printers are
            // created it counts as known, even though "ACME FINISHER 100" differs in case from the
            // names used.
            Assert.False(PrintTicketDriverInfo.IsAllreadyKnownDriver(acme));
            PrintTicketPrinterInfo first = Printer("Office 1", "Acme", "Acme Finisher 100", db);
            PrintTicketPrinterInfo second = Printer("Office 2", "acme", "acme finisher 100", db);
            PrintTicketPrinterInfo third = Printer("Hall", "Zeta", "Zeta Plain", db);
            Assert.True(PrintTicketDriverInfo.IsAllreadyKnownDriver(acme));
            // "Acme"/"Acme Finisher 100" and "acme"/"acme finisher 100" give one shared driver,
            // whose Children list both printers in the order they were created.
            Assert.Same(first.Driver, second.Driver);
            Assert.Equal(new[] { "Office 1", "Office 2" }, first.Driver.Children.Select(c => c.PrinterName));
            Assert.Equal(Ticket, new StreamReader((Stream)first.Driver.PrintTicket).ReadToEnd());

            PrintTicketBundle bundle = new PrintTicketBundle(DateTime.Now, db);
            bundle.AddAttributeElem("Computer", "Desk 7");
            bundle.Add(TicketIntegrationType.NotParsable, first);
            bundle.Add(TicketIntegrationType.NotParsable, second);
            bundle.Add(TicketIntegrationType.StandardXml, third);
            MemoryStream saved = Save(bundle);
            Assert.True(PrintTicketBundle.IsHashCorrect(saved));
            // The bundle records the database source as its file name and version,
            // "summary.xml,7", where the 7 comes from OpenXml.
            Assert.Contains("database=\"summary.xml,7\"", Encoding.UTF8.GetString(saved.ToArray()));

            PrintTicketBundle loaded = new PrintTicketBundle(DateTime.Now, db, saved);
            Assert.Equal("Desk 7", loaded.GetGeneralData()["Computer"]);
            var drivers = loaded.GetPrinters().Select(p => p.Driver).ToList();
            // The second Acme printer reports the capitalized name written first, not its own
            // lower-case spelling.
            Assert.Equal(new[] { "Acme Finisher 100", "Acme Finisher 100", "Zeta Plain" }, drivers.Select(d => d.Name));
            // Capabilities 6 come from the database for Acme; Zeta has none.
            Assert.Equal(new[] { 6, 6, 0 }, drivers.Select(d => (int)d.Capabilities));
            Assert.Equal(0x0003000200010000UL, drivers[0].Version);
            Assert.Equal(Ticket, new StreamReader((Stream)drivers[1].PrintTicket).ReadToEnd());

            // A loaded bundle can take more printers and be saved again with a correct hash.
            loaded.Add(TicketIntegrationType.NotParsable, third);
            Assert.True(PrintTicketBundle.IsHashCorrect(Save(loaded)));
            // Saving into a folder that does not exist throws an IOException; the folder is not
            // created.
            Assert.ThrowsAny<IOException>(() => loaded.Save(Path.Combine(Path.GetTempPath(), "no-such-folder", "bundle.xml")));
        }

        [Fact]
        public void ZipHoldsTheRestOfTheStreamAsOnePart()
        {
            MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes("skip<bundle/>"));
            // Skipping the four bytes of "skip" leaves "<bundle/>" as the only content of the
            // zip's single part.
            input.Position = 4;
            string zip = Path.Combine(Path.GetTempPath(), "bundle-test.zip");
            Assert.Equal(zip, PackageTools.CreateZipFile(zip, "bundle.xml", input));
            using (Package package = Package.Open(zip, FileMode.Open, FileAccess.Read))
            {
                PackagePart part = package.GetParts().Single();
                // The part name given as "bundle.xml" becomes the part URI "/bundle.xml".
                Assert.Equal("/bundle.xml", part.Uri.ToString());
                Assert.Equal("<bundle/>", new StreamReader(part.GetStream()).ReadToEnd());
            }
            File.Delete(zip);
        }

        [Fact]
        public void ChangedBundleFailsTheHash()
        {
            // A null database is accepted here, where no printer is added.
            PrintTicketBundle bundle = new PrintTicketBundle(DateTime.Now, null);
            bundle.AddAttributeElem("Computer", "Desk 7");
            // Changing "Desk 7" to "Desk 8" after saving is enough to fail the hash.
            string text = Encoding.UTF8.GetString(Save(bundle).ToArray()).Replace("Desk 7", "Desk 8");
            Assert.False(PrintTicketBundle.IsHashCorrect(new MemoryStream(Encoding.UTF8.GetBytes(text))));
        }

        [Fact]
        public void NewerOrMissingStructureIsRefused()
        {
            Func<string, Stream> xml = s => new MemoryStream(Encoding.UTF8.GetBytes(s));
            // Structure version 1.1.0 is refused with NotSupportedException, a missing structure
            // element gives InvalidDataException, and 0.9.9 loads without an error.
            Assert.Throws<NotSupportedException>(() => new PrintTicketBundle(DateTime.Now, null, xml("<ticketBundle><structure version=\"1.1.0\" /></ticketBundle>")));
            Assert.Throws<InvalidDataException>(() => new PrintTicketBundle(DateTime.Now, null, xml("<ticketBundle />")));
            new PrintTicketBundle(DateTime.Now, null, xml("<ticketBundle><structure version=\"0.9.9\" /></ticketBundle>"));
        }

        [Fact]
        public void PreviewModeKeepsOnlyTheFirstStream()
        {
            PrintTicketDatabase db = DatabaseTests.OpenXml();
            PrintTicketBundle bundle = new PrintTicketBundle(DateTime.Now, db);
            bundle.Add(TicketIntegrationType.NotParsable, Printer("Preview 1", "Preview", "Preview A", db));
            bundle.Add(TicketIntegrationType.NotParsable, Printer("Preview 2", "Preview", "Preview B", db));
            // Preview mode is switched on only after both printers are added and still applies
            // when saving: the first stream keeps the full ticket and the second holds just "...".
            bundle.PreviewMode = true;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(Save(bundle));
            var streams = doc.SelectNodes("//stream").Cast<System.Xml.XmlNode>().ToList();
            Assert.Equal(new[] { Ticket, "..." }, streams.Select(n => n.InnerText));
        }
    }
}
