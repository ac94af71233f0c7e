/*
 * Easy-mode camera palette that sets up the shared palette behaviour with its own settings and
 * visibility property names. It closes the camera combo box popup whenever the panel stops being
 * visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Daldarix.UI.Palette.EasyMode
{
    /// <summary>
    /// Interaction logic for CameraPanel.xaml
    /// </summary>
    public partial class CameraPanel : PaletteBase
    {
        public CameraPanel()
        {
            InitializeComponent();
            Construct(MyGrid, string.Empty, "EasyModeCameraWindow");
            VisibilityPropertyName = "ShowCameraPanel";
        }
        private void CameraPanel_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisible changes arrive as a boxed bool, and only the change to hidden needs
            // handling.
            if ((bool)e.NewValue == false)
            {
                CameraPanelControl.SmartComboBox.SetSmartComboBoxPopupIsOpenToFalse();
            }
        }
    }
}
