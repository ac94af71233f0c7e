using System.Collections.Generic;
using System.Linq;
using Daldarix.Presentation.BasicControls.ListView;

namespace Daldarix.UI.FilesAndFolders
{
    /// <summary>
    /// List of a folder's files and sub-folders.
    /// </summary>
    public class FileListView : ExtendedListView
    {
        /// <summary>
        /// The selected files and folders, in selection order.
        /// </summary>
        public IList<FileViewModel> SelectedFiles
        {
            get { return SelectedItems.OfType<FileViewModel>().ToList(); }
        }
    }
}
