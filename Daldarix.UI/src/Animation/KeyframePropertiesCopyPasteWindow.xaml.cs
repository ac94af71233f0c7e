namespace Daldarix.UI {

    /// <summary>
    /// Picks which settings of a copied keyframe (transition, tension, motion ease) are pasted onto
    /// the selected one; Paste closes it with a true result.
    /// </summary>
    public partial class KeyframePropertiesCopyPasteWindow : Daldarix.Presentation.BasicControls.WindowBase {
        public KeyframePropertiesCopyPasteWindow() {
            InitializeComponent();
        }

        public bool TransitionChecked => transitionCheckBox.IsChecked == true;

        public bool TensionChecked => tensionCheckBox.IsChecked == true;

        public bool MotionEaseChecked => motionEaseCheckBox.IsChecked == true;

        private void pasteButton_Clicked(object sender, System.Windows.RoutedEventArgs args) {
            DialogResult = true;
        }
    }
}
