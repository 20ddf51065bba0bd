// Stand-in for System.Management.ManagementException: the error a WMI call reports
// (no machine file, invalid namespace, query, class, method or property).
namespace System.Management
{
    [Serializable]
    public class ManagementException : SystemException
    {
        internal ManagementException(string message) : base(message)
        {
        }
    }
}
