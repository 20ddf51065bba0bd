/*
 * Callback type that receives the results of an inventory collector update.
 */
using Torritix.CommandUpdate.Download;

namespace Torritix.CommandUpdate.Core
{
    public delegate void InventoryCollectorUpdateComplete(InternalUpdateResults results);
}
