using System;
using System.Collections.Generic;
using Torritix.CommandUpdate.Query;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Callback for when extraction is complete.
    /// </summary>
    /// <param name="drivers">Driver info if extraction succeeds.</param>
    public delegate void DriverLibraryExtractComplete(List<ReleaseDriverInfo> drivers, DateTime libCreateDate);
}
