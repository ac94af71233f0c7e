/*
 * A labeled control that holds a double value, its range and the slider's step as dependency
 * properties. LabelText is a second name for Label.
 */
using System.Windows;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled number box with a slider; its parts come from its template.
    /// </summary>
    public class LabeledTextAndSlider : LabeledControl
    {
        /// <summary>
        /// Binds two-way by default, so edits in the template flow back to the source. The literal
        /// 0.0 keeps the default a double, because a default of another type fails registration for
        /// a double property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(LabeledTextAndSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(LabeledTextAndSlider), new PropertyMetadata(0.0));

        /// <summary>
        /// With the defaults, Minimum 0 and Maximum 1, an Interval of 1 spans the whole range in
        /// one step.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(LabeledTextAndSlider), new PropertyMetadata(1.0));

        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register(nameof(Interval), typeof(double), typeof(LabeledTextAndSlider), new PropertyMetadata(1.0));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Step of the slider.
        /// </summary>
        public double Interval
        {
            get { return (double)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        /// <summary>
        /// The caption; the same value as Label.
        /// </summary>
        public string LabelText
        {
            // Reads and writes Label, so bindings to either name see one value. LabelText is a
            // plain property, so it can be read from a binding but cannot be the target of one.
            get { return Label; }
            set { Label = value; }
        }
    }
}
