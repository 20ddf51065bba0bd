/*
 * Event data that carries which tray action happened, such as an alert being closed or clicked.
 */
using System;

namespace Torritix.CommandUpdate.GUI
{
    public class TaskTrayEventArgs : EventArgs
    {
        public TaskTrayEventArgs(TaskTrayEventType eventType)
        {
            EventType = eventType;
        }

        public TaskTrayEventType EventType
        { get; private set; }

    }
}
