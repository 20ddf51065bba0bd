using System.Text;

namespace Torritix.CommandUpdate.Scan
{
    /// <summary>
    /// What the inventory collector is run with: where it writes the inventory and its errors, in
    /// which encoding, and how long it may run.
    /// </summary>
    public class ScanArguments
    {
        public ScanArguments(string inventoryFile, string errorFile, Encoding encoding)
        {
            InventoryFile = inventoryFile;
            ErrorFile = errorFile;
            Encoding = encoding;
        }

        public string InventoryFile { get; private set; }

        public string ErrorFile { get; private set; }

        public Encoding Encoding { get; private set; }

        /// <summary>
        /// Milliseconds the collector may run before it is stopped; Timeout.Infinite waits for it.
        /// </summary>
        public int Timeout { get; set; } = System.Threading.Timeout.Infinite;

        /// <summary>
        /// The collector's command line, e.g. /inventory="C:\Logs\inventory.xml" /errors="C:\Logs\InventoryErrors.xml" /encoding=utf-16
        /// </summary>
        public override string ToString()
        {
            return string.Format("/inventory=\"{0}\" /errors=\"{1}\" /encoding={2}", InventoryFile, ErrorFile, Encoding.WebName);
        }
    }
}
