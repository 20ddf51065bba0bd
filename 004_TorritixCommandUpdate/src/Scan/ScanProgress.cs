namespace Torritix.CommandUpdate.Scan
{
    /// <summary>
    /// How many of the inventory components the collector has collected so far.
    /// </summary>
    public class ScanProgress
    {
        public ScanProgress(int completedInvComponents, int totalInvComponents)
        {
            CompletedInvComponents = completedInvComponents;
            TotalInvComponents = totalInvComponents;
        }

        public int CompletedInvComponents { get; private set; }

        public int TotalInvComponents { get; private set; }
    }
}
