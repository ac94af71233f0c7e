/*
 * A WPF window that gives callers its tray icon through a read-only property.
 */
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;

namespace Daldarix.Rendering.OfflineRenderer.UI.UI
{
  public partial class OfflineRendererWindow : Window
  {
    public TaskbarIcon TaskbarIcon
    {
      get
      {
        return taskBarIcon;
      }
    }

    public OfflineRendererWindow()
    {
      // Loads the window's content from its XAML markup.
      InitializeComponent();
    }
  }
}
