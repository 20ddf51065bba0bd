using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Torritix.CommandUpdate.Tests
{
    /// <summary>
    /// Runs the programs, stand-ins and scripts that the tests start as separate processes.
    /// </summary>
    internal static class TestProcess
    {
        /// <summary>
        /// The checkout's root: the first folder above the tests that holds the solution.
        /// </summary>
        internal static string SourceRoot
        {
            get
            {
                var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (directory != null && !File.Exists(Path.Combine(directory.FullName, "TorritixCommandUpdate.slnx")))
                {
                    directory = directory.Parent;
                }
                if (directory == null)
                {
                    throw new DirectoryNotFoundException("Source root (TorritixCommandUpdate.slnx) not found above " + AppDomain.CurrentDomain.BaseDirectory);
                }
                return directory.FullName;
            }
        }

        /// <summary>
        /// Runs a program to its end and returns its exit code and console output (standard
        /// output and error); one that runs past <paramref name="timeout"/> is killed.
        /// </summary>
        internal static (int ExitCode, string Output) Run(string file, string arguments, string workingDirectory,
                                                          IDictionary<string, string> environment, int timeout)
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = workingDirectory ?? string.Empty,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (environment != null)
            {
                foreach (var pair in environment)
                {
                    info.EnvironmentVariables[pair.Key] = pair.Value;
                }
            }
            var output = new StringBuilder();
            using (var process = new Process { StartInfo = info })
            {
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                if (!process.WaitForExit(timeout))
                {
                    process.Kill();
                    throw new TimeoutException(file + " " + arguments + " did not finish: " + output);
                }
                process.WaitForExit();
                lock (output)
                {
                    return (process.ExitCode, output.ToString());
                }
            }
        }

        /// <summary>
        /// Runs a script that makes test data; a failing run throws.
        /// </summary>
        internal static void RunScript(string interpreter, string arguments)
        {
            var result = Run(interpreter, arguments, null, null, 300000);
            if (result.ExitCode != 0)
            {
                throw new InvalidOperationException(interpreter + " " + arguments + " failed: " + result.ExitCode + "\n" + result.Output);
            }
        }
    }
}
