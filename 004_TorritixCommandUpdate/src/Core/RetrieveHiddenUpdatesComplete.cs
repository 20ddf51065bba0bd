using System.Collections.Generic;
using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when hidden updates has loaded.
    /// </summary>
    /// <param name="results">Loaded hidden updates.</param>
    public delegate void RetrieveHiddenUpdatesComplete(List<LogEntry> results);
}
