/*
 * Builds, saves and reads back an XML bundle of print tickets: a ticketBundle root holding one
 * structure element with version data, one hash element, free option elements and one ticket
 * element per added printer. A new bundle is filled through Add and AddAttributeElem. Save then
 * runs FinalizeDocument, which writes a salted MD5 of the whole document into the hash element,
 * and IsHashCorrect later recomputes that value from a loaded file. Loading an existing stream
 * replaces the whole document and rejects structure versions newer than the one this code writes.
 * SerializerDeserializer turns driver properties into option elements by reflection and, for
 * VirtualPrintTicketPrinterInfo, rebuilds a driver from them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Cyrarix.Tools.Win32;
using System.IO;
using System.Xml.XPath;
using System.Reflection;
using System.Security.Cryptography;
using Cyrarix.FinishingDetector;

namespace Cyrarix.Tools.PrintTicket
{
    public class PrintTicketBundle
    {
        /// <summary>
        /// Written into every new structure element and compared with loaded files in
        /// CheckDocument; code holding a lower value rejects bundles written with a higher one.
        /// </summary>
        private const string STRUCTURE_VERSION = "1.0.0";
        /// <summary>
        /// Appended to the document text before hashing in GenerateHash, so a stored hash only
        /// matches when it is recomputed with this same suffix.
        /// </summary>
        private const string MAGIC_SALT = "^´s";
        /// <summary>
        /// When set, FinalizeDocument replaces the text of every stream element but the first with
        /// "...".
        /// </summary>
        private bool mPreview;
        private XmlDocument mXml;
        /// <summary>
        /// FinalizeDocument clears this node and sets its value attribute, so it must belong to
        /// mXml; that is why the loading constructor selects it again.
        /// </summary>
        private XmlNode mHashNode;

        public bool PreviewMode
        {
            get { return mPreview; }
            set { mPreview = value; }
        }

        /// <summary>
        /// Creates an empty bundle: the declaration, then a ticketBundle root with structure and
        /// hash children in that order. mXml.LastChild is then the root, which Add and
        /// AddAttributeElem rely on as the parent.
        /// </summary>
        public PrintTicketBundle(DateTime generationTime, PrintTicketDatabase database)
        {
            mXml = new XmlDocument();
            // With no resolver, loading does not fetch external resources that a document refers
            // to.
            mXml.XmlResolver = null;
            mXml.AppendChild(mXml.CreateXmlDeclaration("1.0", "utf-8", string.Empty));

            XmlElement bundleElem = mXml.CreateElement("ticketBundle");
            XmlElement structElem = mXml.CreateElement("structure");

            mHashNode = mXml.CreateElement("hash");

            structElem.SetAttribute("version", STRUCTURE_VERSION);
            structElem.SetAttribute("assembly", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // DateTime.ToString() uses the current culture, so the stored text depends on the
            // machine's settings.
            structElem.SetAttribute("generated", generationTime.ToString());

            if (database != null)
            {
                // Stored as "name,version"; SourceVersionString gives an empty version when none
                // was supplied.
                structElem.SetAttribute("database", string.Format("{0},{1}", database.SourceName, database.SourceVersionString));
            }

            mXml.AppendChild(bundleElem);
            bundleElem.AppendChild(structElem);
            bundleElem.AppendChild(mHashNode);
        }

        /// <summary>
        /// The chained constructor builds a fresh bundle first, but Load discards it and replaces
        /// every node with the stream's content, so generationTime and database leave nothing
        /// behind here.
        /// </summary>
        public PrintTicketBundle(DateTime generationTime, PrintTicketDatabase database,Stream existingDocument)
            : this(generationTime,database)
        {
            if (existingDocument == null)
            {
                throw new ArgumentNullException("existingDocument");
            }

            // Rewinding lets a stream that the caller already read be loaded in full; a
            // non-seekable stream is read from wherever it currently stands.
            if (existingDocument.CanSeek)
            {
                existingDocument.Position = 0;
            }

            mXml.Load(existingDocument);
            // The hash node from the chained constructor belonged to the discarded tree, so it is
            // looked up again; it is null when the file has no /ticketBundle/hash.
            mHashNode = mXml.SelectSingleNode("/ticketBundle/hash");
            this.CheckDocument();
        }

        /// <summary>
        /// Requires exactly one structure element anywhere in the document, with a version
        /// attribute no newer than STRUCTURE_VERSION; older or equal versions pass.
        /// </summary>
        private void CheckDocument()
        {
            XmlNodeList res = mXml.GetElementsByTagName("structure");
            if (res == null || res.Count != 1)
            {
                throw new InvalidDataException("Could not find the structure-information, or invalid structure-information count");
            }

            XmlNode struc = res[0];
            XmlAttribute attr = struc.Attributes["version"];

            if (attr == null)
            {
                throw new InvalidDataException("Attribute 'version' is not available!");
            }

            if (CompareVersion(attr.Value, STRUCTURE_VERSION) > 0)
            {
                throw new NotSupportedException("The bundle file version is a newer than this assembly supports");
            }
        }

        /// <summary>
        /// Compares the first major.minor.patch triple found in each string field by field as
        /// integers and returns 1, -1 or 0; a string without such a triple counts as 0.0.0.
        /// Example: "1.2.0" against "1.0.0" has equal majors and 2 &gt; 0, so it returns 1 and
        /// CheckDocument throws. "1.0.10" against "1.0.9" also returns 1, because 10 &gt; 9 as
        /// numbers. Digit runs beyond int range throw OverflowException.
        /// </summary>
        private int CompareVersion(string a, string b)
        {
            int a1 = 0, b1 = 0, c1 = 0, a2 = 0, b2 = 0, c2 = 0;
            System.Text.RegularExpressions.Regex rEx = new System.Text.RegularExpressions.Regex("([0-9]+)\\.([0-9]+)\\.([0-9]+)");
            System.Text.RegularExpressions.Match m = rEx.Match(a);
            if (m.Success)
            {
                a1 = Convert.ToInt32(m.Groups[1].Value);
                b1 = Convert.ToInt32(m.Groups[2].Value);
                c1 = Convert.ToInt32(m.Groups[3].Value);
            }
            m = rEx.Match(b);
            if (m.Success)
            {
                a2 = Convert.ToInt32(m.Groups[1].Value);
                b2 = Convert.ToInt32(m.Groups[2].Value);
                c2 = Convert.ToInt32(m.Groups[3].Value);
            }

            if (a1 > a2 || (a1 == a2 && b1 > b2) || (a1 == a2 && b1 == b2 && c1 > c2))
            {
                return 1;
            }
            else if (a1 < a2 || (a1 == a2 && b1 < b2) || (a1 == a2 && b1 == b2 && c1 < c2))
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Repeats the conditions under which FinalizeDocument computed the hash: the hash element
        /// is emptied, the whole document is hashed, and the result is compared as text with the
        /// stored value. Returns false when no hash element carries a value attribute. The stream
        /// must be seekable, because it is rewound first.
        /// </summary>
        public static bool IsHashCorrect(Stream source)
        {
            source.Position = 0;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(source);

            XPathNavigator hashNav = doc.CreateNavigator();
            hashNav = hashNav.SelectSingleNode("//hash[@value]");

            if (hashNav != null && hashNav.IsNode)
            {
                XmlNode hashNode = ((IHasXmlNode)hashNav).GetNode();

                XmlAttribute attr = hashNode.Attributes["value"];
                string originalHash = attr != null ? attr.Value : "";

                // RemoveAll drops the value attribute and any children. This matches
                // FinalizeDocument, which hashes right after clearing the node and before setting
                // the attribute.
                hashNode.RemoveAll();

                return originalHash == GenerateHash(doc);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes &lt;option key="..."&gt;value&lt;/option&gt; under parent. The value is stored as
        /// text, so markup characters are escaped rather than parsed. This serves general bundle
        /// entries directly and, through SerializerDeserializer's delegate, the fields of each
        /// ticket.
        /// </summary>
        private void AddAttributeElem(XmlNode parent, string key, string value)
        {
            XmlElement el = mXml.CreateElement("option");
            el.SetAttribute("key", key);
            el.InnerText = value;
            parent.AppendChild(el);
        }

        /// <summary>
        /// Adds a general entry directly under ticketBundle, the document's last child after the
        /// declaration; GetGeneralData reads these entries back.
        /// </summary>
        public void AddAttributeElem(string key, string value) {
            AddAttributeElem(mXml.LastChild, key, value);
        }

        /// <summary>
        /// Appends one ticket element under the root. It holds option elements for the driver's
        /// serializable properties, a UsedByCount option with the number of printers sharing the
        /// driver, and then a stream element with the driver's print ticket. NotParsable stores the
        /// ticket as CDATA, which SimpleDeserializePTDI can restore; StandardXml parses it into
        /// child markup; any other type leaves the stream element empty.
        /// </summary>
        public void Add(TicketIntegrationType inType, PrintTicketPrinterInfo pInfo)
        {
            XmlNode parent = mXml.LastChild;
            XmlElement root = mXml.CreateElement("ticket");

            // The method group binds to the private three-argument overload, the only one matching
            // the delegate's signature.
            SerializerDeserializer ser = new SerializerDeserializer(this.AddAttributeElem);
            ser.SimpleSerializePTPI(root, pInfo);   
                                   
            this.AddAttributeElem(root, "UsedByCount", Convert.ToString(pInfo.Driver.Children.Count));

            XmlElement str = mXml.CreateElement("stream");
            
            if (inType == TicketIntegrationType.NotParsable)
            {
                XmlCDataSection cdata = this.CreateCDataFromStream((Stream)pInfo.Driver.PrintTicket);
                if (cdata != null)
                {
                    str.AppendChild(cdata);
                }
            }
            else if (inType == TicketIntegrationType.StandardXml)
            {
                // Assigning InnerXml parses the text, so ticket content that is not a well-formed
                // XML fragment throws XmlException here.
                str.InnerXml = this.CreateXMLFromStream((Stream)pInfo.Driver.PrintTicket);
            }

            root.AppendChild(str);
            parent.AppendChild(root);
        }

        /// <summary>
        /// Reads all remaining text from the stream's current position; PrintTicket hands out
        /// copies positioned at 0, so the whole ticket is read. A null stream gives null.
        /// </summary>
        private string CreateXMLFromStream(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }

            StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Returns null for a null stream, so that Add appends nothing to the stream element.
        /// </summary>
        private XmlCDataSection CreateCDataFromStream(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            return mXml.CreateCDataSection(this.CreateXMLFromStream(stream));
        }

        /// <summary>
        /// FinalizeDocument runs before writing so the hash covers the current content. IO failures
        /// are logged and rethrown unchanged; other exceptions pass through without logging.
        /// </summary>
        public void Save(string fileName)
        {
            try
            {
                this.FinalizeDocument();
                mXml.Save(fileName);
            }
            catch (IOException ioex)
            {
                Logging.GetLogger().Fatal(ioex.ToString());
                throw;
            }
        }

        public void Save(Stream output)
        {
            try
            {
                this.FinalizeDocument();
                mXml.Save(output);
            }
            catch (IOException ioex)
            {
                Logging.GetLogger().Fatal(ioex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Collects only option elements sitting directly under the root, mapping each key to its
        /// text; ticket options are excluded because they sit under ticket elements. A duplicate
        /// key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public IDictionary<string, string> GetGeneralData()
        {
            IDictionary<string, string> retVal = new Dictionary<string, string>();
            XmlNodeList nl = mXml.SelectNodes("/ticketBundle/option[@key]");
            foreach (XmlNode el in nl)
            {
                XmlAttribute attr = el.Attributes["key"];
                retVal.Add(attr.Value, el.InnerText);
            }
            return retVal;
        }

        /// <summary>
        /// Wraps each ticket element in a VirtualPrintTicketPrinterInfo, which reads its data from
        /// that node when asked, so the returned objects share nodes with mXml.
        /// </summary>
        public IList<PrintTicketPrinterInfo> GetPrinters()
        {
            IList<PrintTicketPrinterInfo> retVal = new List<PrintTicketPrinterInfo>();
            foreach (XmlNode el in mXml.SelectNodes("/ticketBundle/ticket"))
            {
                retVal.Add(new VirtualPrintTicketPrinterInfo(el));
            }
            return retVal;
        }

        private void FinalizeDocument()
        {
            // Clearing first lets repeated saves hash the same shape each time. GenerateHash runs
            // before SetAttribute stores the value, so the hashed text contains an empty hash
            // element.
            mHashNode.RemoveAll();
            (mHashNode as XmlElement).SetAttribute("value", GenerateHash(mXml));

            // remove remaining data if we are in preview-mode
            if (mPreview)
            {
                XmlNodeList streams = mXml.SelectNodes("//stream");
                if (streams != null)
                {
                    // Counting down to index 1 leaves streams[0] untouched: with three streams,
                    // indices 2 and 1 become "..." and index 0 keeps its ticket.
                    for (int i = streams.Count - 1; i >= 1; i--)
                    {
                        streams[i].InnerText = "...";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the MD5 of the ASCII bytes of the serialized document plus the salt, as 32
        /// uppercase hex digits with the dashes removed.
        /// </summary>
        private static string GenerateHash(XmlDocument xml)
        {
            MD5 m5 = MD5.Create();
            ASCIIEncoding encoder = new ASCIIEncoding();
            m5.ComputeHash(encoder.GetBytes(xml.OuterXml + MAGIC_SALT));
            return BitConverter.ToString(m5.Hash).Replace("-", "");
        }
    }

    /// <summary>
    /// Copies driver data between objects and option elements by reflection; writing goes through
    /// the supplied delegate, and reading needs no delegate.
    /// </summary>
    class SerializerDeserializer
    {
        public delegate void AddAttributeElemDelegate(XmlNode parent, string key, string value);
        private AddAttributeElemDelegate AddAttributeElem;

        public SerializerDeserializer(AddAttributeElemDelegate serializeTarget)
        {
            AddAttributeElem = serializeTarget;
        }

        /// <summary>
        /// Walks the public properties of PrintTicketPrinterInfo, then those of
        /// PrintTicketDriverInfo read from pInfo.Driver. Each property not marked with a single
        /// Transient SerializationAttribute becomes an option named after it. Values pass through
        /// Convert.ToString, so null becomes empty text and DateTime uses the current culture.
        /// </summary>
        public void SimpleSerializePTPI(XmlNode parent, PrintTicketPrinterInfo pInfo)
        {
            PropertyInfo[] pi = typeof(PrintTicketPrinterInfo).GetProperties();
            foreach (PropertyInfo p in pi)
            {
                // GetCustomAttributes(Type, bool) returns an array of the requested attribute
                // type, so the cast gives an array; an unmarked property yields an empty one and
                // is written.
                SerializationAttribute[] atr = p.GetCustomAttributes(typeof(SerializationAttribute), false) as SerializationAttribute[];
                if (atr == null || atr.Length != 1 || !atr[0].Transient)
                {
                    AddAttributeElem(parent, p.Name, Convert.ToString(p.GetValue(pInfo, null)));
                }
            }
            pi = typeof(PrintTicketDriverInfo).GetProperties();
            foreach (PropertyInfo p in pi)
            {
                SerializationAttribute[] atr = p.GetCustomAttributes(typeof(SerializationAttribute), false) as SerializationAttribute[];
                if (atr == null || atr.Length != 1 || !atr[0].Transient)
                {
                    object o = p.GetValue(pInfo.Driver, null);
                    // Enums are written as integers so that SetValueAsApropriateType can read them
                    // back with Enum.ToObject. The unboxing cast needs an int-based enum; any
                    // other underlying type throws InvalidCastException.
                    if (o is Enum)
                    {
                        o = (int) o;
                    }
                    AddAttributeElem(parent, p.Name, Convert.ToString(o));
                }
            }
        }

        /// <summary>
        /// Creates a driver through its first non-public instance constructor with an empty
        /// DRIVER_INFO_6. For each public property it then looks for a field named "m" plus the
        /// property name with its first letter upper-cased (Version becomes mVersion) and sets it
        /// from the option with that key. Properties without such a field or option keep the
        /// constructor's values, and conversion failures are printed to the console and skipped.
        /// </summary>
        public PrintTicketDriverInfo SimpleDeserializePTDI(XmlNode root)
        {
            PrintTicketDriverInfo retVal = null;
            Type t = typeof(PrintTicketDriverInfo);
            ConstructorInfo[] cis = t.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance);
            if (cis != null && cis.Length > 0)
            {
                retVal = (PrintTicketDriverInfo) cis[0].Invoke(new object[] {default(Win32.PrinterInfo.DRIVER_INFO_6)});
            }
               
            PropertyInfo[] pis = t.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                FieldInfo fi = t.GetField("m" + Char.ToUpper(pi.Name[0]) + pi.Name.Substring(1), BindingFlags.NonPublic | BindingFlags.Instance);
                if (fi != null)
                {
                    XmlNode node = root.SelectSingleNode(string.Format("./option[@key='{0}']", pi.Name));
                    if (node != null)
                    {
                        try
                        {
                            SetValueAsApropriateType(fi, retVal, node.InnerText);

                        }
                        catch(Exception ex) {
                            Console.WriteLine("Could not convert and set value from xml: {0}",ex.ToString());
                        }
                    }
                }
            }

            // Only a stream element holding exactly one CDATA node, as NotParsable writes it,
            // restores ticket bytes, encoded as UTF-8; a stream stored as parsed XML leaves the
            // ticket empty.
            XmlNode str = root.SelectSingleNode("./stream");
            if (str.ChildNodes.Count == 1 && str.ChildNodes[0] is XmlCDataSection)
            {
                XmlCDataSection cdata = (XmlCDataSection)str.ChildNodes[0];
                FieldInfo fi = t.GetField("mTicketStream", BindingFlags.NonPublic | BindingFlags.Instance);
                MemoryStream mem = new MemoryStream(new UTF8Encoding().GetBytes(cdata.Data));
                // Reflection can replace the readonly ticket field, which the PrintTicket setter
                // cannot do.
                fi.SetValue(retVal, mem);
            }

            return retVal;
        }

        /// <summary>
        /// Converts text into string, int, ulong, bool, enum (from integer text) or DateTime
        /// (through DateTimeConverter) fields; a field of any other type is left unchanged.
        /// Conversion failures throw to the caller, which logs them.
        /// </summary>
        private static void SetValueAsApropriateType(FieldInfo field, PrintTicketDriverInfo r, string value)
        {
            if (field.FieldType == typeof(string))
            {
                field.SetValue(r, value);
            }
            else if (field.FieldType == typeof(int))
            {
                field.SetValue(r, Convert.ToInt32(value));
            }
            else if (field.FieldType == typeof(ulong))
            {
                field.SetValue(r, Convert.ToUInt64(value));
            }
            else if (field.FieldType == typeof(bool))
            {
                field.SetValue(r, Convert.ToBoolean(value));
            }
            else if (typeof(Enum).IsAssignableFrom(field.FieldType))
            {
                field.SetValue(r, Enum.ToObject(field.FieldType, Convert.ToInt32(value)));
            }
            else if (field.FieldType == typeof(DateTime))
            {
                System.ComponentModel.DateTimeConverter conv = new System.ComponentModel.DateTimeConverter();
                field.SetValue(r, conv.ConvertFromString(value));
            }
        }
    }
}
