// Stand-in for AvalonDock 1.x (not served): the docking manager that hosts the panes of a window; here a plain content host (no docking, floating or layout saving).
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    public class DockingManager : ContentControl
    {
        private DocumentPane mainDocumentPane;

        /// <summary>
        /// The pane of the main documents: the one set, else the first document pane in the
        /// manager's content.
        /// </summary>
        public DocumentPane MainDocumentPane
        {
            get { return mainDocumentPane ?? (mainDocumentPane = FindDocumentPane(Content as DependencyObject)); }
            set { mainDocumentPane = value; }
        }

        private static DocumentPane FindDocumentPane(DependencyObject element)
        {
            if (element == null || element is DocumentPane)
            {
                return element as DocumentPane;
            }

            return LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>().Select(FindDocumentPane).FirstOrDefault(pane => pane != null);
        }
    }
}
