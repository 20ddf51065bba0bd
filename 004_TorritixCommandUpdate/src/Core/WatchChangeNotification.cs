/*
 * Parameterless callback type for change notifications; it carries no details.
 */
namespace Torritix.CommandUpdate.Core
{
    public delegate void WatchChangeNotification();
}
