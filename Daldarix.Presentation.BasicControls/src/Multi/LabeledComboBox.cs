/*
 * Derives from ComboBox rather than LabeledControl and adds only a caption.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A combo box with a caption.
    /// </summary>
    public class LabeledComboBox : ComboBox
    {
        /// <summary>
        /// The default is an empty string, so an unset caption reads as empty rather than null.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(LabeledComboBox), new PropertyMetadata(""));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }
}
