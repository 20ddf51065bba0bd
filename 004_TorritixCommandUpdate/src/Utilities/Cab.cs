using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using System.Security.Permissions;
using System.Security;

using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Utilities;



namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Static helper class that provides functions to integrate with cab archive
    /// </summary>
    public static class Cab
    {
        /// <summary>
        /// Extracts the files to the destination path.
        /// </summary>
        /// <param name="cabPath">The path of the cab file.</param>
        /// <param name="destDirectory">The destination directory to extract to.</param>
        /// <exception cref="System.ArgumentNullException">When cabPath or destDirectory are null</exception>
        /// <exception cref="System.IO.FileNotFoundException">When the cab file is not found</exception>
        /// <exception cref="System.ArgumentException">When cabPath is not valid cab archive</exception>
        /// <exception cref="Microsoft.Deployment.Compression.Cab.CabException">Any cab exception thrown is bubbled</exception>
        /// <exception cref="System.UnauthorizedAccessException">Thrown when No access for target path</exception>
        public static void Unpack(string cabPath, string destDirectory)
        {
            // An empty string is rejected the same way as null, both as ArgumentNullException.
            if (string.IsNullOrEmpty(cabPath))
            {
                throw new ArgumentNullException("cabPath");
            }

            if (string.IsNullOrEmpty(destDirectory))
            {
                throw new ArgumentNullException("destDirectory");
            }

            // This check runs before the try block, so a missing file is thrown without being
            // logged.
            if (!File.Exists(cabPath))
            {
                throw new FileNotFoundException("File not found", cabPath);
            }
            try
            {
                // Nothing is extracted until the archive passes IsValid, so a corrupt or non-cab
                // file never partly writes into destDirectory.
                CabInfo cab = new CabInfo(cabPath);

                // is it a valid cab?
                if (!cab.IsValid())
                {
                    throw new ArgumentException(
                        string.Format("The file '{0}' is not a valid cab archive.", cabPath),
                        "cabPath");
                }
                cab.Unpack(destDirectory);
            }
            catch (Exception ex)
            {
                // Every failure inside the try block is logged and then rethrown. That includes
                // the invalid-archive ArgumentException. The bare throw keeps the original
                // exception type and stack trace for the caller.
                Logger logger = new Logger();
                logger.WriteToLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Extracts the specified file from the cab to the destination path.
        /// </summary>
        /// <param name="cabPath">The cab path.</param>
        /// <param name="fileName">Name of the file to extract.</param>
        /// <param name="destFileName">Name of the destination file.</param>
        /// <exception cref="System.ArgumentNullException">When cabPath or destDirectory are null</exception>
        /// <exception cref="System.Exception">When the file cannot be extracted from the cab</exception>
        public static void Unpack(string cabPath, string fileName, string destFileName)
        {
            // This overload has no File.Exists check. A missing cab surfaces as the wrapping
            // Exception thrown below, not as FileNotFoundException.
            if (string.IsNullOrEmpty(cabPath))
            {
                throw new ArgumentNullException("cabPath");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (string.IsNullOrEmpty(destFileName))
            {
                throw new ArgumentNullException("destFileName");
            }

            try
            {
                CabInfo cab = new CabInfo(cabPath);

                // is it a valid cab?
                if (!cab.IsValid())
                {
                    throw new ArgumentException(
                        string.Format("The file '{0}' is not a valid cab archive.", cabPath));
                }
                // Leading separators are removed so the name is relative, as archive entry names
                // are. TrimStart drops all of them, so "\\drivers\a.inf" becomes "drivers\a.inf".
                if (fileName.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.InvariantCulture))
                {
                    fileName = fileName.TrimStart(System.IO.Path.DirectorySeparatorChar);
                }
                cab.UnpackFile(fileName, destFileName);
            }
            catch (Exception ex)
            {

                // Every failure is wrapped in a plain Exception with the original as
                // InnerException. That includes an invalid archive or a name not found. Callers
                // catching specific exception types will not see those types here, and nothing is
                // logged.
                throw new Exception("Unable to extract file from Cab", ex);
            }
        }

        /// <summary>
        /// Finds files based on search pattern in a cab.
        /// </summary>
        /// <param name="cabPath">The cab path.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <returns>A <see cref="System.Collections.Generic.List{T}"/> of files in the cab that match the search pattern</returns>
        /// <exception cref="System.ArgumentNullException">When cabPath or searchPattern are null</exception>
        /// <exception cref="System.Exception">When the files cannot be retrieved from the cab</exception>
        public static List<string> FindFiles(string cabPath, string searchPattern)
        {
            // If no entry matches, the result is an empty list, not null.
            List<string> cabFiles = new List<string>();

            List<CabFileInfo> cabFileInfoList = new List<CabFileInfo>();

            if (string.IsNullOrEmpty(cabPath))
            {
                throw new ArgumentNullException("cabPath");
            }

            if (string.IsNullOrEmpty(searchPattern))
            {
                throw new ArgumentNullException("searchPattern");
            }

            try
            {
                CabInfo cab = new CabInfo(cabPath);

                // is it a valid cab?
                if (!cab.IsValid())
                {
                    throw new ArgumentException(
                        string.Format("The file '{0}' is not a valid cab archive.", cabPath));
                }

                // The search pattern is applied to the archive's own file list, not to the file
                // system.
                cabFileInfoList = cab.GetFiles(searchPattern).ToList<CabFileInfo>();

                foreach (CabFileInfo cfi in cabFileInfoList)
                {
                    cabFiles.Add(cfi.FullName);
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message text.
                throw new Exception(string.Format("Unable to retrieve files from Cab : {0}", ex.Message));
                
            }
            return cabFiles;
        }

        /// <summary>
        /// Extracts the files to the destination path.
        /// </summary>
        /// <param name="cabPath">The path of the cab file.</param>
        /// <param name="destDirectory">The destination directory to extract to.</param>
        /// <param name="progressHandler">a delegate to track the amount of files being unpacked</param>
        /// <exception cref="System.ArgumentNullException">When cabPath or destDirectory are null</exception>
        /// <exception cref="System.IO.FileNotFoundException">When the cab file is not found</exception>
        /// <exception cref="System.ArgumentException">When cabPath is not valid cab archive</exception>
        public static void Unpack(string cabPath, string destDirectory,
            EventHandler<ArchiveProgressEventArgs> progressHandler)
        {
            // The argument checks match the two-argument Unpack. Only the extraction call differs,
            // because it forwards progress events.
            if (string.IsNullOrEmpty(cabPath))
            {
                throw new ArgumentNullException("cabPath");
            }

            if (string.IsNullOrEmpty(destDirectory))
            {
                throw new ArgumentNullException("destDirectory");
            }

            if (!File.Exists(cabPath))
            {
                throw new FileNotFoundException("File not found", cabPath);
            }

            try
            {
                CabInfo cab = new CabInfo(cabPath);

                // is it a valid cab?
                if (!cab.IsValid())
                {
                    throw new ArgumentException(
                        string.Format("The file '{0}' is not a valid cab archive.", cabPath));
                }

                // progressHandler is raised by the extraction itself, so its events arrive on the
                // calling thread while Unpack runs.
                cab.Unpack(destDirectory, progressHandler);
            }
            catch (Exception ex)
            {
                // As in the other Unpack, failures are logged and then rethrown unchanged.
                Logger logger = new Logger();
                logger.WriteToLog(ex);
                throw;
            }
        }
    }
}
