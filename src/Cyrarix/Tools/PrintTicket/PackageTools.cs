/*
 * Writes one stream into a new package file as a single, maximally compressed part named "/" plus
 * fileName, and then returns the package path.
 */
using System;
using System.IO;
using System.IO.Packaging;

namespace Cyrarix.Tools.PrintTicket {
	public static class PackageTools {
		public static string CreateZipFile(string zipFileName, string fileName, Stream input) {

            // FileMode.Create overwrites any existing file at that path.
            using (Package myPackage = Package.Open(zipFileName, FileMode.Create))
            {    
                // The part gets an empty content type, and fileName must form a valid part URI.
                PackagePart part = myPackage.CreatePart(new Uri("/" + fileName, UriKind.RelativeOrAbsolute), string.Empty, CompressionOption.Maximum);
                // Copy the data to the document part.
                Stream outStream = part.GetStream();
                StreamTools.CopyStream(input, outStream);
                outStream.Close();                    
            }
			return zipFileName;
		}
	}
}
