/*
 * Copies source into target in 4096-byte blocks until Read returns 0, and closes neither stream.
 */
using System.IO;

namespace Cyrarix.Tools.PrintTicket {
  public static class StreamTools {
    public static void CopyStream(Stream source, Stream target) {
      const int BUF = 4096;
      byte[] buffer = new byte[BUF];
      int b = 0;
      while ((b = source.Read(buffer, 0, BUF)) > 0) {
        target.Write(buffer, 0, b);
      }
    }
  }
}
