/*
 * Contract for a console job that runs and reports whether it's still running.
 */
using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.CLI
{
  public interface IConsoleProcess
  {
    bool IsRunning { get; }

    void Run();

  }
}
