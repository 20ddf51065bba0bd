using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.CommandUpdate.Tests.SystemInfo
{
    /// <summary>
    /// A copy of the sample stand-in machine (stubs/host/machine.xml) in a temporary folder, named
    /// by TORRITIX_HOST while it lives; an optional change is applied to the copy first.
    /// </summary>
    internal sealed class StandInMachine : IDisposable
    {
        public const string Variable = "TORRITIX_HOST";

        private readonly string _saved = Environment.GetEnvironmentVariable(Variable);

        public StandInMachine(Action<XDocument> change = null)
        {
            Directory = Path.Combine(Path.GetTempPath(), "tcu-machine-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
            File = Path.Combine(Directory, "machine.xml");
            XDocument doc = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host", "machine.xml"));
            if (change != null)
            {
                change(doc);
            }
            doc.Save(File);
            Environment.SetEnvironmentVariable(Variable, File);
        }

        public string Directory { get; }

        public string File { get; }

        public XDocument Read()
        {
            return XDocument.Load(File);
        }

        /// <summary>
        /// The first instance of a class in a WMI namespace of the machine.
        /// </summary>
        public static XElement Instance(XDocument machine, string wmiNamespace, string className)
        {
            return machine.Root.Elements("Namespace")
                .Single(n => string.Equals((string)n.Attribute("name"), wmiNamespace, StringComparison.OrdinalIgnoreCase))
                .Element(className);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Variable, _saved);
            System.IO.Directory.Delete(Directory, true);
        }
    }
}
