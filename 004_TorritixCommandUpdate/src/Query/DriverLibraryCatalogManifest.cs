using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Query
{
  /// <summary>
  /// The driver-pack catalog: one driver library CAB per DriverPackage, with the systems and
  /// operating systems it serves. Package paths are relative to baseLocation.
  /// </summary>
  [XmlRoot("DriverLibraryCatalog")]
  public class DriverLibraryCatalogManifest : XmlSerialized
  {
    [XmlAttribute("baseLocation")]
    public string BaseLocation = String.Empty;

    [XmlAttribute("releaseID")]
    public string ReleaseID = String.Empty;

    [XmlAttribute("dateTime")]
    public DateTime Timestamp = DateTime.Now;

    [XmlElement("DriverPackage")]
    public List<DriverPackage> DriverPackages = new List<DriverPackage>();

    [XmlIgnore]
    public string FilePath = String.Empty;
  }

  /// <summary>
  /// A driver library CAB; its relative "path" attribute is Path, joined to the catalog base
  /// location into FilePath.
  /// </summary>
  public class DriverPackage : Component
  {
    [XmlIgnore]
    public string Path
    {
      get { return ManifestPath ?? String.Empty; }
      set { ManifestPath = value; }
    }

    [XmlAttribute("driverPackageType")]
    public string DriverPackageType = String.Empty;

    [XmlElement("DriverCabFileName")]
    public ComponentDisplay DriverCabFileName = new ComponentDisplay();

    [XmlElement("SupportedSystems")]
    public PackageSystems SupportedSystems;

    [XmlElement("SupportedOperatingSystems")]
    public PackageOperatingSystems SupportedOperatingSystems;
  }

  public class PackageSystems
  {
    [XmlElement("Brand")]
    public List<Brand> Brands = new List<Brand>();
  }

  public class Brand
  {
    [XmlAttribute("brandDisplayName")]
    public string BrandDisplayName = String.Empty;

    [XmlElement("Model")]
    public List<Model> Models = new List<Model>();
  }

  public class Model
  {
    [XmlAttribute("systemID")]
    public string SystemID = String.Empty;

    [XmlAttribute("modelDisplayName")]
    public string ModelDisplayName = String.Empty;
  }

  public class PackageOperatingSystems
  {
    [XmlElement("OperatingSystem")]
    public List<PackageOS> OSs = new List<PackageOS>();
  }

  /// <summary>
  /// An empty OsArchitecture means x86, "any" matches every one; Version is "Major.Minor".
  /// </summary>
  public class PackageOS
  {
    [XmlAttribute("vendor")]
    public string Vendor = String.Empty;

    [XmlAttribute("version")]
    public string Version = String.Empty;

    [XmlAttribute("osArchitecture")]
    public string OsArchitecture = String.Empty;
  }
}
