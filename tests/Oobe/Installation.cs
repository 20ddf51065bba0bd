using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Torritix.CommandUpdate.Preferences;

namespace Torritix.CommandUpdate.Tests.Oobe
{
    /// <summary>
    /// A temporary installation of the programs, as a user runs them: the built files copied to an
    /// installation folder with a settings file naming that folder, a copy of the stand-in machine
    /// file, the schtasks stand-in on PATH and a registry of its own. Disposing removes it all.
    /// </summary>
    internal sealed class Installation : IDisposable
    {
        public Installation(params string[] settingNamesAndValues)
        {
            Root = Path.Combine(Path.GetTempPath(), "tcu-oobe-" + Guid.NewGuid().ToString("N"));
            Directory = Path.Combine(Root, "CommandUpdate");
            System.IO.Directory.CreateDirectory(Directory);
            string built = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in System.IO.Directory.GetFiles(built))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if ((ext == ".exe" || ext == ".dll" || ext == ".config") && !Path.GetFileName(file).StartsWith("xunit", StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(file, Path.Combine(Directory, Path.GetFileName(file)));
                }
            }

            var settings = new SettingsCollection();
            settings["AppInstallationPath"] = Directory;
            settings["LoggingPath"] = Path.Combine(Root, "Log");
            settings["AppDataDirectory"] = AppDataDirectory = Path.Combine(Root, "ProgramData", "ClientSystemUpdate");
            settings["DefaultTempDataDirectory"] = TempDataDirectory = Path.Combine(Root, "ProgramData", "CommandUpdate", "Temp");
            for (int i = 0; i < settingNamesAndValues.Length; i += 2)
            {
                settings[settingNamesAndValues[i]] = settingNamesAndValues[i + 1];
            }
            SettingsFile = Path.Combine(Directory, "Settings.xml");
            File.WriteAllText(SettingsFile, settings.ExportToXml(Encoding.Unicode), Encoding.Unicode);

            MachineFile = Path.Combine(Root, "machine.xml");
            File.Copy(Path.Combine(RepositoryRoot, "stubs", "host", "machine.xml"), MachineFile);
            Environment["TORRITIX_HOST"] = MachineFile;
            Environment["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            Environment["PATH"] = Path.Combine(RepositoryRoot, "stubs", "schtasks") + Path.PathSeparator + System.Environment.GetEnvironmentVariable("PATH");
        }

        /// <summary>
        /// Holds the installation folder, the machine file, its task folder and the registry.
        /// </summary>
        public string Root { get; }

        public string Directory { get; }

        public string MachineFile { get; }

        public string SettingsFile { get; }

        public string AppDataDirectory { get; }

        public string TempDataDirectory { get; }

        public Dictionary<string, string> Environment { get; } = new Dictionary<string, string>();

        public static string RepositoryRoot => TestProcess.SourceRoot;

        /// <summary>
        /// Runs a program of the installation (or a stand-in) from the installation folder and
        /// returns its exit code; its output goes to <paramref name="output"/>.
        /// </summary>
        public int Run(string program, string arguments, out string output)
        {
            string file = program;
            if (Type.GetType("Mono.Runtime") != null && program.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                && !program.EndsWith("schtasks.exe", StringComparison.OrdinalIgnoreCase))
            {
                file = Process.GetCurrentProcess().MainModule.FileName;
                arguments = "\"" + program + "\" " + arguments;
            }
            var result = TestProcess.Run(file, arguments, Root, Environment, 300000);
            output = result.Output;
            return result.ExitCode;
        }

        public int Run(string program, string arguments)
        {
            string output;
            return Run(program, arguments, out output);
        }

        /// <summary>
        /// A stand-in program built beside the tests.
        /// </summary>
        public static string Stub(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        /// <summary>
        /// Sets the last boot time of the machine (WMI datetime) in the machine file.
        /// </summary>
        public void SetBootTime(string dmtfDateTime)
        {
            XDocument machine = XDocument.Load(MachineFile);
            machine.Descendants("Win32_OperatingSystem").Elements("LastBootUpTime").Single().Value = dmtfDateTime;
            machine.Save(MachineFile);
        }

        /// <summary>
        /// The XML of a scheduled task as the schtasks stand-in keeps it, or null when there is none.
        /// </summary>
        public XDocument QueryTask(string taskName)
        {
            string output;
            int exitCode = Run(Path.Combine(RepositoryRoot, "stubs", "schtasks", "schtasks.exe"), "/query /tn \"" + taskName + "\" /xml", out output);
            return exitCode == 0 ? XDocument.Parse(output) : null;
        }

        public void Dispose()
        {
            System.IO.Directory.Delete(Root, true);
        }
    }
}
