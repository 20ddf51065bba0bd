// Stand-in for System.Management.ManagementObject and ManagementClass: a WMI instance or class of
// the stand-in machine file, with the methods the product invokes (see Methods.cs).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        private ManagementScope _scope = new ManagementScope();
        private ManagementPath _path = new ManagementPath();

        /// <summary>Position among the instances of its class when read from the machine file; -1 otherwise.</summary>
        internal int InstanceIndex = -1;

        public ManagementObject()
        {
        }

        public ManagementObject(string path)
        {
            _path = new ManagementPath(path);
        }

        internal static ManagementObject FromInstance(string scope, string className, int index, Dictionary<string, object> values)
        {
            var obj = new ManagementObject();
            obj._scope = new ManagementScope(scope);
            obj._path.RelativePath = className;
            obj.InstanceIndex = index;
            obj.Values = values;
            return obj;
        }

        public ManagementScope Scope
        {
            get { return _scope; }
            set { _scope = value ?? new ManagementScope(); }
        }

        public ManagementPath Path
        {
            get { return _path; }
            set { _path = value ?? new ManagementPath(); }
        }

        internal string BoundNamespace
        {
            get { return _path.NamespacePath.Length > 0 ? _path.NamespacePath : _scope.Namespace; }
        }

        public override ManagementPath ClassPath
        {
            get
            {
                var path = new ManagementPath();
                path.NamespacePath = BoundNamespace;
                path.RelativePath = _path.ClassName;
                return path;
            }
        }

        /// <summary>Finds this object's instance in the machine file: by position, else by the keys of its path.</summary>
        internal XElement FindInstance(XElement ns)
        {
            List<XElement> instances = MachineFile.Instances(ns, _path.ClassName);
            if (InstanceIndex >= 0)
            {
                if (InstanceIndex < instances.Count)
                {
                    return instances[InstanceIndex];
                }
                throw new ManagementException("Not found: " + ClassPath);
            }

            Dictionary<string, string> keys = _path.Keys;
            if (keys.Count == 0)
            {
                throw new ManagementException("Invalid method: an instance method was called on class " + _path.ClassName);
            }
            XElement found = instances.FirstOrDefault(i => keys.All(k =>
            {
                XElement p = MachineFile.FindProperty(i, k.Key);
                return p != null && string.Equals(p.Value, k.Value, StringComparison.OrdinalIgnoreCase);
            }));
            if (found == null)
            {
                throw new ManagementException("Not found: " + _path.RelativePath);
            }
            return found;
        }

        /// <summary>
        /// In this stub the in parameters come from Methods' table, each set to null, and a class
        /// or method missing from that table throws ManagementException even where WMI defines it.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            MethodHandler handler = Methods.Find(_path.ClassName, methodName);
            var inParams = new ManagementBaseObject { NamespaceName = BoundNamespace, ClassName = "__PARAMETERS" };
            foreach (string name in handler.In)
            {
                inParams.Values[name] = null;
            }
            return inParams;
        }

        /// <summary>
        /// The options argument is ignored in this stub, so a timeout set in it has no effect, and
        /// the call runs against the machine file through Methods rather than a WMI provider.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            var inValues = inParameters != null ? inParameters.Values : new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, object> outValues = Methods.Invoke(this, methodName, inValues);
            return new ManagementBaseObject { Values = outValues, NamespaceName = BoundNamespace, ClassName = "__PARAMETERS" };
        }

        /// <summary>args holds the in parameters, then the out parameters, which are filled in; returns ReturnValue.</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            MethodHandler handler = Methods.Find(_path.ClassName, methodName);
            var inValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; args != null && i < handler.In.Length && i < args.Length; i++)
            {
                inValues[handler.In[i]] = args[i];
            }
            Dictionary<string, object> outValues = Methods.Invoke(this, methodName, inValues);
            for (int j = 0; args != null && j < handler.Out.Length && handler.In.Length + j < args.Length; j++)
            {
                object value;
                outValues.TryGetValue(handler.Out[j], out value);
                args[handler.In.Length + j] = value;
            }
            return outValues["ReturnValue"];
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path) : base(path)
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            string ns = BoundNamespace;
            List<XElement> instances = MachineFile.Instances(MachineFile.FindNamespace(MachineFile.Load(), ns), Path.ClassName);
            var results = new List<ManagementObject>();
            for (int i = 0; i < instances.Count; i++)
            {
                results.Add(FromInstance(ns, instances[i].Name.LocalName, i, MachineFile.ReadProperties(instances[i])));
            }
            return new ManagementObjectCollection(results);
        }
    }
}
