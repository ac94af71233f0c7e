// Stand-in for the Hardcodet WPF tray icon (not served): the XAML namespace its views name.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]
