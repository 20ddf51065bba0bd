// Stand-in for the Driver Package Installer (DPInst.exe) that installs INF driver packages. It
// installs the INF files in the folder given with /PATH into the stand-in machine file
// (TORRITIX_HOST): every PnP device (Win32_PnPSignedDriver) whose HardWareID equals a hardware ID
// the INF names (or is a more specific form of it, "ID&...") gets the INF's DriverVer version as
// its DriverVersion. An INF that names no device of the machine is only copied (staged).
//
// INF subset read: [Version] DriverVer=date,version; [Manufacturer] name=Models[,decoration...]
// (sections Models and Models.decoration); model lines desc=InstallSection,HardwareID[,...];
// a Reboot or Restart line in InstallSection (or InstallSection.*) asks for a restart.
// An INF without DriverVer or hardware IDs fails.
//
// Switches: /PATH dir (default: the current folder), /C log to the console, /S /Q /SE /SW /SA /F /LM
// (accepted). Exit code, packed low byte first: installed count, copied count, failed count, flags
// (0x80 a package failed, 0x40 restart required). With /C the log ends with
// "Returning with code 0x........", which holds the whole code where an exit status keeps one byte.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace StandIns
{
    internal static class Program
    {
        private const string DeviceClass = "Win32_PnPSignedDriver";
        private const string HardwareIdProperty = "HardWareID";
        private const string VersionProperty = "DriverVersion";

        private static int Main(string[] args)
        {
            string path = Environment.CurrentDirectory;
            bool console = false;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i].ToUpperInvariant();
                if (arg == "/PATH" && i + 1 < args.Length)
                {
                    path = args[++i].Trim('"');
                }
                else if (arg == "/C")
                {
                    console = true;
                }
            }

            var log = new List<string>();
            log.Add("INFO: DPInst stand-in, /PATH " + path);
            int installed = 0, copied = 0, failed = 0;
            bool restart = false;
            string[] infs = Directory.Exists(path) ? Directory.GetFiles(path, "*.inf") : new string[0];
            if (infs.Length == 0)
            {
                log.Add("ERROR: No INF files found in " + path);
                failed++;
            }
            foreach (string inf in infs)
            {
                Inf driver = Inf.Read(inf);
                if (driver.Version == null || driver.HardwareIds.Count == 0)
                {
                    log.Add("ERROR: " + Path.GetFileName(inf) + ": no DriverVer or no hardware IDs");
                    failed++;
                    continue;
                }
                List<string> devices = HostFile.Update(doc =>
                {
                    var done = new List<string>();
                    foreach (XElement device in HostFile.Instances(doc, null, DeviceClass))
                    {
                        if (HostFile.Values(device, HardwareIdProperty).Any(driver.Matches))
                        {
                            string old = HostFile.SetValue(device, VersionProperty, driver.Version);
                            done.Add(string.Join(",", HostFile.Values(device, HardwareIdProperty)) + ": " + old + " -> " + driver.Version);
                        }
                    }
                    return done;
                });
                if (devices.Count == 0)
                {
                    log.Add("INFO: " + Path.GetFileName(inf) + ": no matching device, package copied to the driver store");
                    copied++;
                    continue;
                }
                devices.ForEach(d => log.Add("INFO: " + Path.GetFileName(inf) + ": installed on " + d));
                installed++;
                restart |= driver.Restart;
            }

            int flags = (failed > 0 ? 0x80 : 0) | (restart ? 0x40 : 0);
            int code = (flags << 24) | (Math.Min(failed, 255) << 16) | (Math.Min(copied, 255) << 8) | Math.Min(installed, 255);
            log.Add(string.Format("INFO: Returning with code 0x{0:X8}", code));
            if (console)
            {
                log.ForEach(Console.WriteLine);
            }
            return code;
        }

        private class Inf
        {
            public string Version;
            public bool Restart;
            public List<string> HardwareIds = new List<string>();

            public bool Matches(string deviceId)
            {
                return HardwareIds.Any(id => string.Equals(deviceId, id, StringComparison.OrdinalIgnoreCase) ||
                                             deviceId.StartsWith(id + "&", StringComparison.OrdinalIgnoreCase));
            }

            public static Inf Read(string file)
            {
                var sections = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                List<string> current = null;
                foreach (string raw in File.ReadAllLines(file))
                {
                    string line = Regex.Replace(raw, @";(?=(?:[^""]*""[^""]*"")*[^""]*$).*", string.Empty).Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        string name = line.Substring(1, line.Length - 2).Trim();
                        if (!sections.TryGetValue(name, out current))
                        {
                            sections[name] = current = new List<string>();
                        }
                    }
                    else if (line.Length > 0 && current != null)
                    {
                        current.Add(line);
                    }
                }

                var inf = new Inf();
                List<string> lines;
                if (sections.TryGetValue("Version", out lines))
                {
                    string driverVer = Value(lines, "DriverVer");
                    if (driverVer != null && driverVer.Contains(","))
                    {
                        inf.Version = driverVer.Substring(driverVer.IndexOf(',') + 1).Trim();
                    }
                }

                var installSections = new List<string>();
                if (sections.TryGetValue("Manufacturer", out lines))
                {
                    foreach (string entry in lines.Where(l => l.Contains("=")))
                    {
                        string[] parts = Items(entry.Substring(entry.IndexOf('=') + 1));
                        var modelSections = new List<string> { parts[0] };
                        modelSections.AddRange(parts.Skip(1).Select(decoration => parts[0] + "." + decoration));
                        foreach (string modelSection in modelSections)
                        {
                            List<string> models;
                            if (!sections.TryGetValue(modelSection, out models))
                            {
                                continue;
                            }
                            foreach (string model in models.Where(l => l.Contains("=")))
                            {
                                string[] items = Items(model.Substring(model.IndexOf('=') + 1));
                                installSections.Add(items[0]);
                                inf.HardwareIds.AddRange(items.Skip(1).Where(id => id.Length > 0));
                            }
                        }
                    }
                }

                inf.Restart = sections.Where(s => installSections.Any(i => s.Key.Equals(i, StringComparison.OrdinalIgnoreCase) ||
                                                                           s.Key.StartsWith(i + ".", StringComparison.OrdinalIgnoreCase)))
                                      .SelectMany(s => s.Value)
                                      .Any(l => l.Equals("Reboot", StringComparison.OrdinalIgnoreCase) ||
                                                l.Equals("Restart", StringComparison.OrdinalIgnoreCase));
                return inf;
            }

            private static string Value(List<string> lines, string key)
            {
                string line = lines.FirstOrDefault(l => l.Contains("=") &&
                                                        l.Substring(0, l.IndexOf('=')).Trim().Equals(key, StringComparison.OrdinalIgnoreCase));
                return line == null ? null : line.Substring(line.IndexOf('=') + 1).Trim();
            }

            private static string[] Items(string list)
            {
                return list.Split(',').Select(item => item.Trim().Trim('"')).ToArray();
            }
        }
    }
}
