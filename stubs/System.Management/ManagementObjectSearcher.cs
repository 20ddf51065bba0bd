// Stand-in for System.Management.ManagementObjectSearcher: runs a WQL data query against the
// instances of the stand-in machine file.
using System.Collections.Generic;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _scope;
        private readonly string _query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            _scope = scope;
            _query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only queries that Wql parses work in this stub, so ASSOCIATORS OF and REFERENCES OF
            // queries, which WMI accepts, throw ManagementException.
            var wql = new Wql(_query);
            XElement ns = MachineFile.FindNamespace(MachineFile.Load(), _scope);
            var results = new List<ManagementObject>();
            List<XElement> instances = MachineFile.Instances(ns, wql.ClassName);
            for (int i = 0; i < instances.Count; i++)
            {
                Dictionary<string, object> all = MachineFile.ReadProperties(instances[i]);
                if (!wql.Matches(all))
                {
                    continue;
                }
                ManagementObject obj = ManagementObject.FromInstance(_scope, instances[i].Name.LocalName, i, all);
                if (wql.Selected != null)
                {
                    obj.Selected = wql.Selected;
                    obj.Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (string name in wql.Selected)
                    {
                        if (all.ContainsKey(name))
                        {
                            obj.Values[name] = all[name];
                        }
                    }
                }
                results.Add(obj);
            }
            return new ManagementObjectCollection(results);
        }

        public void Dispose()
        {
        }
    }
}
