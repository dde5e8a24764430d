/*
 * Describes a printer driver shared by every printer that uses it. GetInstanceFor keeps one
 * instance per lowercase manufacturer-and-name identity in a static table and records each printer
 * using it as a child. XmlPrintTicketDriverInfo instead fills name and manufacturer from a summary
 * element's attributes. Besides data copied from DRIVER_INFO_6, a driver carries capability flags
 * from the database and an in-memory print ticket that PrintTicket copies in and out.
 */
using System.Runtime.InteropServices;
using System.IO;
using Cyrarix.Tools.Win32.PrinterInfo;
using System.Collections.Generic;
using Cyrarix.Tools.Win32;
using System.Xml;
using System.Reflection;
using System;

namespace Cyrarix.Tools.PrintTicket
{
    public class PrintTicketDriverInfo
    {
        /// <summary>
        /// Printers using this driver, keyed by printer name; stays null only when set by
        /// reflection-free paths other than the constructor, which Children handles.
        /// </summary>
        private IDictionary<string, PrintTicketPrinterInfo> mChildren;

        #region  DATA: Computed From DriverInfo
        /* The data members must be protected, so they can be accessed by derivates */
        protected string mManufacturer, mName, mOEMUrl, mProvider, mHwID, mArchitecture;
        protected DateTime mDate;
        protected ulong mVersion;
        protected bool mAllreadySupported;
        #endregion

        #region  DATA: From Ticket Database
        [Serialization(Transient = true)]
        protected bool mForeignFeatures;
        protected PrinterCapability mCapabilities, mPartialCapabilities;
        #endregion

        #region  DATA: Computed
        [Serialization(Transient = true)]
        private bool mBackedCapability;
        [Serialization(Transient = true)]
        private readonly Stream mTicketStream;
        #endregion

        [Serialization(Transient = true)]
        public ICollection<PrintTicketPrinterInfo> Children
        {
            // Gives the live Values view, or a fresh empty list when no children table exists, so
            // it never returns null.
            get
            {
                if (this.mChildren == null)
                {
                    return new List<PrintTicketPrinterInfo>();
                }
                return mChildren.Values;
            }
        }

        #region  PROP: From DriverInfo
        public ulong Version { get { return mVersion; } }
        public DateTime Date { get { return mDate; } }
        public string Architecture { get { return mArchitecture; } }
        public string HwID { get { return mHwID; } }
        public string Provider { get { return mProvider; } }
        public string OEMUrl { get { return mOEMUrl; } }
        public string Name { get { return mName; } }
        public string Manufacturer { get { return mManufacturer; } }
        #endregion

        #region  PROP: From Ticket Database
		public PrinterCapability PartialCapabilities { get {
			return mPartialCapabilities;
		} set {
			this.mPartialCapabilities = value;
		} }

		public virtual PrinterCapability Capabilities {
			get {
				return mCapabilities;
			}
			set {
				mCapabilities = value;
			}
		}

		public bool AllreadySupported
		{
			get { return mAllreadySupported; }
			set { mAllreadySupported = value; }
		}
		#endregion

		#region  PROP: Computed
		[Serialization(Transient=true)]
		public object PrintTicket
		{
			// Each read returns a new MemoryStream at position 0 holding a copy, so callers may
			// read or dispose it without touching the stored ticket.
			get {
				Stream copy = new MemoryStream();
				if (mTicketStream != null) {
					mTicketStream.Position = 0;
					StreamTools.CopyStream(mTicketStream,copy);
					copy.Position = 0;
				}
				return copy;
			}
			// Ignores anything but a readable stream. Otherwise it replaces the stored content
			// with the source's whole content from position 0 and leaves the source rewound; the
			// source must be seekable, since its Position is set.
			set {
				if (!(value is Stream)) {
					return;
				}
				Stream str = value as Stream;
				if (!str.CanRead) {
					return;
				}
				mTicketStream.Position = 0;
				mTicketStream.SetLength(0);
				str.Position = 0;
				StreamTools.CopyStream(str,mTicketStream);
				str.Position = 0;
			}
		}

		[Serialization(Transient=true)]
		public bool ForeignFeatures
		{
			get { return mForeignFeatures; }
			set { mForeignFeatures = value; }
		}

		[Serialization(Transient = true)]
		public bool BackedCapability
		{
			get { return mBackedCapability; }
			set { mBackedCapability = value; }
		}
		#endregion

		#region  Initialization
		protected PrintTicketDriverInfo(DRIVER_INFO_6 di) {
			mChildren = new Dictionary<string,PrintTicketPrinterInfo>();
			mManufacturer = di.pszMfgName;
			mName = di.pName;
			mOEMUrl = di.pszOEMUrl;
			mProvider = di.pszProvider;
			// Joins the two FILETIME halves. The uint casts keep a low half such as 0x80000000
			// from sign-extending across the high bits. FromFileTime returns local time.
			mDate = DateTime.FromFileTime(((long)(uint)(di.ftDriverDate.dwHighDateTime) << 32) | (uint)(di.ftDriverDate.dwLowDateTime));
            mVersion = di.dwlDriverVersion;
			mHwID = di.pszHardwareID;
			mArchitecture = OperatingSystem.GetArchString();
			mTicketStream = new MemoryStream();
			mForeignFeatures = false;
		}

        /// <summary>
        /// Produces lowercase "manufacturer|name"; e.g. "Acme Corp" and "Laser 5" give "acme
        /// corp|laser 5". A null part becomes empty in the concatenation, so a null name gives
        /// "acme corp|".
        /// </summary>
        private static string GenerateIdentity(DRIVER_INFO_6 di)
        {
            string manufacturer = di.pszMfgName;
            string name = di.pName;

            return (manufacturer != null ? manufacturer.ToLower() : manufacturer) + "|" + (name != null ? name.ToLower() : name);
        }

		/* Add a new driver info, using identity to identify a driver. If the driver for given identity is known, it is referenced. Else a new instance is created. */
		public static PrintTicketDriverInfo GetInstanceFor(PrintTicketPrinterInfo child, DRIVER_INFO_6 di) {
            PrintTicketDriverInfo retVal;

			string identity = PrintTicketDriverInfo.GenerateIdentity(di);
            
            // The lock makes concurrent callers with the same identity share one instance and
            // keeps child registration consistent.
            lock (mInstances)
            {
                if (mInstances.ContainsKey(identity))
                {
                    retVal = mInstances[identity];
                }
                else
                {
                    retVal = mInstances[identity] = new PrintTicketDriverInfo(di);
                }

                // A second printer with an already registered name is not added; the first printer
                // object stays.
                if (!retVal.mChildren.ContainsKey(child.PrinterName))
                {
                    retVal.mChildren.Add(child.PrinterName, child);
                }
            }

			return retVal;
		}

		/* Determine wether the driver given as parameter is allready known by VIP */
		public static bool IsAllreadyKnownDriver(DRIVER_INFO_6 di) {
            bool retVal;
            lock (mInstances)
            {
                retVal = mInstances.ContainsKey(PrintTicketDriverInfo.GenerateIdentity(di));
            }
            return retVal;
		}

		#endregion

		#region static
		private static IDictionary<string,PrintTicketDriverInfo> mInstances = new Dictionary<string,PrintTicketDriverInfo>();
		#endregion

	}

	public class XmlPrintTicketDriverInfo : PrintTicketDriverInfo
	{
        // ATTRIBUTE=> MEMBER
        private static KeyValuePair<string, string>[] conversionTbl = new KeyValuePair<string, string>[]{
            new KeyValuePair<string, string>("Manufacturer","Manufacturer"),
            new KeyValuePair<string, string>("DriverName", "Name")
        };

		/// <summary>
		/// Starts from an empty DRIVER_INFO_6, so other fields keep defaults. Each attribute named
		/// in conversionTbl is written by reflection to the m-prefixed field, e.g. DriverName="X1"
		/// sets mName; other attributes are ignored.
		/// </summary>
		public XmlPrintTicketDriverInfo(XmlNode node) : base(new DRIVER_INFO_6()) {
            this.BackedCapability = false;
            foreach (XmlAttribute c in node.Attributes)
            {
                foreach (KeyValuePair<string, string> pair in conversionTbl)
                {
                    if (c.Name == pair.Key)
                    {
                        // Searching from the runtime type with NonPublic and Instance still finds
                        // the protected fields declared in the base class.
                        FieldInfo fi = this.GetType().GetField("m" + pair.Value, BindingFlags.NonPublic | BindingFlags.Instance);
                        if (fi != null)
                        {
                            try
                            {
                                // Both target fields are strings, so ChangeType passes the text
                                // through; FormatException is ignored.
                                fi.SetValue(this, Convert.ChangeType(c.Value, fi.FieldType));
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
	}
}
