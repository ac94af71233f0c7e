namespace Daldarix.Presentation.BasicControls.ListView
{
    /// <summary>
    /// Represents the method that will handle the ItemChanged and ListChanged events of the ListViewItems dialog.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A ListViewItemsEventArgs that contains the event data.</param>
    public delegate void ListViewItemsEventHandler(object sender, ListViewItemsEventArgs e);
}
