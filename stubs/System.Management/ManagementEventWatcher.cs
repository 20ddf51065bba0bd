// Stand-in for System.Management.ManagementEventWatcher, EventQuery, WqlEventQuery,
// EventArrivedEventHandler and EventArrivedEventArgs: a WMI event subscription. The stand-in
// machine raises no WMI events, so a started watcher never fires.
namespace System.Management
{
    public class EventQuery
    {
        public EventQuery()
        {
        }

        public EventQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; set; }
    }

    public class WqlEventQuery : EventQuery
    {
        public WqlEventQuery(string queryOrEventClassName) : base(queryOrEventClassName)
        {
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs()
        {
        }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        public ManagementEventWatcher()
        {
        }

        public ManagementEventWatcher(ManagementScope scope, EventQuery query)
        {
            Scope = scope;
            Query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public ManagementScope Scope { get; set; } = new ManagementScope();

        public EventQuery Query { get; set; } = new EventQuery();

        /// <summary>
        /// Start does nothing in this stub, so EventArrived is never raised, while the framework's
        /// Start subscribes to the query and raises EventArrived for each event.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
