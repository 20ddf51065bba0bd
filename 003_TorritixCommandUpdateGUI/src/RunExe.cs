/*
 * Program entry point. It creates the WPF App and runs its message loop until the application
 * exits. An exception that escapes Run is written to the log instead of ending the process with an
 * unhandled error.
 */
using Torritix.CommandUpdate.GUI.Resources;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Universal;
using Torritix.CommandUpdate.Universal.Error;
using System;
using Torritix.Clarity.Controls;
using Torritix.CommandUpdate.Magic;
using Torritix.CommandUpdate.Universal.WCF;
using System.Windows;

namespace Torritix.CommandUpdate.GUI
{
    public sealed class RunExe
    {
        /// <summary>
        /// WPF windows need the main thread to be single-threaded apartment, so the attribute must
        /// stay on Main.
        /// </summary>
        [STAThread()]
        public static void Main(string[] args)
        {
            App app = new App();
            try
            {
                app.Run();
            }
            catch(Exception ex)
            {
                // After logging, Main returns normally, so the process exits without rethrowing.
                new Logger().WriteToLog(ex);
            }
        }
    }
}
