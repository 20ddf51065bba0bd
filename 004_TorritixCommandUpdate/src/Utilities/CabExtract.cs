using System;
using System.IO;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Extracts CAB files through Cab. The result is 0 when the extraction worked and null when it
    /// failed (Cab has logged the reason).
    /// </summary>
    public static class CabExtract
    {
        /// <summary>
        /// Extracts the files of a catalog CAB into destDirectory.
        /// </summary>
        public static int? ExpandFile(string cabPath, string destDirectory)
        {
            return ExpandAllFiles(cabPath, destDirectory);
        }

        /// <summary>
        /// Extracts every file of the CAB, with its folders, into destDirectory.
        /// </summary>
        public static int? ExpandAllFiles(string cabPath, string destDirectory)
        {
            try
            {
                Cab.Unpack(cabPath, destDirectory);
                return 0;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Extracts the file fileName (its path in the CAB) to the same path under destDirectory.
        /// </summary>
        public static int? ExpandCompressedFile(string cabPath, string fileName, string destDirectory)
        {
            try
            {
                Cab.Unpack(cabPath, fileName, Path.Combine(destDirectory, fileName));
                return 0;
            }
            catch (Exception ex)
            {
                new Logging.Logger().WriteToLog(ex);
                return null;
            }
        }
    }
}
