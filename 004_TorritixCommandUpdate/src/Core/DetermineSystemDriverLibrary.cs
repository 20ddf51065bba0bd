/*
 * Completion callback for finding the system driver library, with its result codes: Success, or
 * the reason no library was matched.
 */
using Torritix.CommandUpdate.Query;

namespace Torritix.CommandUpdate.Core
{
    public delegate void DetermineSystemDriverLibraryComplete(DetermineSystemDriverLibraryResult result, DriverPackage systemDriverLibrary);

    public enum DetermineSystemDriverLibraryResult
    {
        /// <summary>
        /// Success is 0, so it is also the enum's default value.
        /// </summary>
        Success,
        ModelNotFound,
        OsNotFound,
        ModelNotSupported,
    }
}
