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
            MemoryStream ms = new MemoryStream();
            using (FileStream fs = File.OpenRead(fileName))
            {
                StreamTools.CopyStream(fs, ms);
            }
            mSum = ms;
        }
    }
}
