using System.Windows.Controls;

namespace Daldarix.UI.Palette.EasyMode
{
    /// <summary>
    /// Content of the camera panel: the camera chooser.
    /// </summary>
    public class CameraPanelControl : UserControl
    {
        public CameraPanelControl()
        {
            SmartComboBox = new Daldarix.Presentation.BasicControls.SmartComboBox.SmartComboBox();
            Content = SmartComboBox;
        }

        /// <summary>
        /// The combo box of the cameras.
        /// </summary>
        public Daldarix.Presentation.BasicControls.SmartComboBox.SmartComboBox SmartComboBox { get; }
    }
}
