/*
 * A labeled control that holds an integer value and its range as dependency properties, which the
 * template's box and slider bind to.
 */
using System.Windows;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled whole-number box with a slider; its parts come from its template.
    /// </summary>
    public class LabeledIntTextAndSlider : LabeledControl
    {
        /// <summary>
        /// Only Value binds two-way by default, so edits in the template reach the source. Minimum
        /// and Maximum bind one-way.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int), typeof(LabeledIntTextAndSlider), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The defaults give a range of 0 to 100. These registrations neither coerce Value into the
        /// range nor check that Minimum is at most Maximum.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(int), typeof(LabeledIntTextAndSlider), new PropertyMetadata(0));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(int), typeof(LabeledIntTextAndSlider), new PropertyMetadata(100));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
    }
}
