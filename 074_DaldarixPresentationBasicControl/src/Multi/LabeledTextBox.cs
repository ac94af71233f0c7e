using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled text; it owns TextBox.TextProperty, so bindings and validation name the text box's property.
    /// </summary>
    public class LabeledTextBox : LabeledControl
    {
        public static readonly DependencyProperty TextProperty =
            TextBox.TextProperty.AddOwner(typeof(LabeledTextBox), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
