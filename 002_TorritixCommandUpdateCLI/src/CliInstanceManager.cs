using System.Threading;
using Torritix.CommandUpdate.Core;
namespace Torritix.CommandUpdate.CLI
{
    /// <summary>
    /// Provides single instance behavior for cli process running as a single instance.
    /// </summary>
    public class CliInstanceManager
    {
        /// <summary>
        /// Static, so every manager shares one handle, and each call to IsFirstInstance replaces
        /// it.
        /// </summary>
        private static Mutex _mutex;
        /// <summary>
        /// Flag to determine if destructor requires execution.
        /// </summary>
        private bool releaseRequired;
        public CliInstanceManager()
        {
        }

        ~CliInstanceManager()
        {
            if (releaseRequired)
            {
                ReleaseInstance();
            }
        }
        /// <summary>
        /// Prevents resource leaks on app termination that bypassed normal shutdown.
        /// </summary>
        public void ReleaseInstance()
        {
            if (releaseRequired)
            {
                // Ownership is released before the handle is closed.
                _mutex.ReleaseMutex();
                _mutex.Close();
            }
        }

        /// <summary>
        /// Ensures only one instance of cli is running at a time.
        /// </summary>
        /// <returns>True if the caller is the first instance running.</returns>
        public bool IsFirstInstance()
        {
            // A named mutex is visible to every process on the machine. Passing false leaves
            // ownership to the zero-timeout wait that follows.
            _mutex = new Mutex(false, InternalSettings.Default.AppMutexName);
            // The wait returns at once: true only if this process now holds the mutex.
            //unblocking wait
            return _mutex.WaitOne(0, false);
        }

    }
}
