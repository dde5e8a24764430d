/*
 * Declares two GDI calls and the index values they take. GetDeviceCaps reads one property of a
 * device context, chosen by an index from the first group. GetStockObject returns a handle to a
 * predefined brush, pen, font or palette, chosen from the second group. The device context can
 * come from User32.GetWindowDC and goes back through User32.ReleaseDC. The values are set in the
 * static constructor rather than declared const, so they cannot appear in switch labels or
 * attribute arguments.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;


namespace DalroTo.Common.Native
{
    public class Gdi32
    {
        #region WIN32 API

        /// <summary>
        /// Returns the requested capability as an integer; because SetLastError is set,
        /// Marshal.GetLastWin32Error gives the error code after a failing call.
        /// </summary>
        [DllImport("Gdi32.dll", SetLastError = true)]
        public static extern Int32 GetDeviceCaps(IntPtr hdc, Int32 nIndex);

        /// <summary>
        /// Stock objects are owned by the system and need not be deleted after use.
        /// </summary>
        [DllImport("Gdi32.dll", SetLastError = true)]
        public static extern IntPtr GetStockObject(Int32 fnObject);

        #endregion WIN32 API

        #region WIN32 API Constant

        // Device Capability Constant
        public static int DRIVERVERSION;
        public static int TECHNOLOGY;
        public static int HORZSIZE;
        public static int VERTSIZE;
        public static int HORZRES;
        public static int VERTRES;
        public static int BITSPIXEL;
        public static int PLANES;
        public static int NUMBRUSHES;
        public static int NUMPENS;
        public static int NUMMARKERS;
        public static int NUMFONTS;
        public static int NUMCOLORS;
        public static int PDEVICESIZE;
        public static int CURVECAPS;
        public static int LINECAPS;
        public static int POLYGONALCAPS;
        public static int TEXTCAPS;
        public static int CLIPCAPS;
        public static int RASTERCAPS;
        public static int ASPECTX;
        public static int ASPECTY;
        public static int ASPECTXY;
        public static int LOGPIXELSX;
        public static int LOGPIXELSY;
        public static int SIZEPALETTE;
        public static int NUMRESERVED;
        public static int COLORRES;
        public static int PHYSICALWIDTH;
        public static int PHYSICALHEIGHT;
        public static int PHYSICALOFFSETX;
        public static int PHYSICALOFFSETY;
        public static int SCALINGFACTORX;
        public static int SCALINGFACTORY;
        public static int VREFRESH;
        public static int DESKTOPVERTRES;
        public static int DESKTOPHORZRES;
        public static int BLTALIGNMENT;
        public static int SHADEBLENDCAPS;
        public static int COLORMGMTCAPS;

        // Stock Object Constant
        public static int WHITE_BRUSH;
        public static int LTGRAY_BRUSH;
        public static int GRAY_BRUSH;
        public static int DKGRAY_BRUSH;
        public static int BLACK_BRUSH;
        public static int NULL_BRUSH;
        public static int HOLLOW_BRUSH;

        public static int WHITE_PEN;
        public static int BLACK_PEN;
        public static int NULL_PEN;

        public static int OEM_FIXED_FONT;
        public static int ANSI_FIXED_FONT;
        public static int ANSI_VAR_FONT;
        public static int SYSTEM_FONT;
        public static int DEVICE_DEFAULT_FONT;
        public static int DEFAULT_PALETTE;
        public static int SYSTEM_FIXED_FONT;
        public static int DEFAULT_GUI_FONT;

        public static int DC_BRUSH;
        public static int DC_PEN;

        /// <summary>
        /// Runs once before the first access to any static member of Gdi32, so the fields are
        /// already filled whenever they are read.
        /// </summary>
        static Gdi32()
        {
            // Device Capability Constant
            DRIVERVERSION = 0;
            // Indexes up to ASPECTXY step by two from 0 to 44. The later ones jump to 88 and 90,
            // then to the even values 104 to 108, and finally run one by one from 110 to 121.
            TECHNOLOGY = 2;
            HORZSIZE = 4;
            VERTSIZE = 6;
            HORZRES = 8;
            VERTRES = 10;
            BITSPIXEL = 12;
            PLANES = 14;
            NUMBRUSHES = 16;
            NUMPENS = 18;
            NUMMARKERS = 20;
            NUMFONTS = 22;
            NUMCOLORS = 24;
            PDEVICESIZE = 26;
            CURVECAPS = 28;
            LINECAPS = 30;
            POLYGONALCAPS = 32;
            TEXTCAPS = 34;
            CLIPCAPS = 36;
            RASTERCAPS = 38;
            ASPECTX = 40;
            ASPECTY = 42;
            ASPECTXY = 44;
            LOGPIXELSX = 88;
            LOGPIXELSY = 90;
            SIZEPALETTE = 104;
            NUMRESERVED = 106;
            COLORRES = 108;
            PHYSICALWIDTH = 110;
            PHYSICALHEIGHT = 111;
            PHYSICALOFFSETX = 112;
            PHYSICALOFFSETY = 113; 
            SCALINGFACTORX = 114;
            SCALINGFACTORY = 115;
            VREFRESH = 116;
            DESKTOPVERTRES = 117;
            DESKTOPHORZRES = 118;
            BLTALIGNMENT = 119;
            SHADEBLENDCAPS = 120;
            COLORMGMTCAPS = 121;

            // Stock Object Constant
            WHITE_BRUSH = 0;
            LTGRAY_BRUSH = 1;
            GRAY_BRUSH = 2;
            DKGRAY_BRUSH = 3;
            BLACK_BRUSH = 4;
            NULL_BRUSH = 5;
            // HOLLOW_BRUSH and NULL_BRUSH share the value 5, so either name selects the same stock
            // object.
            HOLLOW_BRUSH = 5;

            WHITE_PEN = 6;
            BLACK_PEN = 7;
            NULL_PEN = 8;

            // The stock indexes run from 0 to 19, with 9 unused.
            OEM_FIXED_FONT = 10;
            ANSI_FIXED_FONT = 11;
            ANSI_VAR_FONT = 12;
            SYSTEM_FONT = 13;
            DEVICE_DEFAULT_FONT = 14;
            DEFAULT_PALETTE = 15;
            SYSTEM_FIXED_FONT = 16;
            DEFAULT_GUI_FONT = 17;

            DC_BRUSH = 18;
            DC_PEN = 19;
        }

        #endregion WIN32 API Constant
    }
}
