/*
 * Carries the selected item for a selection-changed event.
 */
using System;

namespace Daldarix.UI.SmartComboBox
{
    public class SmartComboBoxSelectionChangedEventArgs : EventArgs
    {
        public object SelectedItem
        {
            get; set;
        }
    }
}
