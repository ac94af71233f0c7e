/*
 * Shows a NodeSelectionView in a tool window and reports the user's answer through DialogResult:
 * OK sets it to true and Cancel to false, and each then closes the window.
 */
namespace Daldarix.UI.NodeSelectionWindow
{
    using System.Windows;
    using System.Windows.Controls;

    using Daldarix.Presentation.BasicControls;

    /// <summary>
    /// Interaction logic for NodeSelectionWindow.xaml
    /// </summary>
    public partial class NodeSelectionWindow : ToolWindow
    {
        public NodeSelectionWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gives callers the view built by InitializeComponent, so they can read the selection
        /// after the window closes.
        /// </summary>
        public NodeSelectionView NodeSelectionView
        {
            get { return this.nodeSelectionView; }
        }

        private void okButton_Clicked(object sender, RoutedEventArgs args)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void cancelButton_Clicked(object sender, RoutedEventArgs args)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
