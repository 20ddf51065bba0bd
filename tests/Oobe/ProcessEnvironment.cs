using System;
using System.Collections.Generic;

namespace Torritix.CommandUpdate.Tests.Oobe
{
    /// <summary>
    /// Sets environment variables of this process (the programs it starts inherit them) and puts
    /// the old values back when disposed.
    /// </summary>
    internal sealed class ProcessEnvironment : IDisposable
    {
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();

        public ProcessEnvironment(Dictionary<string, string> variables)
        {
            foreach (KeyValuePair<string, string> pair in variables)
            {
                _saved[pair.Key] = Environment.GetEnvironmentVariable(pair.Key);
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            }
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, string> pair in _saved)
            {
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            }
        }
    }
}
