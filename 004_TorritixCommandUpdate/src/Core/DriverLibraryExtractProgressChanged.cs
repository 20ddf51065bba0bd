/*
 * Declares a callback signature receiving two byte counts: processed so far and total.
 */
namespace Torritix.CommandUpdate.Core
{
    public delegate void DriverLibraryExtractProgressChanged(long bytesProcessed, long bytesTotal);
}
