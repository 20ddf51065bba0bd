// RunExe and some views import these namespaces but use nothing from them. A namespace exists in
// C# only through a type declared in it, so each gets one empty internal class.

namespace Torritix.CommandUpdate.GUI.Resources
{
    internal static class NamespaceMarker { }
}

namespace Torritix.CommandUpdate.Universal
{
    internal static class NamespaceMarker { }
}

namespace Torritix.CommandUpdate.Universal.Error
{
    internal static class NamespaceMarker { }
}

namespace Torritix.CommandUpdate.Universal.WCF
{
    internal static class NamespaceMarker { }
}

namespace Torritix.CommandUpdate.Universal.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Torritix.CommandUpdate.Magic
{
    internal static class NamespaceMarker { }
}
