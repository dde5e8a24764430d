/*
 * A client for an HTTP service at a base URI that uploads files to "write", reads an eight-byte
 * version from "version" and takes a file's size from the length of a "read" response. Each remote
 * name is cut to its part after the last backslash and URL-encoded. Uploads run synchronously
 * unless UploadCompleted has a subscriber, in which case they start asynchronously. Local files
 * created through GenerateLocalPath are recorded and deleted when the finalizer runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Web;
using Cyrarix.FinishingDetector;

namespace Cyrarix.Tools.PrintTicket.Remote
{
  public class File
  {
    /// <summary>
    /// Endpoint names are appended to this directly, so the base URI must end with a slash.
    /// </summary>
    Uri mService;

    public File(Uri service) {
      mService = service;
      mLocalTemporaryFiles = new HashSet<string>();
    }

	/// <summary>
	/// This runs only when the garbage collector finalizes the object, and it deletes every path
	/// that GenerateLocalPath recorded.
	/// </summary>
	~File() {
		foreach (var file in mLocalTemporaryFiles) {
			System.IO.File.Delete(file);
		}
	}

    /// <summary>
    /// Only WebException is caught and logged, and any other exception reaches the caller. In
    /// asynchronous mode, true means only that the upload started, and its errors arrive through
    /// UploadCompleted.
    /// </summary>
    public bool Write(string sourceFileName) 
	{
		try {
            PostFile(sourceFileName);
		} catch (WebException ex) { Logging.GetLogger().Fatal(ex.ToString()); return false; }
		return true;
    }

    public FileVersion ReadFileVersion(string remoteFileName) 
	{
		WebRequest request = WebRequest.Create(mService + "version?n=" + GetSafeFileName(remoteFileName));
		WebResponse response = request.GetResponse();
		Stream responseStream = response.GetResponseStream();
		
		// read object
		var versionData = new byte[8];
		responseStream.Read(versionData, 0, versionData.Length);
		response.Close();
		// Pinning keeps the array fixed while its address is read as a FileVersion, whose four
		// shorts map onto the eight bytes in declaration order, Revision first and Major last.
		GCHandle handle = GCHandle.Alloc(versionData, GCHandleType.Pinned);
		try 
		{
			return (FileVersion)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(FileVersion));
		}
		finally
		{
			handle.Free();
		}
    }
    
     /// <summary>
     /// This returns the Content-Length header of the read response without reading the body.
     /// </summary>
     public long GetFileSize(string remoteFileName) 
	{
		WebRequest request = WebRequest.Create(mService + "read?n=" + GetSafeFileName(remoteFileName));
		using (WebResponse response = request.GetResponse())
			return response.ContentLength;
    }

    /// <summary>
    /// Copies input into a file under the temp folder in 4096-byte chunks until Read returns 0, and
    /// the file is tracked for deletion.
    /// </summary>
    void GetData(string targetFileName, Stream input)
    {
      using (Stream target = System.IO.File.Open(GenerateLocalPath(targetFileName), FileMode.Create))
      {
        byte[] bytes = new byte[4096];
        for (int count = 0; (count = input.Read(bytes, 0, bytes.Length)) != 0; ) 
        {
          target.Write(bytes, 0, count);
        }
      }
    }

	private string GenerateLocalPath(string fileName) {
        // The temp path ends with a separator, so the name is appended directly, and the set
        // ignores a path that is already recorded.
        string path = System.IO.Path.GetTempPath() + fileName;
 		mLocalTemporaryFiles.Add(path);
		return path;
	}

    /// <summary>
    /// Reads the whole stream as text and sends it as a string body, asynchronously only when
    /// UploadCompleted has a subscriber.
    /// </summary>
    void PostData(string sourceFileName, Stream fs)
    {
		using (WebClient webClient = new WebClient()) 
		{
			StreamReader reader = new StreamReader(fs);
			Uri uri = new Uri(string.Format("{0}write?n={1}", mService, GetSafeFileName(sourceFileName)));

			webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(this.webClient_UploadProgressChanged);
            if (UploadProgress != null)
                webClient.UploadProgressChanged += UploadProgress;
            if (UploadCompleted != null) {
                webClient.UploadFileCompleted += UploadCompleted;
                webClient.UploadStringAsync(uri, reader.ReadToEnd()); 
            }
            else {
                webClient.UploadString(uri, reader.ReadToEnd()); 
            }
		}
	}
    
    void PostFile(string sourceFileName)
    {
		using (WebClient webClient = new WebClient()) 
		{
            string safeFileName = GetSafeFileName(sourceFileName);
			Uri uri = new Uri(string.Format("{0}write?n={1}", mService, safeFileName));

			webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(this.webClient_UploadProgressChanged);
            if (UploadProgress != null)
                webClient.UploadProgressChanged += UploadProgress;
            if (UploadCompleted != null) 
                webClient.UploadFileCompleted += UploadCompleted;
			webClient.Headers.Add("Content-Disposition", "form-data");
			webClient.Headers.Add("Content-Type", "application/octet-stream");
			// The async call returns at once, so Write cannot catch its failures.
			if (UploadCompleted != null)
                webClient.UploadFileAsync(uri, "POST", sourceFileName);
			else
				webClient.UploadFile(uri, "POST", sourceFileName);
		}
    }

    public event UploadFileCompletedEventHandler UploadCompleted;
    public event UploadProgressChangedEventHandler UploadProgress;

    /// <summary>
    /// This handler is always attached, so progress is logged and printed even when the caller has
    /// no UploadProgress handler.
    /// </summary>
    void webClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
    {
        Logging.GetLogger().Info("Upload state change: sent: {0} overall: {1}", e.BytesSent, e.TotalBytesToSend);
		System.Console.WriteLine("Upload state change: sent: {0} overall: {1}", e.BytesSent, e.TotalBytesToSend);
    }
    
    string GetSafeFileName(string s) {
      // For example, "C:\jobs\a b.pdf" becomes "a b.pdf" and then "a+b.pdf". A name without a
      // backslash gives an index of -1 plus 1, which is 0, so the whole string is kept.
      return HttpUtility.UrlEncode(s.Substring(s.LastIndexOf('\\') + 1));
    }
    
    ICollection<string> mLocalTemporaryFiles;
  }
  
  /// <summary>
  /// The sequential layout gives eight bytes, which is exactly what ReadFileVersion copies into
  /// this struct.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct FileVersion
  {
    public short Revision;
    public short Build;
    public short Minor;
    public short Major;
    public bool IsZero {
      // This is true only when all four parts are 0.
      get { return Major == Minor && Major == Build && Major == Revision && Major == 0; }
    }

    public static FileVersion FromLong(long l) {
      return new FileVersion {
                        Major = (short)((l >> 48) & 0xFFFFL), 
                        Minor = (short)((l >>  32) & 0xFFFFL), 
                        Build = (short)((l >>  16) & 0xFFFFL), 
                        Revision = (short)(l & 0xFFFFL) 
                             };
    }

    public static FileVersion FromVersion(System.Version v) {
      if (v == null) return FromLong(0);
      return new FileVersion {
                        Major = (short)v.Major, 
                        Minor = (short)v.Minor, 
                        Build = (short)v.Build, 
                        Revision = (short)v.Revision
                             };
    }

    public int Compare(FileVersion to) {
      long left = 0, right = 0;
      left |= ((Major & 0xFFFFL) << 48);
      left |= ((Minor & 0xFFFFL) << 32);
      left |= ((Build & 0xFFFFL) << 16);
      right |= ((to.Major & 0xFFFFL) << 48);
      right |= ((to.Minor & 0xFFFFL) << 32);
      right |= ((to.Build & 0xFFFFL) << 16);
      if (left > right) return 1;
      if (left < right) return -1;
      return 0;
    }
    
    public override string ToString()
    {
      return String.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision);
    }
    
    public string ToString(bool omitRevision)
    {
      if (!omitRevision)
        return ToString();
      else 
        return String.Format("{0}.{1}.{2}", Major, Minor, Build);
    }
	}
}
