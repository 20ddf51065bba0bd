/*
 * Finds, downloads and parses a driver library catalog manifest, either from the comma- or
 * semicolon-separated Torritix locations in the settings or from a configured local or network
 * path. A CAB catalog is fetched into a temporary directory through DownloadTask, expanded with
 * CabExtract, and the single manifest file found is deserialized into a
 * DriverLibraryCatalogManifest. The result goes into the static _manifest, so every instance, and
 * the Manifest, IsLocationTorritix and GetDriverPackages members, see the most recent load.
 * LoadDriverCabCatalog is the entry point and also switches the download protocol policy depending
 * on where the catalog is hosted. GetDriverPackages returns an empty list until a load has
 * produced a manifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Query
{
  public class DriverLibraryCatalog
  {
    /// <summary>
    /// Instances come only from LoadDriverCabCatalog, which then calls one of the instance loaders
    /// on the new object.
    /// </summary>
    private DriverLibraryCatalog()
    {
      // no-op
    }

    /// <summary>
    /// True only when a manifest is loaded, has a base location, and that location matches the
    /// configured Torritix pattern, ignoring case.
    /// </summary>
    public bool IsLocationTorritix
    {
      get
      {
        if (Manifest == null)
        {
          return false;
        }

        if (String.IsNullOrEmpty(Manifest.BaseLocation))
        {
          return false;
        }

        return Regex.IsMatch(Manifest.BaseLocation, InternalSettings.Default.RegexTorritixCatalogBaseLocation, RegexOptions.IgnoreCase);
      }
    }

    /// <summary>
    /// Reads the static field, so it reflects the last load made through any instance.
    /// </summary>
    public DriverLibraryCatalogManifest Manifest
    {
      get
      {
        return _manifest;
      }
    }

    /// <summary>
    /// Chooses the source from CabCatalogPath: the Torritix symbol loads the remote catalogs, an
    /// existing file loads it locally, and anything else throws.
    /// </summary>
    public static DriverLibraryCatalog LoadDriverCabCatalog()
    {
      Logger logger = new Logger();
      logger.WriteToLog(new LogEntry() {Level = LogLevel.Debug, Message = "Enter function"});

      DriverLibraryCatalog driverCatalog = new DriverLibraryCatalog();

      // If cab catalog is not specified, assume torritix.com
      if (InternalSettings.Default.CabCatalogPath.ToUpper() == InternalSettings.Default.TorritixSymbol)
      {
        // The return value is ignored because the loader stores its result in _manifest. A failed
        // Torritix load still returns this catalog, with a null Manifest.
        driverCatalog.LoadTorritixDriverCabCatalog();

        // By default it is, but just in case something went wrong
        Torritix.CommandUpdate.Download.ProtocolPolicy.Setup(true);
      }

      // If it does not, we need to assume it is to a local or network driver library
      else if (File.Exists(InternalSettings.Default.CabCatalogPath))
      {
        // Protocol setup comes after loading because IsLocationTorritix needs the loaded
        // manifest's base location.
        driverCatalog.LoadLocalDriverCabCatalog(InternalSettings.Default.CabCatalogPath);

        // Once you load the catalog, we know where the drivers are hosted from and can properly update download protocols
        Torritix.CommandUpdate.Download.ProtocolPolicy.Setup(driverCatalog.IsLocationTorritix);
      }

      // File not found, and was expected
      else
      {
        driverCatalog = null;
        // A path that is neither the symbol nor an existing file ends the call here with the path
        // attached; File.Exists is also false for a network path that cannot be reached.
        throw new FileNotFoundException("The specified CAB catalog file was not found", InternalSettings.Default.CabCatalogPath);
      }

      logger.WriteToLog("Exit function", LogLevel.Debug);
      return driverCatalog;
    }

    /// <summary>
    /// Load the specified driver library catalog manifest
    /// </summary>
    /// <param name="path">driver pack cabinet filename</param>
    /// <returns>DriverLibraryCatalogManifest or NULL if the manifest could not be extracted</returns>
    public DriverLibraryCatalogManifest LoadLocalDriverCabCatalog(string path)
    {
      Logger logger = new Logger();
      logger.WriteToLog(new LogEntry() {Level = LogLevel.Debug, Message = "Enter function"});

      DriverLibraryCatalogManifest manifest = null;

      LogEntry logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Load driver CAB catalog..."};
      logEntry.Data.Add("Path", path);
      logger.WriteToLog(logEntry);

      // When the path needs the network and it is offline, nothing is fetched and a null manifest
      // is stored and returned.
      bool canLoadCatalog = true;

      // if it is a network path, check if we are connected to the network
      if (IsNetworkConnectionRequired(path))
      {
        logger.WriteToLog("CAB Catalog requires network", LogLevel.Debug);

        // If we are not connected to the network, there are no fetch and load from the network
        if (new CurrentSystem().IsNetworkConnectionOnline() == false)
        {
          logger.WriteToLog("Network not currently available", LogLevel.Debug);
          canLoadCatalog = false;
        }
      }

      if (canLoadCatalog)
      {
        string sourceMode = "local";
        string catalogFile = String.Empty;
        List<string> extractedFiles = new List<string>();
        TemporaryDirectory downloadDirectory = new TemporaryDirectory();
        TemporaryDirectory extractedDirectory = new TemporaryDirectory();

        // Determine attributes of the path
        FileInfo fileInfo = new FileInfo(path);

        // At the moment all NCSA driver libraries are shipped as CAB files; not sure if this will change or be jettisoned
        if (fileInfo.Extension.ToUpper() == ".CAB")
        {
          // CAB catalogs are fetched with Secure(true) over SMB only, then expanded. Exactly one
          // matching manifest file must come out; zero or several throw below.
          catalogFile = FetchCatalogFile(path, downloadDirectory.Path, new Secure(true), new ProtocolPolicy(Protocol.SMB, Defaults.DownloadRetryCount));
          extractedFiles = ExtractCabCatalog(catalogFile, extractedDirectory.Path);
          if (extractedFiles.Count == 1)
          {
            catalogFile = extractedFiles[0];
            logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Catalog manifest file identified"};
            logEntry.Data.Add("Path", catalogFile);
            logger.WriteToLog(logEntry);
          }
          else
          {
            logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Catalog manifest file not found in the CAB"};
            logEntry.Data.Add("Path", path);
            logEntry.Data.Add("Method", sourceMode);
            logger.WriteToLog(logEntry);
            // Throwing here skips the assignment to _manifest, so any manifest from an earlier
            // load stays in place.
            throw new FileNotFoundException("CAB Catalog manifest file not found", path);
          }
        }

        // Else assume it was already uncabbed or is hosted 'out of a box'
        else
        {
          // We have to assume it is just sitting out on some network location somewhere 
          catalogFile = FetchCatalogFile(path, downloadDirectory.Path, new UnSecure(), new ProtocolPolicy(Protocol.SMB, Defaults.DownloadRetryCount));
        }

        // Deserialize the manifest into the object
        if (!String.IsNullOrEmpty(catalogFile))
        {
          // An empty catalogFile means the download failed and leaves the manifest null. FilePath
          // records the local copy that was parsed.
          manifest = XmlSerialized.LoadFromFile<DriverLibraryCatalogManifest>(catalogFile);
          manifest.FilePath = catalogFile;
        }
      }

      // Stored even when null, which clears a manifest from an earlier load.
      _manifest = manifest;

      logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Exit function"};
      logEntry.Data.Add("Result", manifest == null ? "Driver CAB Catalog Load Failed" : "Driver CAB Catalog Load Successful");
      // Release details are logged only when the base location matches the Torritix pattern.
      if (manifest != null && IsLocationTorritix)
      {
        logEntry.Data.Add("Torritix", "True");
        logEntry.Data.Add("ReleaseID", manifest.ReleaseID);
        logEntry.Data.Add("DateTime", manifest.Timestamp.ToString());
      }

      logger.WriteToLog(logEntry);

      return manifest;
    }

    public DriverLibraryCatalogManifest LoadTorritixDriverCabCatalog()
    {
      Logger logger = new Logger();
      logger.WriteToLog(new LogEntry() {Level = LogLevel.Debug, Message = "Enter function"});

      // There can be more than one catalog path, as Torritix is in the process of updating the host
      DriverLibraryCatalogManifest manifest = null;
      string[] delimiters = new[] {",", ";"};
      // E.g. "a;b,,c" gives three locations, tried in that order; the first that yields a manifest
      // wins.
      string[] catalogPaths = InternalSettings.Default.TorritixDriverPackCatalog.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

      // Both temporary directories are shared by every location attempt in the loop.
      TemporaryDirectory downloadDirectory = new TemporaryDirectory();
      TemporaryDirectory extractedDirectory = new TemporaryDirectory();

      foreach (string catalogPath in catalogPaths)
      {
        LogEntry logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Load driver CAB catalog..."};
        logEntry.Data.Add("Location", catalogPath);
        logger.WriteToLog(logEntry);

        // Connectivity is checked before each location; while offline every location is skipped
        // and the manifest stays null.
        if (new CurrentSystem().IsNetworkConnectionOnline() == false)
        {
          logger.WriteToLog("Cannot load driver CAB catalog", LogLevel.Debug);
          continue; // Move to next location
        }

        string sourceMode = "remote";
        List<string> extractedFiles = new List<string>();

        // At the moment all Torritix driver libraries are shipped as CAB files; not sure if this will change or be jettisoned
        string catalogFile = FetchCatalogFile(catalogPath, downloadDirectory.Path, new Secure(true), new ProtocolPolicy(new[] {Protocol.FTP, Protocol.HTTP}, Defaults.DownloadRetryCount));
        // Torritix catalogs are fetched with Secure(true), and the policy allows FTP and HTTP.
        if (!String.IsNullOrEmpty(catalogFile))
        {
          extractedFiles = ExtractCabCatalog(catalogFile, extractedDirectory.Path);
          // A count other than one leaves the manifest null and moves on to the next location
          // without throwing. An exception from ExtractCabCatalog ends the loop and leaves this
          // method.
          if (extractedFiles.Count == 1)
          {
            catalogFile = extractedFiles[0];

            // Deserialize the manifest into the object
            if (!String.IsNullOrEmpty(catalogFile))
            {
              // FilePath is not set on this path, unlike the local loader.
              manifest = XmlSerialized.LoadFromFile<DriverLibraryCatalogManifest>(catalogFile);
            }
          }
        }
        else
        {
          logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Unable to find the downloaded CAB catalog file"};
          logEntry.Data.Add("Method", sourceMode);
          logger.WriteToLog(logEntry);
        }

        // No errors and we have a result
        if (manifest != null)
        {
          // Later locations are tried only while no manifest has been parsed.
          break;
        }
      }

      // A null result after all locations replaces any earlier manifest.
      _manifest = manifest;

      LogEntry exitLogEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Exit function"};
      exitLogEntry.Data.Add("Result", manifest == null ? "Driver CAB Catalog Load Failed" : "Driver CAB Catalog Load Successful");
      if (manifest != null)
      {
        exitLogEntry.Data.Add("ReleaseID", manifest.ReleaseID);
        exitLogEntry.Data.Add("DateTime", manifest.Timestamp.ToString());
      }

      logger.WriteToLog(exitLogEntry);

      return manifest;
    }

    private bool IsNetworkConnectionRequired(string location)
    {
      bool isNetworkConnectionRequired = false;

      string checkLocation = location.ToLower();

      // Check for unc path
      if (checkLocation.StartsWith("\\\\") ||
          checkLocation.StartsWith("ftp://") ||
          checkLocation.StartsWith("http://") ||
          checkLocation.Contains("torritix.com"))
      {
        isNetworkConnectionRequired = true;
      }

      // Check if mapped network drive
      string rootPath = Path.GetPathRoot(location);
      foreach (var drive in DriveInfo.GetDrives())
      {

        // Roots are compared upper-cased, so "z:\" matches the drive listed as "Z:\".
        if (rootPath.ToUpper() == drive.RootDirectory.Name.ToUpper() && drive.DriveType == DriveType.Network)
        {
          isNetworkConnectionRequired = true;
        }
      }

      return isNetworkConnectionRequired;
    }

    private string FetchCatalogFile(string sourcePath, string destinationPath, ISecurity security, ProtocolPolicy protocolPolicy)
    {
      Logger logger = new Logger();
      LogEntry logEntry = null;

      string catalogFile = String.Empty;

      // Proxy setup and the two timeouts are applied to process-wide defaults before each
      // download, so they affect later downloads too.
      Proxy.Setup();

      Defaults.DownloadRequestTimeout = UserSettings.Default.DownloadRequestTimeout;
      Defaults.DownloadReadTimeout = UserSettings.Default.DownloadReadTimeout;

      DownloadTask dlTask = new DownloadTask();
      Token dlToken = new Token
      {
        SourcePath = sourcePath,
        DestinationPath = destinationPath,
        Security = security,
        ProtocolPolicy = protocolPolicy
      };

      logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Download started"};
      logEntry.Data.Add("Source", dlToken.SourcePath);
      logEntry.Data.Add("Destination", dlToken.DestinationPath);
      logger.WriteToLog(logEntry);

      // Download returns a token; on success its DestinationPath is taken as the catalog file's
      // path.
      dlToken = dlTask.Download(dlToken);
      if (dlToken.Result == Result.Success)
      {
        catalogFile = dlToken.DestinationPath;
        logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Download complete"};
        logEntry.Data.Add("Source", dlToken.SourcePath);
        logEntry.Data.Add("Destination", dlToken.DestinationPath);
        logger.WriteToLog(logEntry);
      }
      else
      {
        logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Download failed"};

        logEntry.Data.Add("Source", dlToken.SourcePath);
        logEntry.Data.Add("Destination", dlToken.DestinationPath);
        logEntry.Data.Add("Error", dlToken.Message);
        logger.WriteToLog(logEntry);
      }

      // Empty on failure; callers test the result with String.IsNullOrEmpty.
      return catalogFile;
    }

    /// <summary>
    /// Accepts only a .CAB extension, ignoring case. It expands the file into destinationPath and
    /// returns the top-level files that match the configured manifest name pattern. Any failure,
    /// including a wrong extension, is logged and rethrown.
    /// </summary>
    private List<string> ExtractCabCatalog(string sourcePath, string destinationPath)
    {
      Logger logger = new Logger();
      LogEntry logEntry = null;

      List<string> extractedFiles = new List<string>();
      try
      {
        // Only CAB files are accepted
        if (Path.GetExtension(sourcePath).ToUpper() == ".CAB")
        {
          // Extract the cab file contents to the staging directory
          logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Extracting CAB catalog"};
          logEntry.Data.Add("Path", sourcePath);
          logger.WriteToLog(logEntry);

          // The return code is only logged; success is judged by whether a manifest file shows up
          // afterwards.
          int? extractionResult = CabExtract.ExpandFile(sourcePath, destinationPath);

          logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Sucessfully extracted CAB catalog"};
          logEntry.Data.Add("ExtractionResult", extractionResult == null ? string.Empty : extractionResult.ToString());
          logger.WriteToLog(logEntry);

          // Find and return the list of extracted cabs
          extractedFiles = new List<string>(Directory.GetFiles(destinationPath, InternalSettings.Default.CabCatalogManifestFileName, SearchOption.TopDirectoryOnly));
        }
        else
        {
          logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "File not found"};
          logEntry.Data.Add("Path", sourcePath);
          logger.WriteToLog(logEntry);

          throw new FileNotFoundException("CAB Catalog file not found", sourcePath);
        }
      }
      catch (Exception ex)
      {
        logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Unable to extract CAB catalog"};
        logEntry.Data.Add("ExceptionMessage", ex.Message);
        logger.WriteToLog(logEntry);

        // A bare throw keeps the original exception and its stack trace for the caller.
        throw;
      }

      return extractedFiles;
    }

    public List<DriverPackage> GetDriverPackages()
    {
      List<DriverPackage> driverPackages = new List<DriverPackage>();
      if (_manifest == null)
      {
        // Without a loaded manifest there is nothing to list, so the result is an empty list.
        return driverPackages;
      }

      _manifest.DriverPackages.ForEach(driverPack =>
                                         {
                                           // Packages whose relative Path contains ".." are
                                           // dropped before full paths are built, so they never
                                           // get a FilePath.
                                           if (!driverPack.Path.Contains(".."))
                                           {
                                             driverPackages.Add(driverPack);
                                           }
                                         });

      // Update the paths for the driver cabs as what we obtain from the manifest is a relative path... 
      driverPackages = UpdateDriverCabPaths(driverPackages);
      return driverPackages;
    }

    #region private methods
    /// <summary>
    /// Sets FilePath on each package object in place to BaseLocation, a separator and the relative
    /// Path, and returns the same list. The separator is a backslash when the base matches
    /// RegexLocalCatalogPath and a forward slash otherwise.
    /// </summary>
    private List<DriverPackage> UpdateDriverCabPaths(List<DriverPackage> driverPackages)
    {
      List<DriverPackage> updatedDriverPackages = new List<DriverPackage>();
      Logger logger = new Logger();
      LogEntry logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Enter function"};
      logger.WriteToLog(logEntry);
      try
      {
        if (_manifest != null)
        {
          string basePath = string.Empty;
          if (!string.IsNullOrEmpty(_manifest.BaseLocation))
          {
            basePath = _manifest.BaseLocation;
          }
          else
          {
            logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Manifest base location is undefined"};
            logger.WriteToLog(logEntry);
          }

          string slash = Regex.IsMatch(basePath, InternalSettings.Default.RegexLocalCatalogPath) ? @"\" : @"/";
          if (driverPackages != null && driverPackages.Count > 0)
          {
            driverPackages.ForEach(drvrPkg => { drvrPkg.FilePath = basePath + slash + drvrPkg.Path; });
          }

          // The caller's list is returned as is; if an exception occurs, the initial empty list is
          // returned instead.
          updatedDriverPackages = driverPackages;
        }
      }
      catch (Exception ex)
      {
        logEntry = new LogEntry() {Level = LogLevel.Debug, Message = "Unable to update the "};
        logEntry.Data.Add("ExceptionMessage", ex.Message);
        logger.WriteToLog(logEntry);
      }
      return updatedDriverPackages;
    }

    #endregion

    /// <summary>
    /// Static, so all DriverLibraryCatalog instances share one manifest.
    /// </summary>
    private static DriverLibraryCatalogManifest _manifest;
  }
}
