// Example of a print-ticket toolkit caller: database, printer info, bundle, zip and upload.
// Usage: TicketExample.exe <summary.xml or database.dll> <features.xml> <printer name>
//        <manufacturer> <driver name> <print-ticket file> <service URL>
using System;
using System.IO;
using Cyrarix.Tools.PrintTicket;
using Cyrarix.Tools.Win32.PrinterInfo;
using DalroTo.Common.Logging;

namespace TicketExample
{
    /// <summary>
    /// Logging is initialized before the database is opened, so that anything the database logs
    /// while it loads is not dropped.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            DbgLog.GetInstance().Initialize();

            // The type is chosen by the file extension alone, ignoring case: "database.DLL" gives
            // EncryptedAndCompressedDll, while "summary.xml" or any other name gives NativeXml.
            DatabaseType type = args[0].EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                ? DatabaseType.EncryptedAndCompressedDll : DatabaseType.NativeXml;
            PrintTicketDatabase database = new PrintTicketDatabase(type, args[0], args[1], null);

            DRIVER_INFO_6 di = new DRIVER_INFO_6();
            di.pszMfgName = args[3];
            di.pName = args[4];
            // Create shares one driver object among printers whose manufacturer and driver names
            // match, even in different case, as BundleTests show. Setting the driver's members
            // below therefore reaches each printer that shares it.
            PrintTicketPrinterInfo printer = PrintTicketPrinterInfo.Create(args[2], di);
            using (FileStream ticket = File.OpenRead(args[5]))
            {
                printer.Driver.PrintTicket = ticket;
            }
            // The indexer gives null for a driver the database does not hold, so the printer's
            // capabilities are only set for a driver the database knows.
            PrintTicketDriverInfo known = database[args[4]];
            if (known != null)
            {
                printer.Driver.Capabilities = known.Capabilities;
                printer.Driver.BackedCapability = known.BackedCapability;
            }
            // The cast prints the flags as a number, for example 6 for "Acme Finisher 100" in the
            // test data.
            Console.WriteLine("Driver {0}: capabilities {1}", printer.Driver.Name, (int)printer.Driver.Capabilities);

            PrintTicketBundle bundle = new PrintTicketBundle(DateTime.Now, database);
            bundle.AddAttributeElem("Computer", Environment.MachineName);
            bundle.Add(TicketIntegrationType.NotParsable, printer);
            MemoryStream saved = new MemoryStream();
            bundle.Save(saved);
            Console.WriteLine("Hash correct: {0}", PrintTicketBundle.IsHashCorrect(saved));

            // Rewinding is needed because CreateZipFile packs the stream from its current position
            // onward, as ZipHoldsTheRestOfTheStreamAsOnePart shows.
            saved.Position = 0;
            string zip = PackageTools.CreateZipFile(Path.Combine(Path.GetTempPath(), "ticketBundle.zip"), "ticketBundle.xml", saved);
            Console.WriteLine("Zip: {0}", zip);

            Cyrarix.Tools.PrintTicket.Remote.File remote = new Cyrarix.Tools.PrintTicket.Remote.File(new Uri(args[6]));
            // Write reports failure as false, and the program then stops before it queries the
            // service.
            if (!remote.Write(zip))
            {
                Console.WriteLine("Upload failed");
                return;
            }
            // The service is queried by the bare file name, here "ticketBundle.zip".
            string name = Path.GetFileName(zip);
            Console.WriteLine("Service reports size {0}, version {1}", remote.GetFileSize(name), remote.ReadFileVersion(name));
        }
    }
}
