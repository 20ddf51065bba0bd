// Stand-in for System.Management.ManagementBaseObject: the property values of one WMI object
// (an instance read from the machine file, or method in/out parameters).
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject : IDisposable
    {
        internal Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Properties a query selected; null when it selected all of them.</summary>
        internal HashSet<string> Selected;

        internal string NamespaceName = MachineFile.DefaultNamespace;
        internal string ClassName = string.Empty;

        internal ManagementBaseObject()
        {
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (Values.TryGetValue(propertyName, out value))
                {
                    return value;
                }
                if (Selected != null && !Selected.Contains(propertyName))
                {
                    throw new ManagementException("Not found: " + propertyName);
                }
                return null;
            }
            set
            {
                Values[propertyName] = value;
            }
        }

        public virtual ManagementPath ClassPath
        {
            get
            {
                var path = new ManagementPath();
                path.NamespacePath = NamespaceName;
                path.RelativePath = ClassName;
                return path;
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
