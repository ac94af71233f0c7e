using System;
using Hardcodet.Wpf.TaskbarNotification;

namespace Daldarix.Queue.ApplicationLayer.SystemTray
{
    /// <summary>
    /// The queue application's icon in the notification area, named after the application.
    /// </summary>
    public class QueueSystemTrayIcon
    {
        private readonly TaskbarIcon taskbarIcon = new TaskbarIcon();

        public string AppName
        {
            get { return taskbarIcon.ToolTip as string; }
            set { taskbarIcon.ToolTip = value; }
        }

        /// <summary>
        /// Removes the icon from the notification area.
        /// </summary>
        public void Shutdown()
        {
            taskbarIcon.Dispose();
        }
    }
}
