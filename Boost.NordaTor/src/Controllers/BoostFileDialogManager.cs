/*
 * Lazily builds and caches one save dialog and one open dialog for JSON settings files, each
 * starting in the user's documents folder. A dialog is created on the first read of its property,
 * and the same instance is returned after that, so settings a caller changes on it carry over to
 * the next use. Dispose releases only the dialogs that were actually created.
 */
using System;
using System.Windows.Forms;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.CommonResources;
namespace Boost.NordaTor.Controllers
{
    /// <summary>
    /// Defines a BoostFileDialogManager, which wraps all our file dialogs.
    /// </summary>
    public class BoostFileDialogManager : IBoostFileDialogManager, IDisposable
    {
        /// <summary>
        /// Read only when a dialog is first built, to set its starting folder.
        /// </summary>
        private readonly IUserSettings _userSettings;

        private SaveFileDialog _exportSettingsDialog;
        private OpenFileDialog _importSettingsDialog;

        /// <summary>
        /// Initializes a new instance of the <see cref="BoostFileDialogManager"/> class.
        /// </summary>
        /// <param name="userSettings">User Settings.</param>
        public BoostFileDialogManager(IUserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        /// <inheritdoc/>
        public SaveFileDialog ExportSettingsDialog
        {
            get
            {
                // Built on first access; the documents folder is read at that moment, so later
                // changes to it don't move an existing dialog.
                if (_exportSettingsDialog == null)
                {
                    _exportSettingsDialog = new SaveFileDialog
                    {
                        DefaultExt = "json",
                        Title = CommonResource.C_Export,
                        InitialDirectory = _userSettings.DocumentsFolder,
                        Filter = "Json Files (*.json)|*.json",
                    };
                }

                return _exportSettingsDialog;
            }
        }

        /// <inheritdoc/>
        public OpenFileDialog ImportSettingsDialog
        {
            get
            {
                if (_importSettingsDialog == null)
                {
                    // Built with the same settings as the export dialog but kept as a separate
                    // instance, so each dialog keeps its own properties.
                    _importSettingsDialog = new OpenFileDialog
                    {
                        DefaultExt = "json",
                        Title = CommonResource.C_Export,
                        InitialDirectory = _userSettings.DocumentsFolder,
                        Filter = "Json Files (*.json)|*.json",
                    };
                }

                return _importSettingsDialog;
            }
        }

        private bool _disposedValue;

        /// <summary>
        /// Disposes resources.
        /// </summary>
        /// <param name="disposing">None.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls harmless: the second and later calls do nothing.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // The null-conditional calls skip any dialog whose property was never read.
                    _importSettingsDialog?.Dispose();
                    _exportSettingsDialog?.Dispose();
                }

                _disposedValue = true;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
