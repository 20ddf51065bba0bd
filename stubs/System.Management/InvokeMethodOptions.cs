// Stand-in for System.Management.InvokeMethodOptions: options of a WMI method call (none are used).
namespace System.Management
{
    public class InvokeMethodOptions
    {
    }
}
