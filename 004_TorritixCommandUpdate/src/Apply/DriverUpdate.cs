namespace Torritix.CommandUpdate.Apply
{
    /// <summary>
    /// What an update package and an INF driver have in common: who they are, where the file is,
    /// and how their install went.
    /// </summary>
    public abstract class DriverUpdate
    {
        protected DriverUpdate()
        {
            State = DriverUpdateState.Pending;
        }

        public string ReleaseID { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        public string Version { get; set; }
        public string Message { get; set; }
        public DriverUpdateState State { get; set; }
        public DriverUpdateResults Results { get; set; }
        public DriverUpdateType Type { get; set; }

        public abstract bool IsResultSuccess { get; }
        public abstract bool IsResultIsArgError { get; }
    }
}
