namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the update history window. Issue 12 brings its work in.
    /// </summary>
    public class UpdateHistoryViewModel
    {
    }
}
