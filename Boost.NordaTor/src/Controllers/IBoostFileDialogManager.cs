using System.Windows.Forms;

namespace Boost.NordaTor.Controllers
{
    /// <summary>
    /// Defines the contract for the file dialogs used to import and export settings.
    /// </summary>
    public interface IBoostFileDialogManager
    {
        /// <summary>
        /// Gets the dialog used to export settings.
        /// </summary>
        SaveFileDialog ExportSettingsDialog { get; }

        /// <summary>
        /// Gets the dialog used to import settings.
        /// </summary>
        OpenFileDialog ImportSettingsDialog { get; }
    }
}
