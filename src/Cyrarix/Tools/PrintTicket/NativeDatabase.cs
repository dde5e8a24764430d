using System.IO;

namespace Cyrarix.Tools.PrintTicket
{
    public partial class NativeDatabase
    {
        /*
         * inits the needed data from a plain summary XML file
         */
        private void InitializeFromPlainXml(string fileName)
        {
            mSum = new MemoryStream(File.ReadAllBytes(fileName));
        }
    }
}
