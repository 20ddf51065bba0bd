namespace Torritix.CommandUpdate.Query
{
  /// <summary>
  /// What the inventory collector reported for a device that an ISV-certified update applies to;
  /// built during the comparison, never read from the catalog.
  /// </summary>
  public class ISVDataReport
  {
    public ISVDataReport(string componentID, string icVersion, string icDisplayName, string icPackageVersion)
    {
      ComponentIDForReport = componentID;
      VersionFromInventoryCollector = icVersion;
      NameFromInventoryCollector = icDisplayName;
      PackageVersionFromInventoryCollector = icPackageVersion;
    }

    public string ComponentIDForReport { get; private set; }

    public string VersionFromInventoryCollector { get; private set; }

    public string NameFromInventoryCollector { get; private set; }

    public string PackageVersionFromInventoryCollector { get; private set; }
  }
}
