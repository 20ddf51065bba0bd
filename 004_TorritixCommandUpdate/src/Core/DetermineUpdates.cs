/*
 * Completion callback delivering the found updates, whether the model is supported, and a report
 * string.
 */
using System.Collections.Generic;
using Torritix.CommandUpdate.Query;

namespace Torritix.CommandUpdate.Core
{
    public delegate void DetermineUpdatesComplete(List<ComponentInfo> updates, bool modelSupported, string report);
}
