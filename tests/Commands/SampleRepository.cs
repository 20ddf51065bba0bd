using System;
using System.IO;

namespace Torritix.CommandUpdate.Tests.Commands
{
    /// <summary>
    /// The sample repository (stubs/repository/source), made into a folder by
    /// stubs/make-repository.py with the update package and inventory collector stand-ins built
    /// beside the tests.
    /// </summary>
    internal static class SampleRepository
    {
        public static string Make(string folder, int port = 8765)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string arguments = string.Format("\"{0}\" --standin \"{1}\" --collector \"{2}\" --port {4} \"{3}\"",
                Path.Combine(baseDirectory, "stubs", "make-repository.py"),
                Path.Combine(baseDirectory, "UpdatePackage.exe"),
                Path.Combine(baseDirectory, "InventoryCollector.exe"),
                folder, port);
            TestProcess.RunScript("python3", arguments);
            return folder;
        }
    }
}
