namespace Daldarix.Presentation.BasicControls.SmartComboBox
{
    /// <summary>
    /// Represents the method that will handle the SelectionChanged event of the SmartComboBox.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A SmartComboBoxSelectionChangedEventArgs that contains the event data.</param>
    public delegate void SmartComboBoxSelectionChanged(object sender, SmartComboBoxSelectionChangedEventArgs e);
}
