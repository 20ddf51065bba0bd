using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Query
{
  /// <summary>
  /// The manifest inside a driver library CAB: per system model and operating system, the
  /// drivers the CAB holds and where their files sit in it.
  /// </summary>
  [XmlRoot("DriverLibraryManifest")]
  public class DriverLibraryManifest : XmlSerialized
  {
    [XmlAttribute("releaseID")]
    public string ReleaseID = String.Empty;

    [XmlAttribute("version")]
    public string Version = String.Empty;

    [XmlAttribute("dateTime")]
    public DateTime Timestamp = DateTime.Now;

    [XmlElement("SystemComponent")]
    public List<SystemComponent> SystemComponent = new List<SystemComponent>();

    [XmlIgnore]
    public string FilePath = String.Empty;
  }

  public class SystemComponent
  {
    [XmlAttribute("systemID")]
    public string SystemID = String.Empty;

    [XmlAttribute("model")]
    public string Model = String.Empty;

    [XmlAttribute("lob")]
    public string LOB = String.Empty;

    [XmlElement("OperatingSystem")]
    public List<SystemOS> OperatingSystems = new List<SystemOS>();
  }

  /// <summary>
  /// Type names the OS folder of the CAB (for example "Win10"); Version and OsArchitechture are
  /// compared exactly with the inventory ("10.0", "x64").
  /// </summary>
  public class SystemOS
  {
    [XmlAttribute("type")]
    public string Type = String.Empty;

    [XmlAttribute("version")]
    public string Version = String.Empty;

    [XmlAttribute("osArchitecture")]
    public string OsArchitechture = String.Empty;

    [XmlElement("ReleaseDriver")]
    public List<ReleaseDriverInfo> ReleaseDrivers = new List<ReleaseDriverInfo>();
  }

  public class ReleaseDriverInfo
  {
    [XmlAttribute("releaseID")]
    public string ReleaseID = String.Empty;

    [XmlAttribute("category")]
    public string Category = String.Empty;

    [XmlAttribute("vendorVersion")]
    public string VendorVersion = String.Empty;

    [XmlElement("Package")]
    public List<PackageInfo> Packages = new List<PackageInfo>();

    /// <summary>
    /// The folder of the driver in the extracted CAB, found after extraction.
    /// </summary>
    [XmlIgnore]
    public string DriverFilePath = String.Empty;
  }

  /// <summary>
  /// A file of a driver, relative to the CAB root; the path holds the driver's ReleaseID folder.
  /// </summary>
  public class PackageInfo
  {
    [XmlAttribute("sourcePath")]
    public string SourcePath = String.Empty;
  }
}
