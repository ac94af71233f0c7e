// Stand-in for the Hardcodet WPF tray icon (not served): an element holding the icon and its context menu; it puts nothing in the shell's notification area and shows no balloon.
using System;
using System.Drawing;
using System.Windows;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public Icon Icon { get; set; }

        public string ToolTipText { get; set; }

        public void ShowBalloonTip(string title, string message, Icon customIcon, bool largeIcon = false)
        {
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
        }

        public void Dispose()
        {
        }
    }
}
