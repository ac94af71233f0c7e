/*
 * Gives a labeled control the settings of a text box, each held in a dependency property with a
 * plain CLR wrapper. Text, IsReadOnly and TextWrapping reuse the text box's own property
 * identifiers through AddOwner. The remaining three are registered on this class with their own
 * defaults.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled text; it owns TextBox.TextProperty, so bindings and validation name the text box's property.
    /// </summary>
    public class LabeledTextBox : LabeledControl
    {
        /// <summary>
        /// The metadata here replaces the text box's defaults for this owner: an empty string to
        /// start, and two-way binding, so a binding on Text writes edits back without stating
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            TextBox.TextProperty.AddOwner(typeof(LabeledTextBox), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// AddOwner without metadata keeps the base text box's default and behaviour for this
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            System.Windows.Controls.Primitives.TextBoxBase.IsReadOnlyProperty.AddOwner(typeof(LabeledTextBox));

        public static readonly DependencyProperty TextWrappingProperty =
            TextBox.TextWrappingProperty.AddOwner(typeof(LabeledTextBox));

        /// <summary>
        /// NaN as a height means no fixed size in WPF, so by default the height follows the
        /// content.
        /// </summary>
        public static readonly DependencyProperty TextBoxHeightProperty =
            DependencyProperty.Register(nameof(TextBoxHeight), typeof(double), typeof(LabeledTextBox), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty TextBoxHorizontalAlignmentProperty =
            DependencyProperty.Register(nameof(TextBoxHorizontalAlignment), typeof(HorizontalAlignment), typeof(LabeledTextBox), new PropertyMetadata(HorizontalAlignment.Stretch));

        /// <summary>
        /// Hidden by default, so a long single line scrolls without showing a bar.
        /// </summary>
        public static readonly DependencyProperty TextBoxHorizontalScrollBarVisibilityProperty =
            DependencyProperty.Register(nameof(TextBoxHorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(LabeledTextBox), new PropertyMetadata(ScrollBarVisibility.Hidden));

        /// <summary>
        /// Bindings and styles set the dependency property directly and skip these wrappers, so
        /// logic added to a setter would not run for them.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public double TextBoxHeight
        {
            get { return (double)GetValue(TextBoxHeightProperty); }
            set { SetValue(TextBoxHeightProperty, value); }
        }

        public HorizontalAlignment TextBoxHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(TextBoxHorizontalAlignmentProperty); }
            set { SetValue(TextBoxHorizontalAlignmentProperty, value); }
        }

        public ScrollBarVisibility TextBoxHorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(TextBoxHorizontalScrollBarVisibilityProperty); }
            set { SetValue(TextBoxHorizontalScrollBarVisibilityProperty, value); }
        }
    }
}
