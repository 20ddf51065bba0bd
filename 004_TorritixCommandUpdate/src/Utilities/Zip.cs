using System;
using System.Collections.Generic;
using System.IO;
using Torritix.CommandUpdate.Logging;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Zip;
using System.Linq;

using Torritix.CommandUpdate.Core;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Static helper class that provides functions to create zip archives
    /// </summary>
    public static class Zip
    {
        /// <summary>
        /// Creates the specified zip to the path with list of files 
        /// </summary>
        /// <param name="files">The files to pack.</param>
        /// <param name="zipPath">The path of the zip file to create.</param>
        /// <returns>true when the zip was created and is valid; otherwise false</returns>
        /// <exception cref="System.ArgumentNullException">When zipPath</exception>
        /// <exception cref="System.ArgumentNullException">When files</exception>
        /// <exception cref="System.ArgumentException">When file list is empty</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">When one or more list items are empty</exception>
        /// <exception cref="System.IO.FileNotFoundException">One or more specified files do not exist</exception>

       
        public static bool Create(List<string> files, string zipPath)
        {
            // Stays false unless the written archive is found and validates.
            bool status = false;

            Logger logger = new Logger();
            
            // All argument checks run before the try block, so argument errors are thrown without
            // being logged.
            if (string.IsNullOrEmpty(zipPath))
            {
                throw new ArgumentNullException("zipPath");
            }
            if (files == null)
            {
                throw new ArgumentNullException("files");
            }

            if (files.Count < 1)
            {
                throw new ArgumentException("file list is empty", "files");
            }

            // One empty entry rejects the whole list before any file system access.
            if (files.Any(file => string.IsNullOrEmpty(file)))
            {
                throw new ArgumentOutOfRangeException("files"
                    , "One or more list items are empty");
            }

            // Existence is checked only here. A file removed after this point fails during packing
            // and is logged there.
            if (files.Any(file => !File.Exists(file)))
            {
                throw new FileNotFoundException("One or more specified files do not exist");
            }

            try
            {                
                LogEntry logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Create Zip File" };
                logEntry.Data.Add("Path", zipPath);

                // Keys run File1, File2, and so on by position. Duplicate paths in the list
                // therefore never collide as keys.
                int i = 1;
                foreach (string file in files)
                {
                    logEntry.Data.Add(string.Format("File{0}", i++), file);
                }
                logger.WriteToLog(logEntry);

                ZipInfo zip = new ZipInfo(zipPath);
                // With no source directory and no target names, each path in files is used as
                // given and the names inside the zip come from those paths.
                zip.PackFiles(null, files, null);

                // validate
                if (zip.Exists && zip.IsValid())
                {
                    // A zip that fails validation returns false instead of throwing. Only
                    // exceptions raised during packing propagate.
                    status = true;

                    logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Zip File Created Successfully" };
                    logger.WriteToLog(logEntry);
                }

                // invalid
                else
                {
                    status = false;

                    logEntry = new LogEntry { Level = LogLevel.Debug, Message = "Zip File Creation Failed" };
                    logger.WriteToLog(logEntry);
                }
            }
            catch (Exception ex)
            {
                // Packing errors are logged and then rethrown with their original stack trace.
                logger.WriteToLog(ex);
                throw;
            }
            return status;
        }
       
    }

    /// <summary>
    /// Packs the files of a folder (not its subfolders) into a zip file.
    /// </summary>
    public static class ZipFile
    {
        public static bool CreateZipFile(string sourceDirectory, string zipPath)
        {
            return Zip.Create(Directory.GetFiles(sourceDirectory).ToList(), zipPath);
        }
    }
}
