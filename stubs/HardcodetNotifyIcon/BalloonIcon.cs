// Stand-in for the Hardcodet WPF tray icon (not served): the standard icons a balloon can show.
namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }
}
