namespace Daldarix.Presentation.BasicControls.ContentControls
{
    /// <summary>
    /// Represents the method that will handle the PinnableContentControlItemDrag event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A PinnableContentControlItemEventArgs that contains the event data.</param>
    public delegate void PinnableContentControlItemEventHandler(object sender, PinnableContentControlItemEventArgs e);
}
