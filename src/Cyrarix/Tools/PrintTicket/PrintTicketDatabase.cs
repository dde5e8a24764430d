/*
 * Loads a driver summary and an optional features file and serves driver records from them.
 * NativeDatabase's constructor records the source, reads the summary either from a compressed
 * resource in a library file or through the plain-XML path, and copies the features file into
 * memory. PrintTicketDatabase fills its driver list lazily on first lookup. ReadSummary first
 * builds a hash-keyed capability table from the features XML, then creates an
 * XmlPrintTicketDriverInfo per driver element and assigns its capabilities from that table.
 * GetInstalledDatabaseVersion separately reads an installed product's version from the Windows
 * Installer registry keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.IO.Compression;
using System.Xml;
using Cyrarix.FinishingDetector.PInvoke;
using Cyrarix.FinishingDetector;
using System.Xml.XPath;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace Cyrarix.Tools.PrintTicket
{
    public partial class NativeDatabase
    {
        protected Stream mDatabase, mSum, mFeatures;
        protected DatabaseType mSourceType;
        protected string mSourceName;
        protected string mSourceVersion;

        /// <summary>
        /// Throws FileNotFoundException when sourceFile does not exist, before any loading. A
        /// missing features file is only logged; mFeatures then stays null and ReadSummary assigns
        /// no capabilities.
        /// </summary>
        protected NativeDatabase(DatabaseType type, string sourceFile, string featureFile, string sourceVersion)
        {
            mSourceType = type;
            mSourceName = sourceFile != null ? Path.GetFileName(sourceFile) : "!unknown!";
            mSourceVersion = sourceVersion;

            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException("File does not exist: " + sourceFile);
            }

            // A type other than these two leaves mSum null, so ReadSummary returns without adding
            // drivers.
            switch (type)
            {
                case DatabaseType.EncryptedAndCompressedDll:
                    InitializeFromDLL(sourceFile);
                    break;
                case DatabaseType.NativeXml:
                    InitializeFromPlainXml(sourceFile);
                    break;
            }

            if (File.Exists(featureFile))
            {
                // The file is copied into memory so its handle closes here and ReadSummary can
                // rewind and reread the content.
                MemoryStream ms = new MemoryStream();
                using (FileStream fs = File.OpenRead(featureFile))
                {
                    StreamTools.CopyStream(fs, ms);
                    fs.Close();
                }
                mFeatures = ms;
            }
            else
            {
                Logging.GetLogger().Warn("Features file not found: {0}", featureFile);
            }
        }

        /*
         * inits the needed data from an Encrypted And Compressed Dlls resource-section
         */
        private void InitializeFromDLL(string fileName)
        {
            // Mapping the file as a data file lets its resources be read without running the
            // library's code.
            IntPtr hLib = Kernel32.LoadLibraryEx(fileName, IntPtr.Zero, Kernel32.LOAD_LIBRARY_AS_DATAFILE);
            if (hLib == IntPtr.Zero)
            {
                throw new Exception(string.Format("Could not load library. Error code: {0}. Path: {1}", Marshal.GetLastWin32Error(), fileName));
            }

            try
            {
                mSum = LoadResource(hLib, "XML_SUMMARY", "XML", true);

            }
            finally
            {
                // Freeing the library straight away still leaves mSum usable, because LoadResource
                // has copied the bytes into a managed array.
                Kernel32.FreeLibrary(hLib);
            }
        }

        /*
         * loads a resource, given its name and its type
         */
        private Stream LoadResource(IntPtr hLib, string resName, string resType, bool decompress)
        {
            // Finds, sizes and copies the resource into a managed array, so the returned stream
            // does not depend on the module staying loaded. With decompress set, the result is a
            // GZipStream, which cannot seek; ReadSummary buffers it for that reason.
            IntPtr hrsc = Kernel32.FindResource(hLib, resName, resType);
            if (hrsc == IntPtr.Zero)
            {
                throw new Exception(string.Format("Could not find resource. Error code: {0}", Marshal.GetLastWin32Error()));
            }

            uint size = Kernel32.SizeofResource(hLib, hrsc);

            IntPtr hResource = Kernel32.LoadResource(hLib, hrsc);

            byte[] data = new byte[size];
            Marshal.Copy(hResource, data, 0, (int)size);

            Stream stream = new MemoryStream(data);
            if (decompress)
            {
                return new GZipStream(stream, CompressionMode.Decompress);
            }
            return stream;
        }
    }

    public class PrintTicketDatabase : NativeDatabase
    {
        private IList<PrintTicketDriverInfo> mDrivers;

        public PrintTicketDriverInfo this[string name]
        {
            // Returns the first driver whose Name equals name exactly (case-sensitive), or null.
            // The summary is read under the lock while the list is empty, so an empty or failing
            // summary is retried on every call; read errors are logged instead of thrown.
            get
            {
                lock (mDrivers)
                {
                    if (mDrivers.Count == 0)
                    {
                        try
                        {
                            this.ReadSummary();
                        }
                        catch (Exception ex)
                        {
                            Logging.GetLogger().Error("Could not read summary file. Seems to be damaged! ({0})", ex.ToString());
                        }
                    }

                    foreach (PrintTicketDriverInfo info in mDrivers)
                    {
                        if (info.Name == name)
                        {
                            return info;
                        }
                    }
                }

                return null;
                
            }
        }

        // source informations
        public string SourceName
        {
            get {
                return mSourceName;
            }
        }

        public string SourceTypeName
        {
            get
            {
                return mSourceType.ToString();
            }
        }

        public string SourceVersionString
        {
            get
            {
                return (mSourceVersion != null) ? mSourceVersion : "";
            }
        }
        // enumerator for ease off use
        public IEnumerable<PrintTicketDriverInfo> Drivers
        {
            get
            {
                // the indexer reads the summary while no driver is known
                _ = this[null];
                // The collection wraps the live list, so drivers added later show through it,
                // while callers cannot change it.
                return new ReadOnlyCollection<PrintTicketDriverInfo>(mDrivers);
            }
        }

        private IDictionary<string, PrinterCapability> mFeaturesDict;

        public PrintTicketDatabase(DatabaseType type,string sourcePath,string featurePath, string sourceVersion):base(type,sourcePath, featurePath, sourceVersion)
        {
            mDrivers = new List<PrintTicketDriverInfo>();
            mFeaturesDict = new Dictionary<string, PrinterCapability>();
        }

        /// <summary>
        /// Searches Installer\Products for a product whose ProductName starts with a fixed prefix,
        /// ignoring case, and unpacks its Version DWORD: the top 8 bits give major, the next 8
        /// minor and the low 16 build. Example: 0x01020005 becomes 1.2.5.0. Returns null when the
        /// key or product is absent.
        /// </summary>
        public static Version GetInstalledDatabaseVersion()
        {
            RegistryKey root = Registry.ClassesRoot.OpenSubKey("Installer\\Products");
            if (root == null)
            {
                return null;
            }

            string[] subKeyNames = root.GetSubKeyNames();
            // The using block disposes root after the loop, including on the early return.
            using (root)
            foreach(string subKey in subKeyNames) {
                using (RegistryKey rk = root.OpenSubKey(subKey))
                {
                    if (rk == null)
                    {
                        continue;
                    }
                    // read relevant keys
                    string productName = rk.GetValue("ProductName") as string;
                    if (productName != null && productName.StartsWith("DalroTo Update for Finishing Support",StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // A value that cannot be converted to int throws InvalidCastException,
                            // which is swallowed, and the search moves on to the next subkey.
                            int construct = Convert.ToInt32(rk.GetValue("Version", "0"));
                            return new Version(construct >> 24, (construct >> 16) & 0xff, construct & 0xffff, 0);
                        }
                        catch (InvalidCastException)
                        {
                        }
                    }
                }
            }
            return null;
        }

        private void ReadSummary()
        {
			// Features load before drivers because each driver's capabilities are looked up as it
			// is created. A failure there is logged, and drivers still load with whatever table
			// exists.
			if (mSum == null) {
				return;
			}

			// read features
			XmlDocument featureDoc = null;
			try {
				if (this.mFeatures != null && this.mFeatures.CanRead) {
					featureDoc = new XmlDocument();
					featureDoc.XmlResolver = null;
					if (this.mFeatures.CanSeek) {
						this.mFeatures.Position = 0;
					}
					featureDoc.Load(this.mFeatures);
					this.GenerateFeaturesLookupDictionary(featureDoc);
				}
			} catch (Exception lex) {
				Logging.GetLogger().Error("Exception while loading the features file: {0}", lex.ToString());
			}

			// read drivers from database
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
			
			// A non-seekable summary, as in the GZip case, is copied into memory once and replaces
			// mSum, so later calls can rewind it.
			if (!mSum.CanSeek) {
				MemoryStream buffered = new MemoryStream();
				StreamTools.CopyStream(mSum, buffered);
				mSum = buffered;
			}
			mSum.Position = 0;

            doc.Load(mSum);
			
			XPathNavigator nav = doc.CreateNavigator();
            nav.MoveToRoot();
            // Matches every driver element anywhere in the document that has at least one
            // attribute.
            XPathNodeIterator nl = nav.Select("//driver[@*]");
            foreach (XPathNavigator el in nl)
            {
                if (el.IsNode)
                {
                    XmlPrintTicketDriverInfo xptdi = new XmlPrintTicketDriverInfo(((IHasXmlNode)el).GetNode());
                    mDrivers.Add(xptdi);
                    xptdi.Capabilities = this.GetCapabilitiesFor(xptdi.Manufacturer, xptdi.Name);
                    // True exactly when the features table held a capability other than None for
                    // this manufacturer and name.
                    xptdi.BackedCapability = (xptdi.Capabilities != PrinterCapability.None);
                }
            }
        }

        /// <summary>
        /// Lowercases both strings, joins them with no separator, and looks up the lowercase hex
        /// SHA-1 of their ASCII bytes. Example: "Acme" and "X1" hash "acmex1" into a 40-digit key.
        /// A pair missing from the table gives None, and a null argument throws
        /// NullReferenceException.
        /// </summary>
        private PrinterCapability GetCapabilitiesFor(string manufacturer, string name)
        {
            SHA1 sha1 = SHA1.Create();
            ASCIIEncoding encoder = new ASCIIEncoding();
            manufacturer = manufacturer.ToLowerInvariant();
            name = name.ToLowerInvariant();
            byte[] hash = sha1.ComputeHash(encoder.GetBytes(manufacturer + name));
            string id = BitConverter.ToString(hash).Replace("-", "").ToLower();
            if (mFeaturesDict.ContainsKey(id))
            {
                return mFeaturesDict[id];
            }
            else
            {
                return PrinterCapability.None;
            }

        }

        /// <summary>
        /// Rebuilds the table from every attributed elem element, using its key attribute and its
        /// value attribute parsed as an integer. A non-integer value is skipped. A missing
        /// attribute or a duplicate key throws and stops the loop, and ReadSummary logs it, keeping
        /// the entries read so far.
        /// </summary>
        private void GenerateFeaturesLookupDictionary(XmlDocument doc)
        {
            mFeaturesDict.Clear();
            XPathNavigator nav = doc.CreateNavigator();
            nav.MoveToRoot();
            XPathNodeIterator nl = nav.Select("//elem[@*]");
            foreach (XPathNavigator el in nl)
            {
                if (el.IsNode)
                {
                    XmlNode node = ((IHasXmlNode)el).GetNode();
                    try
                    {
                        mFeaturesDict.Add(node.Attributes["key"].Value, (PrinterCapability)Convert.ToInt32(node.Attributes["value"].Value));
                    }
                    catch (FormatException)
                    {
                        // IGNORED!
                    }
                }
            }
        }
    }
}
