/*
 * Event data that carries one selected item, typed only as object.
 */
using System;

namespace Daldarix.Presentation.BasicControls.SmartComboBox
{
    public class SmartComboBoxSelectionChangedEventArgs : EventArgs
    {
        public object SelectedItem { get; set; }
    }
}
