/*
 * Kinds of internal update, with callbacks for a finished update's results and for a fatal
 * exception.
 */
namespace Torritix.CommandUpdate.Download
{
    public enum InternalUpdateTypes
    {
        Unknown,
        InventoryCollector,
    }

    public delegate void InternalUpdateCompletedCallback(InternalUpdateResults results);

    public delegate void InternalUpdateFatalErrorCallback(System.Exception ex);
}
