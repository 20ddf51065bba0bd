// Stand-in for the WMI providers' methods that the product invokes, working on the stand-in
// machine file:
//   Win32_OperatingSystem.Reboot()             records <Reboot requested="UTC time"/> under <Machine>; no reboot
//   Win32_Service.Change(...)                  stores the given (non-null) values on the service instance
//   SystemRestore.CreateRestorePoint(...)       Begin (100/102) adds a SystemRestore instance; End (101/103)
//                                              closes it, and with type 13 (cancelled) removes it
//   Win32_Tpm.IsEnabled/IsActivated/IsOwned    out <name> = the instance's <name>_InitialValue
//   Win32_EncryptableVolume.GetProtectionStatus out ProtectionStatus = the instance's ProtectionStatus
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
    internal class MethodCall
    {
        public MethodHandler Method;
        public XDocument Document;
        public XElement Namespace;
        public XElement Instance;
        public Dictionary<string, object> In;
        public Dictionary<string, object> Out = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public bool Changed;
    }

    internal class MethodHandler
    {
        public string Class;
        public string Name;
        public bool Static;
        public string[] In = new string[0];
        public string[] Out = new string[0];
        public Func<MethodCall, uint> Run;
    }

    internal static class Methods
    {
        private const uint Ok = 0;
        private const uint ErrorInvalidParameter = 87;
        private const uint ErrorNotFound = 1168;

        private static readonly List<MethodHandler> Handlers = new List<MethodHandler>
        {
            new MethodHandler { Class = "Win32_OperatingSystem", Name = "Reboot", Run = Reboot },
            new MethodHandler
            {
                Class = "Win32_Service", Name = "Change", Run = Change,
                In = new[] { "DisplayName", "PathName", "ServiceType", "ErrorControl", "StartMode", "DesktopInteract", "StartName", "StartPassword", "LoadOrderGroup", "LoadOrderGroupDependencies", "ServiceDependencies" },
            },
            new MethodHandler { Class = "SystemRestore", Name = "CreateRestorePoint", Static = true, In = new[] { "Description", "RestorePointType", "EventType" }, Run = CreateRestorePoint },
            new MethodHandler { Class = "Win32_Tpm", Name = "IsEnabled", Out = new[] { "IsEnabled" }, Run = TpmFlag },
            new MethodHandler { Class = "Win32_Tpm", Name = "IsActivated", Out = new[] { "IsActivated" }, Run = TpmFlag },
            new MethodHandler { Class = "Win32_Tpm", Name = "IsOwned", Out = new[] { "IsOwned" }, Run = TpmFlag },
            new MethodHandler { Class = "Win32_EncryptableVolume", Name = "GetProtectionStatus", Out = new[] { "ProtectionStatus" }, Run = GetProtectionStatus },
        };

        internal static MethodHandler Find(string className, string methodName)
        {
            MethodHandler handler = Handlers.FirstOrDefault(h =>
                string.Equals(h.Class, className, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(h.Name, methodName, StringComparison.OrdinalIgnoreCase));
            if (handler == null)
            {
                throw new ManagementException("Invalid method: " + className + "." + methodName);
            }
            return handler;
        }

        internal static Dictionary<string, object> Invoke(ManagementObject target, string methodName, Dictionary<string, object> inValues)
        {
            MethodHandler handler = Find(target.Path.ClassName, methodName);
            string ns = target.BoundNamespace;
            return MachineFile.Update(doc =>
            {
                var call = new MethodCall { Method = handler, Document = doc, Namespace = MachineFile.FindNamespace(doc, ns), In = inValues };
                if (!handler.Static)
                {
                    call.Instance = target.FindInstance(call.Namespace);
                }
                call.Out["ReturnValue"] = handler.Run(call);
                return Tuple.Create(call.Out, call.Changed);
            });
        }

        private static object In(MethodCall call, string name)
        {
            object value;
            call.In.TryGetValue(name, out value);
            return value;
        }

        private static uint Reboot(MethodCall call)
        {
            call.Document.Root.Add(new XElement("Reboot", new XAttribute("requested", DateTime.UtcNow.ToString("o"))));
            call.Changed = true;
            return Ok;
        }

        private static uint Change(MethodCall call)
        {
            // This stub stores every non-null value as given and returns Ok, while the real
            // Win32_Service.Change checks its arguments and returns nonzero codes, such as 21 for
            // an invalid parameter.
            foreach (KeyValuePair<string, object> value in call.In.Where(v => v.Value != null))
            {
                MachineFile.WriteProperty(call.Instance, value.Key, value.Value);
                call.Changed = true;
            }
            return Ok;
        }

        private static uint CreateRestorePoint(MethodCall call)
        {
            string description = Convert.ToString(In(call, "Description"));
            uint pointType = Convert.ToUInt32(In(call, "RestorePointType") ?? 0);
            uint eventType = Convert.ToUInt32(In(call, "EventType") ?? 0);
            List<XElement> points = MachineFile.Instances(call.Namespace, "SystemRestore");

            if (eventType == 100 || eventType == 102)
            {
                // This stub adds a new point on every begin call, while the real provider can skip
                // creating one when another point was made recently, by default within 24 hours.
                uint sequence = points.Select(p => Convert.ToUInt32(MachineFile.ReadValue(MachineFile.FindProperty(p, "SequenceNumber")))).DefaultIfEmpty(0u).Max() + 1;
                var point = new XElement("SystemRestore");
                MachineFile.WriteProperty(point, "Description", description);
                MachineFile.WriteProperty(point, "RestorePointType", pointType);
                MachineFile.WriteProperty(point, "EventType", eventType);
                MachineFile.WriteProperty(point, "SequenceNumber", sequence);
                MachineFile.WriteProperty(point, "CreationTime", ManagementDateTimeConverter.ToDmtfDateTime(DateTime.UtcNow));
                MachineFile.FindProperty(point, "CreationTime").SetAttributeValue("type", "datetime");
                call.Namespace.Add(point);
                call.Changed = true;
                return Ok;
            }

            if (eventType == 101 || eventType == 103)
            {
                XElement open = points.LastOrDefault(p =>
                    string.Equals(MachineFile.FindProperty(p, "Description")?.Value, description, StringComparison.Ordinal) &&
                    MachineFile.FindProperty(p, "EventType")?.Value == (eventType - 1).ToString());
                if (open == null)
                {
                    return ErrorNotFound;
                }
                if (pointType == 13)
                {
                    open.Remove();
                }
                else
                {
                    MachineFile.WriteProperty(open, "EventType", eventType);
                }
                call.Changed = true;
                return Ok;
            }

            return ErrorInvalidParameter;
        }

        private static uint TpmFlag(MethodCall call)
        {
            // The real Win32_Tpm methods report the TPM's current state, but in this stub the
            // answer is the instance's stored <name>_InitialValue, and a missing property gives
            // ErrorNotFound.
            XElement p = MachineFile.FindProperty(call.Instance, call.Method.Name + "_InitialValue");
            if (p == null)
            {
                return ErrorNotFound;
            }
            call.Out[call.Method.Name] = Convert.ToBoolean(MachineFile.ReadValue(p));
            return Ok;
        }

        private static uint GetProtectionStatus(MethodCall call)
        {
            XElement p = MachineFile.FindProperty(call.Instance, "ProtectionStatus");
            if (p == null)
            {
                return ErrorNotFound;
            }
            call.Out["ProtectionStatus"] = Convert.ToUInt32(MachineFile.ReadValue(p));
            return Ok;
        }
    }
}
