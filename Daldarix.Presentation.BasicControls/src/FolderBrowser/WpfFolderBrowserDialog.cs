using System.Windows;
using System.Windows.Interop;

namespace Daldarix.Presentation.BasicControls.FolderBrowser
{
    /// <summary>
    /// The system's folder picker, shown modally over a WPF window.
    /// </summary>
    public class WpfFolderBrowserDialog
    {
        /// <summary>
        /// The folder the dialog opens at, and after OK the folder chosen.
        /// </summary>
        public string SelectedPath { get; set; }

        /// <summary>
        /// The text shown above the folder tree.
        /// </summary>
        public string Description { get; set; }

        public bool ShowNewFolderButton { get; set; } = true;

        /// <summary>
        /// True when a folder was chosen; false on cancel.
        /// </summary>
        public bool? ShowDialog(Window owner = null)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = SelectedPath ?? string.Empty, Description = Description ?? string.Empty, ShowNewFolderButton = ShowNewFolderButton })
            {
                var ownerWindow = new System.Windows.Forms.NativeWindow();
                if (owner != null)
                {
                    ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);
                }
                try
                {
                    if (dialog.ShowDialog(ownerWindow) != System.Windows.Forms.DialogResult.OK)
                    {
                        return false;
                    }
                }
                finally
                {
                    ownerWindow.ReleaseHandle();
                }
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
