namespace Torritix.CommandUpdate.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;

    /// <summary>
    /// A temporary directory that is removed together with its contents on cleanup.
    /// </summary>
    public class TemporaryDirectory
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryDirectory"/> class.
        /// </summary>
        public TemporaryDirectory() : this(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryDirectory"/> class.
        /// </summary>
        /// <param name="createAsDirectory">requested as directory or file</param>
        public TemporaryDirectory(bool createAsDirectory)
        {
            // A new folder is named by a GUID in "N" form (32 hex digits without hyphens) directly
            // under the user's temp path.
            this.DirectoryName = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryDirectory"/> class.
        /// </summary>
        /// <param name="directoryName">
        /// The directory name.
        /// </param>
        public TemporaryDirectory(string directoryName)
        {
            // An existing folder is adopted as is, and cleanup later deletes it with everything in
            // it, including files this class did not create.
            this.DirectoryName = Directory.Exists(directoryName) ? directoryName : Directory.CreateDirectory(directoryName).FullName;
        }
        #endregion

        #region Destructors
        /// <summary> 
        /// Cleanup on destruction
        /// </summary>
        ~TemporaryDirectory()
        {
            // A directory that can't be removed now (a file in it locked, or access denied) is
            // left behind; an exception on the finalizer thread would end the process.
            try
            {
                this.Dispose(false);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
        #endregion

        #region Properties
        public string DirectoryName { get; set; }

        public string Path => DirectoryName;
        #endregion

        #region Methods
        /// <summary>
        /// Cleanup temporary directory and its contents
        /// </summary>
        public void Cleanup()
        {
            this.Cleanup(this.DirectoryName);
        }

        /// <summary>
        /// Create finite number of temporary directories. It does not guarantee atomocity for creation.
        /// </summary>
        /// <param name="numberOfDirectories">number of directories to create</param>
        /// <returns>list of directories</returns>
        public static List<string> CreateDirectories(int numberOfDirectories)
        {
            // A count of zero returns an empty list; a negative count makes the List constructor
            // throw ArgumentOutOfRangeException.
            List<string> directories = new List<string>(numberOfDirectories);
            string tempDir;
            while (directories.Count < numberOfDirectories)
            {
                // A new GUID is drawn until the path is free; another process can still create
                // that path before CreateInternal runs.
                do
                {
                    tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                } while (Directory.Exists(tempDir));
                
                directories.Add(TemporaryDirectory.CreateInternal(tempDir));
            }

            return directories;
        }

        /// <summary>
        /// Private create method
        /// </summary>
        /// <param name="directoryPath">path to create</param>
        /// <returns>Directory name</returns>
        private static string CreateInternal(string directoryPath)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(directoryPath);
            // The directory does not exist yet, so its security starts empty: the current user
            // gets full control and the rest is inherited from the temp folder.
            DirectorySecurity dirSecurity = new DirectorySecurity();
            dirSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, AccessControlType.Allow));
            dirSecurity.SetOwner(WindowsIdentity.GetCurrent().User);
            dirInfo.Create(dirSecurity);

            return dirInfo.FullName;
        }

        /// <summary>
        /// Actual cleanup method. It cleans up the files and subdirectories.
        /// </summary>
        /// <param name="directoryName">path to clean up</param>
        private void Cleanup(string directoryName)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(directoryName);

            if (dirInfo.Exists == true)
            {
               // delete subdirectory contents
                foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
                {
                    // Subfolders are emptied and removed first, then files, because
                    // DirectoryInfo.Delete() without the recursive flag fails on a folder that
                    // still has contents.
                    this.Cleanup(subDir.FullName);
                }

                // delete directory contents
                    foreach (FileInfo file in dirInfo.GetFiles())
                {
                    file.Delete();
                }

                // delete directory itself
                dirInfo.Delete();
            }
        }

       /// <summary>
       /// Dispose resources
       /// </summary>
       /// <param name="disposing">Disposing or finalizing resources</param>
       private void Dispose(bool disposing)
       {
            if (disposing)
            {
                // If Cleanup throws, SuppressFinalize is not reached, and the finalizer tries
                // again later.
                this.Cleanup();
                // After an explicit cleanup succeeds, the finalizer is suppressed so the folder is
                // not deleted a second time.
                GC.SuppressFinalize(this);
            }
            else
            {
                this.Cleanup();
            }
       }
       #endregion

       #region IDisposable implementation
        /// <summary>
        /// Explicit cleanup call
        /// </summary>
        public void Dispose()
        {
            // This must be called explicitly. Without the call, the folder is removed only when
            // the finalizer runs, at a time the garbage collector decides.
            this.Dispose(true);
        }
        #endregion
    }
}
