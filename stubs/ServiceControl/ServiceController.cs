// Stands in for System.ServiceProcess.ServiceController (the service control manager's client) in
// the auto-launch service (005) when mono-service hosts it; only non-Windows builds compile it, on
// Windows 005 uses the framework's class. Mono's class cannot stop a service
// (NotImplementedException). mono-service hosts one service per process and stops it on SIGTERM
// (OnStop, then the process exits), so stopping the service this process hosts is a SIGTERM to
// this process. Being in the service's own namespace, this class is the one 005 names.
namespace Torritix.CommandUpdate.OutOfBoxExperience.Service
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Threading;

    public class ServiceController : IDisposable
    {
        private const int SIGTERM = 15;

        private static readonly ManualResetEvent __stopped = new ManualResetEvent(false);
        private static ServiceControllerStatus __status = ServiceControllerStatus.Running;

        private readonly string _name;

        static ServiceController()
        {
            AppDomain.CurrentDomain.ProcessExit += delegate
            {
                __status = ServiceControllerStatus.Stopped;
                __stopped.Set();
            };
        }

        public ServiceController(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Asks mono-service to stop the service: OnStop runs and the process ends.
        /// </summary>
        public void Stop()
        {
            string hosted = HostedServiceName();
            if (hosted != null && !string.Equals(_name, hosted, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(string.Format("Cannot open {0} service on computer '.'.", _name));
            }
            __status = ServiceControllerStatus.StopPending;
            // mono-service handles signals only once OnStart has returned; an earlier SIGTERM would
            // end the process without OnStop.
            Thread.Sleep(1000);
            kill(System.Diagnostics.Process.GetCurrentProcess().Id, SIGTERM);
        }

        /// <summary>
        /// Blocks until the service is in the given state; Stopped is reached as the process ends.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            if (desiredStatus == ServiceControllerStatus.Stopped)
            {
                try
                {
                    __stopped.WaitOne();
                }
                catch (ThreadAbortException)
                {
                    // The runtime ends this thread as the stopped service's process exits.
                    Thread.ResetAbort();
                }
                return;
            }
            while (__status != desiredStatus)
            {
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Holds no handle: a signal needs none.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// The name given to mono-service with -n:, or null when none was given.
        /// </summary>
        private static string HostedServiceName()
        {
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                if (arg.StartsWith("-n:"))
                {
                    return arg.Substring(3);
                }
            }
            return null;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);
    }
}
