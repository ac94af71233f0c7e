using System;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.SmartComboBox
{
    /// <summary>
    /// Combo box of ISmartComboBoxItem entries whose items can be locked and unlocked.
    /// </summary>
    public class SmartComboBox : ComboBox
    {
        /// <summary>
        /// Raised when an item's lock button is clicked.
        /// </summary>
        public event EventHandler LockUnlockClicked;

        /// <summary>
        /// The text typed into the box's edit field.
        /// </summary>
        public string EditControlText
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Closes the drop-down, so it is not left open over a panel that hides the box.
        /// </summary>
        public void SetSmartComboBoxPopupIsOpenToFalse()
        {
            IsDropDownOpen = false;
        }
    }
}
