// Stand-in for a downloaded update package (DUP): the vendor's self-installing exe that updates one
// driver, BIOS, firmware or application. What it updates travels inside the file: make-package.sh
// appends an identity block to a copy of this exe, so each copy is one package.
//
// Identity block, appended to the end of the exe (plain UTF-8 text):
//   #TORRITIX-UPDATE-PACKAGE\n
//   Key=Value\n ...            ReleaseID, Name, Version (the new version), ExitCode (what the
//                              package exits with), Type (BIOS packages log under the system drive),
//                              Class, Namespace, Match (Property=Value), Property: the machine-file
//                              instance of Class whose Match property (or any of its items) equals
//                              Value, and the Property that receives Version
//   #END<10-digit byte length of the block above>\n
//
// Switches: /s silent, /l="file" log file, /f force. An unknown switch exits with 10, a /l without a
// file with 11 (bad-argument codes of a 3.x package). Otherwise it appends to its log, sets Property
// to Version in the machine file (TORRITIX_HOST) when ExitCode is a success code (0; 2 and 9 ask for
// a reboot), and exits with ExitCode. No matching instance on the machine: exit 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace StandIns
{
    internal static class Program
    {
        private const string Header = "#TORRITIX-UPDATE-PACKAGE\n";
        private const int FooterLength = 15; // "#END" + 10 digits + "\n"

        private static int Main(string[] args)
        {
            string exe = Assembly.GetEntryAssembly().Location;
            string logFile = null;
            int badArgument = 0;
            string badText = null;
            foreach (string arg in args)
            {
                string lower = arg.ToLowerInvariant();
                if (lower == "/s" || lower == "/f")
                {
                    continue;
                }
                if (lower.StartsWith("/l="))
                {
                    logFile = arg.Substring(3).Trim('"');
                    if (logFile.Length == 0 && badArgument == 0)
                    {
                        badArgument = 11;
                        badText = "Invalid parameter value: " + arg;
                    }
                    continue;
                }
                if (badArgument == 0)
                {
                    badArgument = 10;
                    badText = "Invalid option: " + arg;
                }
            }

            Dictionary<string, string> identity = ReadIdentity(exe);
            string value;
            if (string.IsNullOrEmpty(logFile))
            {
                logFile = DefaultLogPath(exe, identity.TryGetValue("Type", out value) ? value : string.Empty);
            }

            var log = new StringBuilder();
            log.AppendLine(string.Format("{0:s} Update package {1} started: {2}", DateTime.Now, Path.GetFileName(exe), string.Join(" ", args)));
            int exitCode;
            if (identity.Count == 0)
            {
                log.AppendLine("No package identity in " + exe);
                exitCode = 1;
            }
            else if (badArgument != 0)
            {
                log.AppendLine(badText);
                exitCode = badArgument;
            }
            else
            {
                exitCode = Install(identity, log);
            }
            log.AppendLine(string.Format("Exit code = {0}", exitCode));

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFile)));
            File.AppendAllText(logFile, log.ToString());
            Console.Write(log.ToString());
            return exitCode;
        }

        private static int Install(Dictionary<string, string> identity, StringBuilder log)
        {
            string value;
            string releaseID = identity.TryGetValue("ReleaseID", out value) ? value : string.Empty;
            string version = identity.TryGetValue("Version", out value) ? value : string.Empty;
            int exitCode = identity.TryGetValue("ExitCode", out value) ? int.Parse(value) : 0;
            log.AppendLine(string.Format("Release {0}: {1}, version {2}", releaseID,
                                         identity.TryGetValue("Name", out value) ? value : string.Empty, version));

            string className;
            if (!identity.TryGetValue("Class", out className) || (exitCode != 0 && exitCode != 2 && exitCode != 9))
            {
                log.AppendLine(exitCode == 0 ? "Nothing to change on this system" : "Installation failed");
                return exitCode;
            }

            string ns = identity.TryGetValue("Namespace", out value) ? value : null;
            string property = identity.TryGetValue("Property", out value) ? value : "Version";
            string match = identity.TryGetValue("Match", out value) ? value : string.Empty;
            int equals = match.IndexOf('=');
            string matchProperty = equals < 0 ? string.Empty : match.Substring(0, equals);
            string matchValue = equals < 0 ? string.Empty : match.Substring(equals + 1);

            List<string> changed = HostFile.Update(doc =>
            {
                var done = new List<string>();
                foreach (XElement instance in HostFile.Instances(doc, ns, className))
                {
                    if (matchProperty.Length == 0 ||
                        HostFile.Values(instance, matchProperty).Any(v => string.Equals(v, matchValue, StringComparison.OrdinalIgnoreCase)))
                    {
                        string old = HostFile.SetValue(instance, property, version);
                        done.Add(string.Format("{0} {1}: {2} -> {3}", className, match, old, version));
                    }
                }
                return done;
            });

            if (changed.Count == 0)
            {
                log.AppendLine(string.Format("No {0} with {1} found on this system", className, match));
                return 1;
            }
            changed.ForEach(line => log.AppendLine("Updated " + line));
            if (exitCode != 0)
            {
                log.AppendLine("A reboot is required to complete the update");
            }
            return exitCode;
        }

        /// <summary>Reads the identity block at the end of the file; empty when the file has none.</summary>
        internal static Dictionary<string, string> ReadIdentity(string path)
        {
            var identity = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            byte[] bytes = File.ReadAllBytes(path);
            if (bytes.Length < FooterLength)
            {
                return identity;
            }
            string footer = Encoding.ASCII.GetString(bytes, bytes.Length - FooterLength, FooterLength);
            int length;
            if (!footer.StartsWith("#END") || !int.TryParse(footer.Substring(4, 10), out length) || length > bytes.Length - FooterLength)
            {
                return identity;
            }
            string block = Encoding.UTF8.GetString(bytes, bytes.Length - FooterLength - length, length);
            if (!block.StartsWith(Header))
            {
                return identity;
            }
            foreach (string line in block.Substring(Header.Length).Split('\n'))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    identity[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).TrimEnd('\r');
                }
            }
            return identity;
        }

        /// <summary>Where a package logs without /l, built as the installer builds it.</summary>
        private static string DefaultLogPath(string exe, string type)
        {
            string drive;
            if (!string.Equals(type, "BIOS", StringComparison.OrdinalIgnoreCase))
                drive = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            else
                drive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar);
            return Path.Combine(Path.Combine(drive, "torritix\\updatepackage\\log"), Path.ChangeExtension(Path.GetFileName(exe), ".txt"));
        }
    }
}
