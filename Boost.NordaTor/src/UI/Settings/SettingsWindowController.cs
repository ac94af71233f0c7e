using System.IO;
using System.Windows;
using System.Windows.Forms;
using Boost.NordaTor.Controllers;
using Daldarix.Common.Interfaces.System;
using Daldarix.Presentation.BasicControls;
using Newtonsoft.Json;

namespace Boost.NordaTor.UI.Settings
{
    /// <summary>
    /// Shows the settings dialog on the Boost settings, exports them to and imports them from a JSON
    /// file through the file dialogs, and reconnects the hub on request.
    /// </summary>
    public class SettingsWindowController : WindowControllerBase<BoostSettingsWindow>
    {
        private readonly IBoostSettings _boostSettings;
        private readonly IBoostFileDialogManager _boostFileDialogManager;
        private readonly IHubManager _hubManager;

        public SettingsWindowController(BoostSettingsWindow window, IBoostSettings boostSettings, ISharedApplicationSettings sharedApplicationSettings,
                                        IBoostFileDialogManager boostFileDialogManager, IHubManager hubManager)
            : base(window)
        {
            _boostSettings = boostSettings;
            _boostFileDialogManager = boostFileDialogManager;
            _hubManager = hubManager;
        }

        protected override void PreFirstShowInitialize()
        {
            base.PreFirstShowInitialize();

            Window.DataContext = _boostSettings;
            Window.Owner = System.Windows.Application.Current.MainWindow;
            Window.ExportButton.Click += (sender, e) => ExportSettings();
            Window.ImportButton.Click += (sender, e) => ImportSettings();
            Window.ConnectButton.Click += (sender, e) => _hubManager.Reconnect();
        }

        private void ExportSettings()
        {
            var dialog = _boostFileDialogManager.ExportSettingsDialog;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(_boostSettings, Formatting.Indented));
            }
        }

        private void ImportSettings()
        {
            var dialog = _boostFileDialogManager.ImportSettingsDialog;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Each value goes through its setter, which saves it and lets the hub manager
                // reconnect when the role, address or port changes.
                JsonConvert.PopulateObject(File.ReadAllText(dialog.FileName), _boostSettings);
            }
        }
    }
}
