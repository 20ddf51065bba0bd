namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Flags enum, so PDK | ISV (value 3) means both catalogs.
    /// </summary>
    [System.Flags]
    public enum ClientCatalogType 
    {
        PDK = 1, //Main PDK Catalog (with either updates, drivers, or both)
        ISV = 2, //3rd party ISV Catalog (with either updates, drivers, or both)
        Internal = PDK,
        ISVCatalog = ISV,
    }
}
