namespace Torritix.CommandUpdate.GUI
{
    /// <summary>
    /// States of the task tray icon (App.SetTaskTrayIcon). Scan and Install are animated; each
    /// _Alert state shows the alert variant of its icon.
    /// </summary>
    public enum TaskTrayIcons
    {
        None,
        Normal,
        Scan,
        Download,
        Install,
        Normal_Alert,
        Scan_Alert,
        Download_Alert,
        Install_Alert
    }

    /// <summary>
    /// What the user did: clicked the tray icon (or a later launch asked this instance to come
    /// forward), clicked a tray alert, or closed a tray alert with its close button.
    /// </summary>
    public enum TaskTrayEventType
    {
        IconClicked,
        AlertClicked,
        AlertClose
    }
}
