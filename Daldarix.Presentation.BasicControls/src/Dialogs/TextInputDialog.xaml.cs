/*
 * A modal text prompt: Prompt is write-only and sets the label, Text reads and writes the box, and
 * OK or Cancel set DialogResult to true or false and close. The box takes focus on Loaded so
 * typing starts at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Dialogs {
    public partial class TextInputDialog : ToolWindow {
        public TextInputDialog() {
            InitializeComponent();

            Loaded += (a, b) => {
                textBox.Focus();
            };
        }

        public string Prompt {
            set { promptTextBlock.Text = value; }
        }

        public string Text {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        void okButton_Clicked(object sender, RoutedEventArgs args) {
            DialogResult = true;
            Close();
        }

        void cancelButton_Clicked(object sender, RoutedEventArgs args) {
            DialogResult = false;
            Close();
        }
    }
}
