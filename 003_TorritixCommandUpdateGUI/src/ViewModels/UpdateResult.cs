namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// Outcome of an install run, shown by UpdateResultsToTextConverter: how many of the updates
    /// installed, how many failed, and whether a restart is needed.
    /// </summary>
    public class UpdateResult
    {
        public int Total { get; set; }

        public int Succeeded { get; set; }

        public int Failed { get; set; }

        public bool IsRestartRequired { get; set; }

        public bool AllSuccessful
        {
            get { return Failed == 0 && Succeeded == Total; }
        }
    }
}
