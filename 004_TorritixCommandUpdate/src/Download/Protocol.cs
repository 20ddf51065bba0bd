/*
 * Transfer protocol names: SMB is 0 and the default, then FTP, then HTTP.
 */
namespace Torritix.CommandUpdate.Download
{
    public enum Protocol
    {
        SMB,
        FTP,
        HTTP
    }
}
