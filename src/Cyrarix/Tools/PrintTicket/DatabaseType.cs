/*
 * Tells the database whether its source file is a DLL or plain summary XML.
 */
namespace Cyrarix.Tools.PrintTicket
{
    public enum DatabaseType
    {
        EncryptedAndCompressedDll,
        NativeXml
    }
}
