using System;

namespace Torritix.CommandUpdate.Core
{
    /// <summary>
    /// Delegate that is called whenever a fatal error occurs that prevents
    /// the application from being able to proceed.
    /// </summary>
    /// <param name="error">Exception describing the error.</param>
    public delegate void FatalError(Exception error);
}
