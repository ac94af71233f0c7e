/*
 * A combo-box item with a settable name whose Locked flag starts as true.
 */
using Daldarix.Common.Interfaces.Controls;

namespace Daldarix.Presentation.BasicControls.SmartComboBox
{
    public class NullPlaceHolder : ISmartComboBoxItem
    {
        public string Name { get; set; }

        public bool Locked { get; set; } = true;
    }
}
