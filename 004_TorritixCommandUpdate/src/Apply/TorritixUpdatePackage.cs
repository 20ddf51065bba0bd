using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Torritix.CommandUpdate.Core;

namespace Torritix.CommandUpdate.Apply
{
    /// <summary>
    /// This class represents a Dup update package found in the catalog.  This class provides 
    /// an abstraction layer over the xml element based abstraction of the actual catalog (core).
    /// </summary>
    public class TorritixUpdatePackage : DriverUpdate
    {
        private string _logFilePath;
        private FileVersionInfo _fileVersionInfo;
        public TorritixUpdatePackage()
        {
           UpdateType = string.Empty;
           MD5Checksum = string.Empty;
           Type = DriverUpdateType.Dup; 
        }

        public int SortOrder
        {
            get
            {
                // Applications sort first and BIOS last; unknown types get 0 and therefore sort
                // ahead of everything. ToLower throws if UpdateType has been set to null.
                switch(UpdateType.ToLower())
                {
                    case "application":
                        return 1;
                    case "driver":
                        return 2;
                    case "firmware":
                        return 3;
                    case "bios":
                        return 4;
                }

                return 0;
            }
        }

        public bool RequiresPowerAdapter
        {
            get
            {
                // Only firmware and BIOS updates need the power adapter; the check is
                // case-insensitive.
                switch(UpdateType.ToLower())
                {
                    case "firmware":
                    case "bios":
                        return true;
                }

                return false;
            }
        }

        public bool AffectsTpmMeasurements
        {
            get
            {
                switch(UpdateType.ToLower())
                {
                    case "firmware":
                    case "bios":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public string UpdateType { get; set; }
        public string MD5Checksum { get; set; }
        public bool FileDeleted { get; set; }
        public string LogFile 
        { 
            get
            {
               // The path is built once from ReleaseID and cached; if ReleaseID changes later, the
               // path is not rebuilt.
               if(string.IsNullOrEmpty(_logFilePath))
                   _logFilePath = string.Format(InternalSettings.Default.ApplyDupLogFile, ReleaseID); 

               return _logFilePath;
            } 
        }

        /// <summary>
        /// This value reflects the default path of the dup log, if DUP
        /// changes the output directory this value won't be correct.
        /// </summary>
        public string DefaultLogPath 
        { 
            get
            {
                // With no FilePath there is no file name to build a log name from, so an empty
                // string is returned instead of a partial path.
                if(String.IsNullOrEmpty(FilePath))
                    return String.Empty;

                string drive = String.Empty;
                if(Is3xDUP && UpdateType.ToUpper()!="BIOS")
                   drive = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                else
                   drive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar);
                string root = Path.Combine(drive, "torritix\\updatepackage\\log");
                // The log takes the package file name with a .txt extension, for example
                // "pkg123.exe" becomes "pkg123.txt".
                string name = Path.ChangeExtension(Path.GetFileName(FilePath), ".txt");
                string path = Path.Combine(root, name);
                return path;
            }
        }
        
        /// <summary>
        /// File version of the package executable
        /// </summary>
        public string DupFrameworkVersion 
        { 
             get
             {
               string version = string.Empty;
               // The version info is read at most once after the file exists. If the file is
               // missing, the lookup runs again on every access and the result stays empty.
               if(_fileVersionInfo == null)
                   GetFileVersionInfo(FilePath);

               if(_fileVersionInfo != null)
                 version = string.Format("{0}.{1}.{2}.{3}", 
                  _fileVersionInfo.FileMajorPart, 
                  _fileVersionInfo.FileMinorPart, _fileVersionInfo.FileBuildPart, 
                  _fileVersionInfo.FilePrivatePart);

               return version;
             }
        }

        public bool Is3xDUP
        {
          get
          {
              // The check reads only the first character of the file version, so "3.x" and "4.x"
              // are both treated as 3x; a version such as "30.1" would also match. An empty
              // version, when the file is missing, gives false, which makes the package legacy.
              return Type == DriverUpdateType.Dup && (DupFrameworkVersion.StartsWith("3") || DupFrameworkVersion.StartsWith("4"));
          }
        }

        public bool IsLegacyDUP
        {
			get
			{
				return Type == DriverUpdateType.Dup && !Is3xDUP;
			}
        }
        
        public override bool IsResultSuccess
        {
            get
            {
                bool isSuccess = false;
                // Results must be assigned before this property is read, otherwise an exception is
                // thrown.
                if(Results == null)
                    throw new Exception("Cannot calculate value, results never assigned.");

                // Exit codes 0 and 2 count as success for every package, so a package that only
                // asks for a reboot is not reported as failed; code 9 counts only when Is3xDUP is
                // true.
                isSuccess=Results.ExitCode == 0 ||						// SUCCESS
                               Results.ExitCode == 2 ||					// REBOOT_REQUIRED
                               (Is3xDUP && Results.ExitCode == 9);		// REBOOT_REQUIRED
                return isSuccess;
            }
        }

        public override bool IsResultIsArgError
        {
            get
            {
                
                if(Results == null)
                  throw new Exception("Cannot calculate value, results never assigned.");

                // A 3x package reports bad arguments through exit codes 10 and 11, so its log text
                // is not read.
                if(Is3xDUP)
                  return Results.ExitCode == 10 || Results.ExitCode == 11;

                // LogOutput is never null once it has been set, because its setter turns null into
                // empty, so an empty log simply means no argument error was found.
                if(String.IsNullOrEmpty(Results.LogOutput))
                   return false;

                // This section of code simply handles legacy code
                var match = Regex.Match(Results.LogOutput, "error converting following parameter", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if(match.Success)
                    return true;

                match = Regex.Match(Results.LogOutput, "invalid option", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if(match.Success)
                    return true;

                match = Regex.Match(Results.LogOutput, "invalid param", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if(match.Success)
                   return true;
            
                return false;
            }
        }

        /// <summary>
        /// Gets the version info of a particular file
        /// </summary>
        /// <param name="path">file path</param>
        private void GetFileVersionInfo(string path)
        {
            if(File.Exists(path))
                _fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
        }

        /// <summary>
        /// Indicates that a reboot is required before continuing
        /// </summary>
        public bool RequiresRebootToContinue { get; set; }

		/// <summary>
		/// Indicates that this update package has a dependency
		/// </summary>
		public bool HasDependency { get; set; }

		/// <summary>
		/// Indicates that this update package is a dependency
		/// </summary>
		public bool IsDependency { get; set; }

        /// <summary>
        /// The dependency.
        /// </summary>
        public Compare.DependencyTreeNode Dependency { get; set;}
    }

    /// <summary>
    /// This class simple represents the results of a operation on 
    /// a driver update package.
    /// </summary>
    public class DriverUpdateResults
    {
        /// <summary>
        /// The return code produced by the DUP.
        /// </summary>
        public int ExitCode 
        {
            get
            {
                return _returnCode;
            }
            internal set
            {
                _returnCode = value;
            }
        }

        /// <summary>
        /// The ouput from console.
        /// </summary>
        public string ConsoleOutput  
        {
            get
            {
                return _consoleOutput;
            }
            internal set
            {
                _consoleOutput = value == null ? string.Empty : value;
            }
        }
        
        /// <summary>
        /// The output from file.
        /// </summary>
        public string LogOutput
        {
            get
            {
                return _logOutput;
            }
            internal set
            {
                _logOutput = value == null ? string.Empty : value;
            }
        }

        protected string _consoleOutput = string.Empty;
        /// <summary>
        /// int.MaxValue is the value before any exit code is set, so it matches none of the success
        /// or argument-error codes.
        /// </summary>
        protected int _returnCode = int.MaxValue;
        protected string _logOutput = string.Empty;
    }
}
