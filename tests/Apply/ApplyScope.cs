using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Preferences;
using Torritix.CommandUpdate.Query;
using Torritix.CommandUpdate.Tests.Foundation;

namespace Torritix.CommandUpdate.Tests.Apply
{
    /// <summary>
    /// A fresh copy of the sample machine (TORRITIX_HOST), temporary settings and log, and the
    /// package log folders, for one install test; disposing puts everything back.
    /// </summary>
    internal sealed class ApplyScope : IDisposable
    {
        private readonly SettingsScope _settings = new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage);
        private readonly string _savedHost = Environment.GetEnvironmentVariable("TORRITIX_HOST");
        private readonly string _savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public ApplyScope()
        {
            MachineFile = Path.Combine(Directory, "machine.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host", "machine.xml"), MachineFile);
            Environment.SetEnvironmentVariable("TORRITIX_HOST", MachineFile);
            // Packages run without a log file switch log under the local application data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Directory, "LocalAppData"));
            InternalSettings.Default.ApplyDupLogFile = Path.Combine(Directory, "PackageLogs", "{0}.txt");
            UserSettings.Default.SystemRestorePointName = "Install tests";
        }

        public string Directory { get { return _settings.Directory; } }

        public string MachineFile { get; }

        public static string DataPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Apply", "Data", name);
        }

        /// <summary>
        /// Makes an update package with the stand-in's maker script; returns its path.
        /// </summary>
        public string MakePackage(string releaseID, int exitCode, params string[] identity)
        {
            string package = Path.Combine(Directory, "Packages", releaseID + ".exe");
            string arguments = string.Format("\"{0}\" --standin \"{1}\" \"{2}\" ReleaseID={3} ExitCode={4} {5}",
                DataPath("make-package.sh"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdatePackage.exe"),
                package, releaseID, exitCode, string.Join(" ", identity.Select(i => "\"" + i + "\"")));
            TestProcess.RunScript("bash", arguments);
            return package;
        }

        public static ComponentInfo Component(string releaseID, string updateType, string filePath)
        {
            SoftwareComponent component = new SoftwareComponent() { ReleaseID = releaseID, VendorVersion = "2.0", FilePath = filePath };
            component.Name.Display = "Update " + releaseID;
            component.ComponentType.Display = updateType;
            return new ComponentInfo(component);
        }

        /// <summary>
        /// The values of a property of the machine's instances of a class.
        /// </summary>
        public string[] Machine(string className, string property)
        {
            return XDocument.Load(MachineFile).Descendants(className).Select(e => (string)e.Element(property)).ToArray();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TORRITIX_HOST", _savedHost);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _savedDataHome);
            _settings.Dispose();
        }
    }
}
