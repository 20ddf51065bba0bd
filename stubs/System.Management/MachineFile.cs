// Stand-in for the Windows WMI repository: reads and writes the stand-in machine file, an XML
// description of a Windows machine whose path is the environment variable TORRITIX_HOST.
//
// Format (the sample stubs/host/machine.xml says the same at its top):
//   <Machine>
//     <Namespace name="root\CIMV2">
//       <Win32_BIOS>                                  one element per instance, named after its class
//         <SerialNumber>TX5K42Q</SerialNumber>        one child per property (type="string" default)
//         <ChassisTypes type="uint16[]"><Value>10</Value></ChassisTypes>
//       </Win32_BIOS>
//     </Namespace>
//     <Reboot requested="..."/>                     written by Win32_OperatingSystem.Reboot
//   </Machine>
// Class, property and namespace names compare without case, as in WMI.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace System.Management
{
    /// <summary>
    /// Maps the XML machine file onto WMI-style lookups. The path comes from TORRITIX_HOST and must
    /// name an existing file. Load reads the file with shared read access, while Update parses it
    /// and applies a change under an exclusive lock, truncating and rewriting it only when the
    /// change's second item is true. Both retry an IOException up to 50 times, 100 ms apart, before
    /// letting it through. Namespace names are compared after NormalizeNamespace, and each
    /// property's type attribute picks the CLR type it is read as and is set from the CLR type it
    /// is written with.
    /// </summary>
    internal static class MachineFile
    {
        internal const string Variable = "TORRITIX_HOST";
        internal const string DefaultNamespace = @"root\cimv2";

        internal static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(Variable);
                if (string.IsNullOrEmpty(path))
                {
                    throw new ManagementException("Not connected: the environment variable " + Variable + " names no machine file");
                }
                if (!File.Exists(path))
                {
                    throw new ManagementException("Not connected: machine file not found: " + path);
                }
                return path;
            }
        }

        /// <summary>Reads the machine file; another process may be writing it, so sharing errors are retried.</summary>
        internal static XDocument Load()
        {
            string path = FilePath;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        return XDocument.Load(stream);
                    }
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Runs a change on the machine file under an exclusive lock and saves it when the change says so.</summary>
        internal static T Update<T>(Func<XDocument, Tuple<T, bool>> change)
        {
            string path = FilePath;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        XDocument doc = XDocument.Load(stream);
                        Tuple<T, bool> result = change(doc);
                        if (result.Item2)
                        {
                            stream.SetLength(0);
                            doc.Save(stream);
                        }
                        return result.Item1;
                    }
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>"\\.\root\CIMV2", "root/cimv2" and "ROOT\CIMV2" all name the same namespace.</summary>
        internal static string NormalizeNamespace(string ns)
        {
            if (string.IsNullOrEmpty(ns))
            {
                return DefaultNamespace;
            }
            string n = ns.Replace('/', '\\').Trim();
            if (n.StartsWith(@"\\"))
            {
                int next = n.IndexOf('\\', 2);
                // The machine name after the leading backslashes is dropped, so
                // \\server\root\cimv2 reads this same file, where WMI would connect to that
                // server.
                n = next < 0 ? string.Empty : n.Substring(next + 1);
            }
            return n.Trim('\\').ToLowerInvariant();
        }

        internal static XElement FindNamespace(XDocument doc, string ns)
        {
            string wanted = NormalizeNamespace(ns);
            XElement found = doc.Root.Elements("Namespace")
                .FirstOrDefault(e => NormalizeNamespace((string)e.Attribute("name")) == wanted);
            if (found == null)
            {
                throw new ManagementException("Invalid namespace: " + ns);
            }
            return found;
        }

        internal static List<XElement> Instances(XElement ns, string className)
        {
            return ns.Elements().Where(e => string.Equals(e.Name.LocalName, className, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        internal static XElement FindProperty(XElement instance, string name)
        {
            return instance.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Reads every property of an instance as the CLR type WMI hands out.</summary>
        internal static Dictionary<string, object> ReadProperties(XElement instance)
        {
            var props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement p in instance.Elements())
            {
                props[p.Name.LocalName] = ReadValue(p);
            }
            return props;
        }

        internal static object ReadValue(XElement p)
        {
            string type = ((string)p.Attribute("type") ?? "string").Trim().ToLowerInvariant();
            if (type.EndsWith("[]"))
            {
                string itemType = type.Substring(0, type.Length - 2);
                List<XElement> values = p.Elements("Value").ToList();
                Array array = Array.CreateInstance(ClrType(itemType), values.Count);
                for (int i = 0; i < values.Count; i++)
                {
                    array.SetValue(Convert(itemType, values[i].Value), i);
                }
                return array;
            }
            return Convert(type, p.Value);
        }

        private static Type ClrType(string type)
        {
            switch (type)
            {
                case "boolean": return typeof(bool);
                case "uint8": return typeof(byte);
                case "sint8": return typeof(sbyte);
                case "uint16": return typeof(ushort);
                case "sint16": return typeof(short);
                case "uint32": return typeof(uint);
                case "sint32": return typeof(int);
                case "uint64": return typeof(ulong);
                case "sint64": return typeof(long);
                case "real32": return typeof(float);
                case "real64": return typeof(double);
                case "string":
                case "datetime":
                    return typeof(string);
                default:
                    throw new ManagementException("Type mismatch: unknown property type " + type);
            }
        }

        private static object Convert(string type, string text)
        {
            Type clr = ClrType(type);
            if (clr == typeof(string))
            {
                return text;
            }
            if (clr == typeof(bool))
            {
                return bool.Parse(text.Trim());
            }
            return System.Convert.ChangeType(text.Trim(), clr, CultureInfo.InvariantCulture);
        }

        /// <summary>Writes a property value with the WMI type of its CLR value.</summary>
        internal static void WriteProperty(XElement instance, string name, object value)
        {
            XElement p = FindProperty(instance, name);
            if (p == null)
            {
                p = new XElement(name);
                instance.Add(p);
            }
            string type = TypeName(value.GetType());
            p.RemoveAttributes();
            if (type != "string")
            {
                p.SetAttributeValue("type", type);
            }
            p.Value = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is bool)
            {
                p.Value = ((bool)value) ? "true" : "false";
            }
        }

        private static string TypeName(Type t)
        {
            if (t == typeof(bool)) return "boolean";
            if (t == typeof(byte)) return "uint8";
            if (t == typeof(ushort)) return "uint16";
            if (t == typeof(short)) return "sint16";
            if (t == typeof(uint)) return "uint32";
            if (t == typeof(int)) return "sint32";
            if (t == typeof(ulong)) return "uint64";
            if (t == typeof(long)) return "sint64";
            if (t == typeof(double)) return "real64";
            return "string";
        }
    }
}
