using System;
using System.Diagnostics;
using System.IO;

namespace Torritix.CommandUpdate.Tests.Catalog
{
    /// <summary>
    /// Test data: the committed XML under Catalog/Data, copied into a fresh folder per test, and
    /// cabinet files made from them with gcab at run time.
    /// </summary>
    internal static class TestFiles
    {
        public static string DataPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Catalog", "Data", name);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "catalog-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string CopyData(string name, string folder)
        {
            string target = Path.Combine(folder, name);
            File.Copy(DataPath(name), target, true);
            return target;
        }

        /// <summary>
        /// Packs the given files of folder (relative names) into folder/cabName with gcab.
        /// </summary>
        public static string MakeCab(string folder, string cabName, params string[] files)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("gcab", "-c \"" + cabName + "\" " + string.Join(" ", Array.ConvertAll(files, f => "\"" + f + "\"")))
            {
                WorkingDirectory = folder,
                UseShellExecute = false
            };
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("gcab -c failed: " + process.ExitCode);
                }
            }
            return Path.Combine(folder, cabName);
        }
    }
}
