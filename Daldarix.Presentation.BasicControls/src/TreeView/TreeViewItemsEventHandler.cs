using Daldarix.Presentation.BasicControls.ListView;

namespace Daldarix.Presentation.BasicControls.TreeView
{
    /// <summary>
    /// Represents the method that will handle the ItemChanged and ListChanged events of the ListViewItems dialog.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A ListViewItemsEventArgs that contains the event data.</param>
    public delegate void TreeViewItemsEventHandler(object sender, ListViewItemsEventArgs e);
}
