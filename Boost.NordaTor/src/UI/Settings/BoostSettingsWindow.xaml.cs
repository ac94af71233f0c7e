using System.Windows;

namespace Boost.NordaTor.UI.Settings
{
    /// <summary>
    /// The settings dialog: role, coordinator address and ports, rendering and notifications, each
    /// bound to the settings, which save on every change; export, import and reconnect buttons.
    /// </summary>
    public partial class BoostSettingsWindow : Window
    {
        public BoostSettingsWindow()
        {
            InitializeComponent();
        }
    }
}
