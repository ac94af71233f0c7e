using System.Windows;

namespace Daldarix.Presentation.BasicControls.Dialogs {
    public partial class ImageSequenceVideoTextureSetting : ToolWindow {
        /// <summary>
        /// Asks the frame rate of a new image sequence video texture; its DataContext is an
        /// ImageSequenceVideoTextureSettingVM. DialogResult is true only on OK.
        /// </summary>
        public ImageSequenceVideoTextureSetting() {
            InitializeComponent();
        }

        void okButton_Clicked(object sender, RoutedEventArgs args) {
            DialogResult = true;
        }
    }
}
