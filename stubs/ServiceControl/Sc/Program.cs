// Stands in for Windows' service control manager and its command line sc.exe. Services are kept
// where Windows keeps them, under HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\<name>
// (ImagePath, Start, Type), here in Mono's registry. "start" plays the boot: unless the service is
// disabled (Start = 4) it runs the service under mono-service and waits until it has stopped.
//   sc create NAME binPath= EXE [start= auto|demand|disabled]
//   sc start NAME
//   sc qc NAME
// Output and exit codes are Windows' ("[SC] ... SUCCESS", "[SC] ... FAILED <code>:").
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Torritix.Stubs.ServiceControl
{
    /// <summary>
    /// Runs sc-style commands against service entries kept in the registry. create writes
    /// ImagePath, Start and Type under the service's key. start reads them back and, unless the
    /// service is disabled, runs the image under mono-service through this process's own runtime,
    /// then reports its exit code. qc prints the stored start type and path.
    /// </summary>
    internal static class Program
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        private const int ServiceDoesNotExist = 1060;
        private const int ServiceDisabled = 1058;
        private const int StartTimeoutSeconds = 120;

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("DESCRIPTION:\n        SC is a command line program used for communicating with the\n        Service Control Manager and services.\nUSAGE:\n        sc <command> [service name] <option1> <option2>...\n        Commands: create, start, qc");
                return 1639;
            }
            string name = args[1];
            switch (args[0].ToLowerInvariant())
            {
                case "create": return Create(name, args);
                case "start": return Start(name);
                case "qc": return Query(name);
                default:
                    Console.WriteLine("[SC] Unknown command: {0}", args[0]);
                    return 1639;
            }
        }

        private static int Create(string name, string[] args)
        {
            string binPath = Option(args, "binPath=");
            string start = Option(args, "start=") ?? "demand";
            // Any start= value other than auto or disabled, including boot, system or a
            // misspelling, becomes demand (3) here. The real sc accepts boot, system and
            // delayed-auto, and rejects unknown values.
            int startType = start == "auto" ? 2 : start == "disabled" ? 4 : 3;
            if (binPath == null)
            {
                Console.WriteLine("[SC] CreateService FAILED 87:\n\nThe parameter is incorrect.");
                return 87;
            }
            using (RegistryKey services = Registry.LocalMachine.CreateSubKey(ServicesKey))
            {
                if (services.OpenSubKey(name) != null)
                {
                    Console.WriteLine("[SC] CreateService FAILED 1073:\n\nThe specified service already exists.");
                    return 1073;
                }
                using (RegistryKey service = services.CreateSubKey(name))
                {
                    service.SetValue("ImagePath", Path.GetFullPath(binPath), RegistryValueKind.ExpandString);
                    service.SetValue("Start", startType, RegistryValueKind.DWord);
                    service.SetValue("Type", 0x10, RegistryValueKind.DWord);
                }
            }
            Console.WriteLine("[SC] CreateService SUCCESS");
            return 0;
        }

        private static int Start(string name)
        {
            string imagePath;
            int startType;
            using (RegistryKey service = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + name))
            {
                if (service == null)
                {
                    return NotInstalled("OpenService");
                }
                imagePath = (string)service.GetValue("ImagePath");
                startType = Convert.ToInt32(service.GetValue("Start", 3));
            }
            if (startType == 4)
            {
                Console.WriteLine("[SC] StartService FAILED {0}:\n\nThe service cannot be started, either because it is disabled or because it has no enabled devices associated with it.", ServiceDisabled);
                return ServiceDisabled;
            }

            string monoService = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "mono-service.exe");
            string lockFile = Path.Combine(Path.GetTempPath(), name + ".lock");
            var info = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                string.Format("\"{0}\" -d:\"{1}\" -n:\"{2}\" -l:\"{3}\" \"{4}\"", monoService, Path.GetDirectoryName(imagePath), name, lockFile, imagePath));
            info.UseShellExecute = false;
            using (Process host = Process.Start(info))
            {
                Console.WriteLine("\nSERVICE_NAME: {0}\n        STATE              : 4  RUNNING", name);
                if (!host.WaitForExit(StartTimeoutSeconds * 1000))
                {
                    // The service did not stop itself: stop it as Windows does at shutdown.
                    kill(host.Id, 15);
                    host.WaitForExit();
                }
                Console.WriteLine("        STATE              : 1  STOPPED\n        WIN32_EXIT_CODE    : {0}", host.ExitCode);
            }
            return 0;
        }

        private static int Query(string name)
        {
            using (RegistryKey service = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + name))
            {
                if (service == null)
                {
                    return NotInstalled("OpenService");
                }
                int startType = Convert.ToInt32(service.GetValue("Start", 3));
                string[] startNames = { "BOOT_START", "SYSTEM_START", "AUTO_START", "DEMAND_START", "DISABLED" };
                // Prints only the start type and binary path, where the real sc qc also lists the
                // service type, error control, display name, dependencies and account.
                Console.WriteLine("[SC] QueryServiceConfig SUCCESS\n\nSERVICE_NAME: {0}\n        START_TYPE         : {1}   {2}\n        BINARY_PATH_NAME   : {3}",
                    name, startType, startType >= 0 && startType < startNames.Length ? startNames[startType] : "", service.GetValue("ImagePath"));
            }
            return 0;
        }

        private static int NotInstalled(string call)
        {
            Console.WriteLine("[SC] {0} FAILED {1}:\n\nThe specified service does not exist as an installed service.", call, ServiceDoesNotExist);
            return ServiceDoesNotExist;
        }

        /// <summary>
        /// The value after an option such as "binPath=" (given as its own argument, as sc wants).
        /// </summary>
        private static string Option(string[] args, string option)
        {
            for (int i = 2; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], option, StringComparison.OrdinalIgnoreCase))
                {
                    return args[i + 1];
                }
            }
            return null;
        }

        [DllImport("libc")]
        private static extern int kill(int pid, int sig);
    }
}
