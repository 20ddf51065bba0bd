// Stand-in for System.Management.ManagementObjectCollection: the result of a query or of
// GetInstances.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Dispose is empty in this stub, while the framework's releases the WMI enumerator it
        /// holds.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
