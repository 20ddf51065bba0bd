namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the system details window. Issue 12 brings its work in.
    /// </summary>
    public class SystemDetailsViewModel
    {
    }
}
