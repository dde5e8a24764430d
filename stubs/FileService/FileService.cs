// Stand-in for the remote file service that Cyrarix.Tools.PrintTicket.Remote.File talks to.
// Usage: FileService.exe <URL prefix such as http://localhost:8765/> <storage folder>
//   write?n=NAME  stores the uploaded file part (multipart form data) under NAME
//   read?n=NAME   returns the stored bytes with their length
//   version?n=NAME returns the stored file's version as 8 bytes: revision, build, minor and major,
//                 each 16-bit little-endian, from its PE version resource (zeros without one)
// Names are reduced to their file name, so everything stays inside the storage folder; an
// unknown name answers 404.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace FileService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(folder);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on {0}, storing in {1}", args[0], folder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context, folder);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Handle(HttpListenerContext context, string folder)
        {
            string name = context.Request.QueryString["n"];
            string operation = context.Request.Url.AbsolutePath;
            operation = operation.Substring(operation.LastIndexOf('/') + 1);
            string fileName = string.IsNullOrEmpty(name) ? "" : Path.GetFileName(name.Replace('\\', '/'));
            string path = Path.Combine(folder, fileName);
            HttpListenerResponse response = context.Response;
            if (fileName.Length == 0)
            {
                response.StatusCode = 400;
            }
            else if (operation == "write" && context.Request.HttpMethod == "POST")
            {
                byte[] part = ReadFilePart(context.Request);
                if (part == null)
                {
                    response.StatusCode = 400;
                    return;
                }
                File.WriteAllBytes(path, part);
                Console.WriteLine("Stored {0} ({1} bytes)", path, part.Length);
            }
            else if (!File.Exists(path))
            {
                response.StatusCode = 404;
            }
            else if (operation == "read")
            {
                byte[] data = File.ReadAllBytes(path);
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }
            else if (operation == "version")
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                byte[] data = new byte[8];
                int[] parts = { info.FilePrivatePart, info.FileBuildPart, info.FileMinorPart, info.FileMajorPart };
                for (int i = 0; i < parts.Length; i++)
                {
                    BitConverter.GetBytes((ushort)parts[i]).CopyTo(data, i * 2);
                }
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        /// <summary>
        /// The content of the first part of a multipart body, or the whole body when it is not
        /// multipart.
        /// </summary>
        private static byte[] ReadFilePart(HttpListenerRequest request)
        {
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            byte[] data = body.ToArray();
            string contentType = request.ContentType ?? "";
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0)
            {
                return data;
            }
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Trim('"'));
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int start = IndexOf(data, boundary, 0);
            start = start < 0 ? -1 : IndexOf(data, headerEnd, start);
            if (start < 0)
            {
                return null;
            }
            start += headerEnd.Length;
            byte[] closing = new byte[boundary.Length + 2];
            closing[0] = (byte)'\r';
            closing[1] = (byte)'\n';
            boundary.CopyTo(closing, 2);
            int end = IndexOf(data, closing, start);
            if (end < 0)
            {
                return null;
            }
            byte[] part = new byte[end - start];
            Array.Copy(data, start, part, 0, part.Length);
            return part;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int k = 0;
                while (k < pattern.Length && data[i + k] == pattern[k])
                {
                    k++;
                }
                if (k == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
