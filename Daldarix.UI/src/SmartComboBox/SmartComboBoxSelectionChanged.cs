/*
 * Declares a void handler delegate that receives a sender and
 * SmartComboBoxSelectionChangedEventArgs.
 */
namespace Daldarix.UI.SmartComboBox
{
    public delegate void SmartComboBoxSelectionChanged(object sender, SmartComboBoxSelectionChangedEventArgs e);
}
