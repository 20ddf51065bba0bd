using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Cli
{
    /// <summary>
    /// The CLI tests share one served sample repository.
    /// </summary>
    [CollectionDefinition(Name)]
    public class CliCollection : ICollectionFixture<CliRepository>
    {
        public const string Name = "Command-line program";
    }

    /// <summary>
    /// The stand-in update server for the command-line runs: the sample repository made by
    /// stubs/make-repository.py into a temporary folder and served there by python3's http.server
    /// on 127.0.0.1, as the README tells a user to do.
    /// </summary>
    public sealed class CliRepository : IDisposable
    {
        private readonly Process _server;

        public CliRepository()
        {
            SourceRoot = TestProcess.SourceRoot;
            int port = FreePort();
            BaseUrl = "http://127.0.0.1:" + port;
            Folder = Commands.SampleRepository.Make(Path.Combine(Path.GetTempPath(), "tcu-repo-" + Guid.NewGuid().ToString("N")), port);

            _server = Process.Start(new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 " + port)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            _server.OutputDataReceived += (s, e) => { };
            _server.ErrorDataReceived += (s, e) => { };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The repository server did not start on " + BaseUrl);
        }

        public string SourceRoot { get; }

        public string Folder { get; }

        public string BaseUrl { get; }

        public void Dispose()
        {
            if (!_server.HasExited)
            {
                _server.Kill();
                _server.WaitForExit(5000);
            }
            Directory.Delete(Folder, true);
        }


        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

    }

    /// <summary>
    /// One installed copy of the command-line program on its own stand-in machine: the program with
    /// the inventory collector and DPInst stand-ins beside it, a settings file that points its
    /// folders into this machine's folder and its catalogs at the copies downloaded from the
    /// repository, the sample machine file (TORRITIX_HOST) and its own registry (MONO_REGISTRY_PATH).
    /// </summary>
    internal sealed class CliMachine : IDisposable
    {
        private static readonly string[] ProgramFiles =
        {
            "TorritixCommandUpdateCLI.exe", "TorritixCommandUpdateCLI.exe.config", "TorritixCommandUpdate.dll",
            "System.Management.dll", "Microsoft.Deployment.Compression.dll", "Microsoft.Deployment.Compression.Cab.dll",
            "Microsoft.Deployment.Compression.Zip.dll", "InventoryCollector.exe", "DPInst.exe"
        };

        private readonly CliRepository _repository;

        public CliMachine(CliRepository repository, params string[] extraSettings)
        {
            _repository = repository;
            Folder = Path.Combine(Path.GetTempPath(), "tcu-cli-" + Guid.NewGuid().ToString("N"));
            App = Path.Combine(Folder, "app");
            Directory.CreateDirectory(App);
            foreach (string file in ProgramFiles)
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(App, file));
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host", "machine.xml"), MachineFile);
            foreach (string file in new[] { "TorritixClientCatalog.cab", "TorritixClientIsvCatalog.cab", "DriverLibraryCatalog.xml" })
            {
                new WebClient().DownloadFile(repository.BaseUrl + "/" + file, Path.Combine(Folder, file));
            }

            var settings = new List<string>
            {
                Setting("AppDataDirectory", Path.Combine(Folder, "data", "AppData")),
                Setting("AppProgramDataDirectory", Path.Combine(Folder, "data")),
                Setting("DefaultTempDataDirectory", Path.Combine(Folder, "data", "Temp")),
                Setting("ApplyDupLogFile", Path.Combine(Folder, "data", "Log", "{0}.txt")),
                Setting("LoggingPath", LogFolder),
                Setting("Catalog", Path.Combine(Folder, "TorritixClientCatalog.cab")),
                Setting("IsvCatalog", Path.Combine(Folder, "TorritixClientIsvCatalog.cab")),
                Setting("CabCatalogPath", Path.Combine(Folder, "DriverLibraryCatalog.xml")),
                Setting("EnableCabSignatureCheck", "False")
            };
            settings.AddRange(extraSettings);
            File.WriteAllText(Path.Combine(App, "Settings.xml"),
                "<SettingsCollection DocType=\"Settings\" DocVersion=\"1.0\">\n" + string.Join("\n", settings) + "\n</SettingsCollection>\n");
        }

        public string Folder { get; }

        public string App { get; }

        public string MachineFile => Path.Combine(Folder, "machine.xml");

        public string LogFolder => Path.Combine(Folder, "data", "Log");

        /// <summary>The program's log file in the log folder (the LogFileName setting's default).</summary>
        public const string LogFileName = "CommandUpdateLog.xml";

        public static string Setting(string name, string value)
        {
            return new XElement("Setting", new XAttribute("Name", name), new XAttribute("Type", "System.String"), value).ToString();
        }

        /// <summary>Runs the program as a user would, in this machine's folder; returns its exit code and console output.</summary>
        public (int ExitCode, string Output) Run(params string[] arguments)
        {
            var environment = new Dictionary<string, string>
            {
                { "TORRITIX_HOST", MachineFile },
                { "MONO_REGISTRY_PATH", Path.Combine(Folder, "registry") },
                { "PATH", Path.Combine(_repository.SourceRoot, "stubs", "schtasks") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH") }
            };
            string args = string.Join(" ", arguments.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
            return TestProcess.Run("mono", "\"" + Path.Combine(App, "TorritixCommandUpdateCLI.exe") + "\" " + args, Folder, environment, 300000);
        }

        /// <summary>The value of a property of the machine-file instance of a WMI class whose match property has the given value.</summary>
        public string MachineValue(string className, string matchProperty, string matchValue, string property)
        {
            var instance = XDocument.Load(MachineFile).Descendants(className)
                .First(e => matchProperty == null || (string)e.Element(matchProperty) == matchValue);
            return (string)instance.Element(property);
        }

        public string DriverVersion(string hardwareId)
        {
            return MachineValue("Win32_PnPSignedDriver", "HardWareID", hardwareId, "DriverVersion");
        }

        public string FullPath(string name)
        {
            return Path.Combine(Folder, name);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
