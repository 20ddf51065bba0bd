using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.CommandUpdate.Query
{
  /// <summary>
  /// An update package of the catalog. SupportedSystems, SupportedOperatingSystems and
  /// ISVCertifications stay null when the catalog leaves them out: no systems or operating systems
  /// listed means the update is not restricted, and a null ISVCertifications means it is not
  /// ISV-certified.
  /// </summary>
  public class SoftwareComponent : Component
  {
    [XmlAttribute("identifier")]
    public string Identifier = String.Empty;

    [XmlAttribute("packageType")]
    public string PackageType = String.Empty;

    [XmlElement("Name")]
    public ComponentDisplay Name = new ComponentDisplay();

    [XmlElement("ComponentType")]
    public ComponentValue ComponentType = new ComponentValue();

    [XmlElement("Description")]
    public ComponentDisplay Description = new ComponentDisplay();

    [XmlElement("Category")]
    public ComponentValue Category = new ComponentValue();

    [XmlElement("Criticality")]
    public ComponentValue Criticality = new ComponentValue();

    [XmlElement("SupportedDevices")]
    public ComponentDevices SupportedDevices = new ComponentDevices();

    [XmlElement("SupportedSystems")]
    public ComponentSystems SupportedSystems;

    [XmlElement("SupportedOperatingSystems")]
    public ComponentOperatingSystems SupportedOperatingSystems;

    [XmlElement("ISVCertifications")]
    public ComponentISVCertifications ISVCertifications;

    /// <summary>
    /// Filled by the comparison for ISV catalogs.
    /// </summary>
    [XmlIgnore]
    public List<ISVDataReport> ISVDataReports = new List<ISVDataReport>();

    /// <summary>
    /// Set when the component came from the ISV catalog merged into the PDK one.
    /// </summary>
    [XmlIgnore]
    public bool IsvUpdate;

    /// <summary>
    /// Set by the comparison for a dock component that is staged, not installed.
    /// </summary>
    [XmlIgnore]
    public bool StagedDockComponent;
  }

  /// <summary>
  /// An element holding only display text, such as Name and Description.
  /// </summary>
  public class ComponentDisplay
  {
    [XmlElement("Display")]
    public CDataString Display = new CDataString();

    public override string ToString()
    {
      return Display == null ? String.Empty : Display.ToString();
    }
  }

  /// <summary>
  /// An element holding a code and its display text, such as ComponentType, Category and
  /// Criticality.
  /// </summary>
  public class ComponentValue
  {
    [XmlAttribute("value")]
    public string Value = String.Empty;

    [XmlElement("Display")]
    public CDataString Display = new CDataString();
  }

  public class ComponentDevices
  {
    [XmlElement("Device")]
    public List<ComponentDevice> Devices = new List<ComponentDevice>();
  }

  public class ComponentDevice
  {
    [XmlAttribute("componentID")]
    public string ComponentID = String.Empty;

    [XmlElement("Display")]
    public CDataString Display = new CDataString();

    [XmlElement("PCI")]
    public List<ComponentDevicePciInfo> PCI = new List<ComponentDevicePciInfo>();

    [XmlElement("Dependency")]
    public List<ComponentDependency> Dependencies = new List<ComponentDependency>();

    /// <summary>
    /// The device description.
    /// </summary>
    public override string ToString()
    {
      return Display == null ? String.Empty : Display.ToString();
    }
  }

  /// <summary>
  /// PCI identity of a device; an empty or "*" sub ID matches any.
  /// </summary>
  public class ComponentDevicePciInfo
  {
    [XmlAttribute("vendorID")]
    public string VendorID = String.Empty;

    [XmlAttribute("deviceID")]
    public string DeviceID = String.Empty;

    [XmlAttribute("subVendorID")]
    public string SubVendorID = String.Empty;

    [XmlAttribute("subDeviceID")]
    public string SubDeviceID = String.Empty;
  }

  /// <summary>
  /// A device application older than Version needs the component whose Identifier is
  /// PrerequisiteID first.
  /// </summary>
  public class ComponentDependency
  {
    [XmlAttribute("componentID")]
    public string ComponentID = String.Empty;

    [XmlAttribute("componentType")]
    public string ComponentType = String.Empty;

    [XmlAttribute("version")]
    public string Version = String.Empty;

    [XmlAttribute("prerequisiteID")]
    public string PrerequisiteID = String.Empty;

    [XmlAttribute("rebootFlag")]
    public string RebootFlag = "false";
  }

  public class ComponentSystems
  {
    [XmlElement("Brand")]
    public List<ComponentBrand> Brands = new List<ComponentBrand>();
  }

  public class ComponentBrand
  {
    [XmlElement("Model")]
    public List<ComponentModel> Models = new List<ComponentModel>();
  }

  public class ComponentModel
  {
    [XmlAttribute("systemID")]
    public string SystemID = String.Empty;
  }

  public class ComponentOperatingSystems
  {
    [XmlElement("OperatingSystem")]
    public List<ComponentOS> OSs = new List<ComponentOS>();
  }

  /// <summary>
  /// An empty CpuArchitecture means x86, "any" matches every one; Version is "Major.Minor".
  /// </summary>
  public class ComponentOS
  {
    [XmlAttribute("vendor")]
    public string Vendor = String.Empty;

    [XmlAttribute("version")]
    public string Version = String.Empty;

    [XmlAttribute("cpuArchitecture")]
    public string CpuArchitecture = String.Empty;
  }

  public class ComponentISVCertifications
  {
    [XmlElement("ISVCertification")]
    public List<ComponentISVCertification> ISVCertificationList = new List<ComponentISVCertification>();
  }

  public class ComponentISVCertification
  {
    [XmlElement("ISVInfo")]
    public ComponentISVInfo ISVInfo;
  }

  public class ComponentISVInfo
  {
    [XmlElement("Name")]
    public ComponentDisplay Name = new ComponentDisplay();

    [XmlElement("ISVProduct")]
    public List<ComponentISVProduct> ISVProductList = new List<ComponentISVProduct>();
  }

  public class ComponentISVProduct
  {
    [XmlAttribute("productID")]
    public string ProductID = String.Empty;

    [XmlAttribute("allVersions")]
    public string AllVersions = "false";

    [XmlAttribute("version")]
    public string Version = String.Empty;

    [XmlElement("Display")]
    public CDataString Display = new CDataString();
  }
}
