/*
 * Defines how a catalog manifest maps to XML for XmlSerializer: a "Manifest" root with base
 * location, release and timestamp attributes, repeated inventory and software component elements,
 * and a prerequisites block. Component holds the attributes both component kinds share and orders
 * components by ReleaseID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Query
{
  [XmlRoot("Manifest")]
  public class DupCatalogManifest : XmlSerialized
  {
    public DupCatalogManifest()
    {
    }

    #region Public Class Data
    [XmlAttribute("baseLocation")]
    public string BaseLocation;

    [XmlAttribute("releaseID")]
    public string ReleaseID;

    /// <summary>
    /// Defaults to the construction time and is replaced whenever the XML carries a dateTime
    /// attribute.
    /// </summary>
    [XmlAttribute("dateTime")]
    public DateTime Timestamp = DateTime.Now;

    #region Public Class Data Collections

    /// <summary>
    /// XmlElement on a list writes each item as its own element directly under the root, with no
    /// wrapper element.
    /// </summary>
    [XmlElement("InventoryComponent")]
    public List<InventoryComponent> InventoryComponents = new List<InventoryComponent>();

    [XmlElement("SoftwareComponent")]
    public List<SoftwareComponent> SoftwareComponents = new List<SoftwareComponent>();

    [XmlElement("Prerequisites")]
    public ManifestPrerequisites Prerequisites = new ManifestPrerequisites();
    #endregion

    /// <summary>
    /// Ignored by the serializer, so these are never read from or written to the XML.
    /// </summary>
    [XmlIgnore]
    public string FilePath = String.Empty;

    [XmlIgnore]
    public string ISVBaselocation = String.Empty;
    #endregion
  }

  public abstract class Component : System.IComparable
  {
    #region Public Class Data
    [XmlAttribute("torritixVersion")]
    public string TorritixVersion;

    [XmlAttribute("hashMD5")]
    public string Md5HashValue;

    [XmlAttribute("path")]
    public string ManifestPath;

    [XmlAttribute("releaseID")]
    public string ReleaseID;

    /// <summary>
    /// The default uses the full month name, a two-digit day and a four-digit year in the current
    /// culture.
    /// </summary>
    [XmlAttribute("releaseDate")]
    public string ReleaseDate = DateTime.Now.ToString("MMMM dd, yyyy");

    [XmlAttribute("schemaVersion")]
    public string SchemaVersion;

    [XmlAttribute("size")]
    public long Size;

    /// <summary>
    /// The default uses the round-trip "o" format, which keeps fractional seconds and offset
    /// information.
    /// </summary>
    [XmlAttribute("dateTime")]
    public string Timestamp = DateTime.Now.ToString("o");

    [XmlAttribute("vendorVersion")]
    public string VendorVersion;

    [XmlIgnore]
    public string FilePath = String.Empty;

    /// <summary>
    /// Orders by ReleaseID with the culture-sensitive String.Compare; a null ReleaseID sorts first.
    /// </summary>
    int IComparable.CompareTo(Object obj)
    {
      if (obj == null)
      {
        return String.Compare(ReleaseID, null);
      }

      Component component = obj as Component;
      return String.Compare(ReleaseID, component.ReleaseID);
    }
    #endregion
  }

  public class InventoryComponent : Component
  {
    [XmlAttribute("osCode")]
    public string OsCode = String.Empty;
  }

  public class ManifestPrerequisites
  {
    [XmlElement("SoftwareComponent")]
    public List<SoftwareComponent> SoftwareComponents = new List<SoftwareComponent>();
  }
}
