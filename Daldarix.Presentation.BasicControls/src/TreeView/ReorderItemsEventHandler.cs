namespace Daldarix.Presentation.BasicControls.TreeView
{
    /// <summary>
    /// Represents the method that will handle the ReorderChanged event of the ReorderItems dialog.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A ReorderItemsEventArgs that contains the event data.</param>
    public delegate void ReorderItemsEventHandler(object sender, ReorderItemsEventArgs e);
}
