namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the activity log window. Issue 12 brings its work in.
    /// </summary>
    public class ActivityLogViewModel
    {
    }
}
