using System.Windows;

namespace Daldarix.UI.NodeProperties
{
    /// <summary>
    /// Asks a new name for a model set. DialogResult is true only on OK; NewName holds the name
    /// typed.
    /// </summary>
    public partial class EditModelSetWindow : Window
    {
        public EditModelSetWindow()
        {
            InitializeComponent();
            Loaded += (sender, e) => nameTextBox.Focus();
        }

        public string NewName
        {
            get { return nameTextBox.Text; }
            set { nameTextBox.Text = value; }
        }

        private void okButton_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
