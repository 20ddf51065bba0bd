/*
 * Wraps one SoftwareComponent and turns its raw manifest fields into display values: a name, a
 * combined version, an update type, an urgency and a size. Flags and links such as Dependency,
 * IsDependency and PrerequisiteFor are plain properties that callers set; nothing in this class
 * reads them. Most getters read _component directly, so a ComponentInfo built with a null
 * component only works with the ISV fields and SoftwareComponentHasComponentID. The two extension
 * classes convert whole lists in either direction and keep their order.
 */
using Torritix.CommandUpdate.Compare;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System;

namespace Torritix.CommandUpdate.Query
{
  public class ComponentInfo
  {
    /// <summary>
    /// Backing component for every derived property below; the SoftwareComponent property hands the
    /// same reference back.
    /// </summary>
    private SoftwareComponent _component;

    public DependencyTreeNode Dependency { get; set; }

    public bool HasDependency { get; set; }

    public bool IsDependency { get; set; }

    public bool RequiresRebootToContinue { get; set; }


    public bool IsDockUpdate { get; set; }


    public SystemApplicabilityType SystemApplicability { get; set; }
    
    public string ReleaseID
    {
      get
      {
        return _component.ReleaseID ?? String.Empty;
      }
    }

    public ComponentInfo PrerequisiteFor { get; set; }

    public string Name
    {
      get
      {
        // An empty display name falls back to the manifest file name without its extension, e.g. a
        // ManifestPath of "drivers/ABC12.EXE" gives "ABC12".
        if (String.IsNullOrEmpty(_component.Name.Display.Value))
        {
          return Path.GetFileNameWithoutExtension(_component.ManifestPath);
        }

        string name = _component.Name.Display.Value;
        // Strips a trailing ", <version>" from the display name; the versions go into the pattern
        // unescaped, so dots match any character. A version that is not set strips nothing.
        if (!String.IsNullOrEmpty(_component.TorritixVersion))
        {
          name = Regex.Replace(name, String.Format(",\\s*{0}", _component.TorritixVersion), String.Empty);
        }
        if (!String.IsNullOrEmpty(_component.VendorVersion))
        {
          // The vendor version is removed first with an optional "v" or "v." prefix, ignoring
          // case, and then again without a prefix and with case. E.g. "Foo Driver, V1.2" with
          // VendorVersion "1.2" becomes "Foo Driver".
          name = Regex.Replace(name, String.Format(",\\s*(v|v.){0}", _component.VendorVersion), String.Empty, RegexOptions.IgnoreCase);
          name = Regex.Replace(name, String.Format(",\\s*{0}", _component.VendorVersion), String.Empty);
        }
        // Trim clears whitespace left around the removed version text.
        return name.Trim();
      }
    }

    public string Date
    {
      get
      {
        return _component.ReleaseDate ?? String.Empty;
      }
    }

    public string Version
    {
      get
      {
        return _component.VendorVersion ?? String.Empty;
      }
    }

    public ComponentISVCertifications ISVCertifications { get; set; }

    /// <summary>
    /// Starts as an empty list; the constructor replaces it with the component's own list when a
    /// component is given.
    /// </summary>
    public List<ISVDataReport> ISVDataReports = new List<ISVDataReport>();

    /// <summary>
    /// Returns false when the component, its SupportedDevices or the device list is null. Otherwise
    /// it is true when any device's ComponentID equals the argument exactly, including case.
    /// </summary>
    public bool SoftwareComponentHasComponentID(string componentID)
    {
      if (_component == null || _component.SupportedDevices == null || _component.SupportedDevices.Devices == null)
      {
        return false;
      }

      return _component.SupportedDevices.Devices.Any(d => d.ComponentID == componentID);
    }

    public ComponentInfo(SoftwareComponent component)
    {
      _component = component;

      if (component != null)
      {
        ISVCertifications = component.ISVCertifications;
        ISVDataReports = component.ISVDataReports;
      }
    }

    public override string ToString()
    {
      // E.g. ReleaseID "ABC12", name "Foo Driver" and versions A02/1.2.3 give "ABC12 Foo Driver
      // (A02 (1.2.3))".
      return String.Format("{0} {1} ({2})", ReleaseID, Name, DisplayVersion);
    }

    public string DisplayVersion
    {
      get
      {
        string torritixVersion = String.IsNullOrEmpty(_component.TorritixVersion) ? String.Empty : _component.TorritixVersion;
        string vendorVersion = String.IsNullOrEmpty(_component.VendorVersion) ? String.Empty : _component.VendorVersion;
        // Both versions set and different gives "torritix (vendor)", e.g. "A02 (1.2.3)"; equal
        // versions show once; neither gives "NA".
        if (torritixVersion != vendorVersion &&
            torritixVersion.Length > 0 &&
            vendorVersion.Length > 0)
        {
          return String.Format("{0} ({1})", torritixVersion, vendorVersion);
        }
        else if (torritixVersion.Length == 0 &&
                 vendorVersion.Length == 0)
        {
          return "NA";
        }
        else if (vendorVersion.Length == 0)
        {
          return torritixVersion;
        }
        else
        {
          return vendorVersion;
        }
      }
    }

    public string DisplayUpdateType
    {
      get
      {
        return _component.ComponentType.Display.Value ?? String.Empty;
      }
    }

    public ComponentUpdateType UpdateType
    {
      get
      {
        // The display type is compared upper-cased, so "Patch/Upgrade" maps to Patch; empty or
        // unlisted text gives Unknown.
        switch (DisplayUpdateType.ToUpper())
        {
          case "APPLICATION":
            return ComponentUpdateType.Application;

          case "DRIVER":
            return ComponentUpdateType.Driver;

          case "FIRMWARE":
            return ComponentUpdateType.Firmware;

          case "BIOS":
            return ComponentUpdateType.BIOS;

          case "PATCH/UPGRADE":
            return ComponentUpdateType.Patch;

          case "UTILITY":
            return ComponentUpdateType.Utility;

          default:
            return ComponentUpdateType.Unknown;
        }

      }
    }

    /// <summary>
    /// The text is the enum member name of Urgency, e.g. "Recommended".
    /// </summary>
    public string DisplayUrgency
    {
      get
      {
        return Urgency.ToString();
      }
    }

    public ComponentUrgencyType Urgency
    {
      get
      {
        // Criticality codes map "1" to Recommended, "2" to Urgent and "3" to Optional; empty or
        // any other code also gives Optional.
        if (String.IsNullOrEmpty(_component.Criticality.Value))
        {
          return ComponentUrgencyType.Optional;
        }

        switch (_component.Criticality.Value)
        {
          case "2":
            return ComponentUrgencyType.Urgent;

          case "1":
            return ComponentUrgencyType.Recommended;

          case "3":
            return ComponentUrgencyType.Optional;
        }

        return ComponentUrgencyType.Optional;
      }
    }

    public string Description
    {
      get
      {
        return _component.Description.Display.Value ?? String.Empty;
      }
    }

    public string Category
    {
      get
      {
        return (String)(_component.Category.Display ?? String.Empty);
      }
    }

    public string FilePath
    {
      get
      {
        return _component.FilePath ?? String.Empty;
      }
    }

    /// <summary>
    /// Decimal text of DownloadSize as returned by long.ToString, with no unit or digit grouping
    /// added.
    /// </summary>
    public string FileSize
    {
      get
      {
        return this.DownloadSize.ToString();
      }
    }

    public long DownloadSize
    {
      get
      {
        return _component.Size;
      }
    }

    public SoftwareComponent SoftwareComponent
    {
      get
      {
        return _component;
      }
    }
  }

  public static class ComponentInfoExtentions
  {
    public static List<SoftwareComponent> ToSoftwareComponent(this List<ComponentInfo> componentInfos)
    {
      return componentInfos.Select(info => info.SoftwareComponent).ToList();
    }
  }

  public static class SoftwareComponentExtentions
  {
    /// <summary>
    /// Every input entry gets its own ComponentInfo, so a null entry gives a wrapper with a null
    /// component.
    /// </summary>
    public static List<ComponentInfo> ToComponentInfo(this List<SoftwareComponent> components)
    {
      List<ComponentInfo> results = new List<ComponentInfo>();
      components.ForEach(component => results.Add(new ComponentInfo(component)));
      return results;
    }
  }
}
