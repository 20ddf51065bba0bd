// Stand-in for the Windows machine an installer changes: reads and edits the stand-in machine
// file (the XML of WMI classes and instances named by the environment variable TORRITIX_HOST;
// format in stubs/System.Management/MachineFile.cs). Shared by the update package and DPInst
// stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace StandIns
{
    internal static class HostFile
    {
        internal const string Variable = "TORRITIX_HOST";

        /// <summary>Runs a change on the machine file under an exclusive lock and saves the file afterwards.</summary>
        internal static T Update<T>(Func<XDocument, T> change)
        {
            string path = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new FileNotFoundException("No machine file: set " + Variable, path);
            }
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        XDocument doc = XDocument.Load(stream, LoadOptions.PreserveWhitespace);
                        T result = change(doc);
                        stream.SetLength(0);
                        doc.Save(stream, SaveOptions.DisableFormatting);
                        return result;
                    }
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Instances of a class in a namespace ("root\cimv2" when none is given); names compare without case.</summary>
        internal static List<XElement> Instances(XDocument doc, string ns, string className)
        {
            string wanted = Normalize(string.IsNullOrEmpty(ns) ? @"root\cimv2" : ns);
            return doc.Root.Elements("Namespace")
                      .Where(n => Normalize((string)n.Attribute("name")) == wanted)
                      .SelectMany(n => n.Elements())
                      .Where(e => string.Equals(e.Name.LocalName, className, StringComparison.OrdinalIgnoreCase))
                      .ToList();
        }

        /// <summary>The values of a property: the items of an array property, else its one value.</summary>
        internal static List<string> Values(XElement instance, string name)
        {
            XElement p = instance.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            if (p == null)
            {
                return new List<string>();
            }
            if (((string)p.Attribute("type") ?? string.Empty).EndsWith("[]"))
            {
                return p.Elements("Value").Select(v => v.Value).ToList();
            }
            return new List<string> { p.Value };
        }

        /// <summary>Sets a string property, adding it when the instance lacks it; returns the old value.</summary>
        internal static string SetValue(XElement instance, string name, string value)
        {
            XElement p = instance.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            if (p == null)
            {
                p = new XElement(name);
                instance.Add(p);
            }
            string old = p.Value;
            p.RemoveAttributes();
            p.RemoveNodes();
            p.Value = value;
            return old;
        }

        private static string Normalize(string ns)
        {
            return (ns ?? string.Empty).Replace('/', '\\').Trim('\\').ToLowerInvariant();
        }
    }
}
