// Stands in for the logon step of Windows that runs the RunOnce entries: each value of
// HKEY_LOCAL_MACHINE (then HKEY_CURRENT_USER) \SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce
// is deleted and its command line run, one after the other, each to its end. A command line is an
// executable, quoted or not, and its arguments; under Mono a .NET executable runs with mono.
// Prints one line per entry run and exits 0.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Torritix.Stubs.RunOnce
{
    internal static class Program
    {
        private const string RunOnceKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";

        private static int Main()
        {
            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (RegistryKey key = hive.OpenSubKey(RunOnceKey, true))
                {
                    if (key == null)
                    {
                        continue;
                    }
                    foreach (string name in key.GetValueNames())
                    {
                        string command = Convert.ToString(key.GetValue(name));
                        key.DeleteValue(name);
                        Console.WriteLine("{0}: {1} (exit code {2})", name, command, Run(command));
                    }
                }
            }
            return 0;
        }

        private static int Run(string commandLine)
        {
            string file, arguments;
            commandLine = commandLine.Trim();
            if (commandLine.StartsWith("\""))
            {
                int end = commandLine.IndexOf('"', 1);
                file = commandLine.Substring(1, end - 1);
                arguments = commandLine.Substring(end + 1).Trim();
            }
            else
            {
                // An unquoted path may hold spaces: it ends with the first ".exe" that ends a word.
                int end = commandLine.IndexOf(".exe ", StringComparison.OrdinalIgnoreCase);
                end = end < 0 ? commandLine.Length : end + 4;
                file = commandLine.Substring(0, end);
                arguments = commandLine.Substring(end).Trim();
            }

            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false };
            if (Type.GetType("Mono.Runtime") != null && IsPortableExecutable(file))
            {
                info = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + file + "\" " + arguments) { UseShellExecute = false };
            }
            try
            {
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: {1}", file, ex.Message);
                return -1;
            }
        }

        private static bool IsPortableExecutable(string file)
        {
            if (!File.Exists(file))
            {
                return false;
            }
            using (FileStream stream = File.OpenRead(file))
            {
                return stream.ReadByte() == 'M' && stream.ReadByte() == 'Z';
            }
        }
    }
}
