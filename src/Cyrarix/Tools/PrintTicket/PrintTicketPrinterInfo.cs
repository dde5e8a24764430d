/*
 * Represents a printer and its driver in two forms: Create builds a live one and registers it with
 * the shared PrintTicketDriverInfo for its driver, while VirtualPrintTicketPrinterInfo reads the
 * same data from a ticket element of a saved bundle.
 */
using System.Xml;

using Cyrarix.Tools.Win32;
using Cyrarix.Tools.Win32.PrinterInfo;
using System.Xml.XPath;

namespace Cyrarix.Tools.PrintTicket
{
    public class PrintTicketPrinterInfo
    {
        [Serialization(Transient=true)]
        private string mPrinterName;

        [Serialization(Transient = true)]
        private PrintTicketDriverInfo mDriver;

        [Serialization(Transient=true)]
        public virtual string PrinterName
        {
            get { return mPrinterName; }
        }

        [Serialization(Transient = true)]
        public virtual PrintTicketDriverInfo Driver
        {
            get { return mDriver; }
        }

        public static PrintTicketPrinterInfo Create(string printerName, DRIVER_INFO_6 di)
        {
            PrintTicketPrinterInfo pInfo = new PrintTicketPrinterInfo();
            pInfo.mPrinterName = printerName;
            // The printer name must already be set, because GetInstanceFor uses it as the key when
            // registering this printer as a child.
            pInfo.mDriver = PrintTicketDriverInfo.GetInstanceFor(pInfo, di);
            return pInfo;
        }
    }

    public class VirtualPrintTicketPrinterInfo : PrintTicketPrinterInfo
    {
        private XmlNode mNode;
        private PrintTicketDriverInfo mCachedDrv;

        public override string PrinterName
        {
            get {
                // Queries the ticket node on every call for the option keyed Name, giving an empty
                // string when it is absent.
                XmlNode nd = mNode.SelectSingleNode("./option[@key='Name']");
                if (nd == null)
                {
                    return string.Empty;
                }
                else
                {
                    return nd.InnerText;
                }
            }
        }

        public override PrintTicketDriverInfo Driver
        {
            get {
                if (mCachedDrv == null)
                {
                    // Deserialized once and then cached; the delegate is null because
                    // deserializing never writes options.
                    mCachedDrv = new SerializerDeserializer(null).SimpleDeserializePTDI(mNode);
                }
                return mCachedDrv;
            }
        }

        protected internal VirtualPrintTicketPrinterInfo(XmlNode node) {
            mNode = node;
        }
    }
}
