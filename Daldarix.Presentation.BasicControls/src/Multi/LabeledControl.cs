/*
 * Defines a WPF content control that pairs a caption with hosted content and keeps every label and
 * layout setting in a dependency property that a theme style can bind to. The static constructor
 * registers all of these properties and the default style key before any instance exists. The
 * instance members only read and write those stores. Text, Control, Orientation and TextLabelWidth
 * keep no state of their own and forward to Label, Content, IsHorizontalLayout and
 * LabelTextBlockWidth.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// Declares that a template for this control is expected to supply a TextBlock named
    /// PART_Label; the attribute only documents that contract, and this class never looks the part
    /// up.
    /// </summary>
    [TemplatePart(Name = "PART_Label", Type = typeof(TextBlock))]
    public class LabeledControl : ContentControl
    {
        /// <summary>
        /// Each field is assigned once, in the static constructor; the wrappers below cast GetValue
        /// to the type given at registration, so changing a registered type means changing its
        /// wrapper too.
        /// </summary>
        public static readonly DependencyProperty LabelProperty;
        public static readonly DependencyProperty LabelForegroundColorProperty;
        public static readonly DependencyProperty LabelFontSizeProperty;
        public static readonly DependencyProperty LabelVisibilityProperty;
        public static readonly DependencyProperty ControlWidthProperty;
        public static readonly DependencyProperty MaxControlWidthProperty;
        public static readonly DependencyProperty ControlSharedSizeGroupProperty;
        public static readonly DependencyProperty MinContentWidthProperty;
        public static readonly DependencyProperty LabelTextWrappingWidthProperty;
        public static readonly DependencyProperty IsHorizontalLayoutProperty;
        public static readonly DependencyProperty LabelTextBlockWidthProperty;

        static LabeledControl()
        {
            LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(LabeledControl), new PropertyMetadata(""));
            // The same brush object is the default for every instance that leaves the colour
            // unset.
            LabelForegroundColorProperty = DependencyProperty.Register(nameof(LabelForegroundColor), typeof(Brush), typeof(LabeledControl), new PropertyMetadata(new SolidColorBrush(Colors.White)));
            LabelFontSizeProperty = DependencyProperty.Register(nameof(LabelFontSize), typeof(double), typeof(LabeledControl), new PropertyMetadata(12.0));
            LabelVisibilityProperty = DependencyProperty.Register(nameof(LabelVisibility), typeof(Visibility), typeof(LabeledControl), new PropertyMetadata(Visibility.Visible));
            // Both widths default to double.MaxValue rather than NaN, an effectively unbounded
            // value until set.
            ControlWidthProperty = DependencyProperty.Register(nameof(ControlWidth), typeof(double), typeof(LabeledControl), new PropertyMetadata(double.MaxValue));
            MaxControlWidthProperty = DependencyProperty.Register(nameof(MaxControlWidth), typeof(double), typeof(LabeledControl), new PropertyMetadata(double.MaxValue));
            // Every instance that keeps this default reports the same group name, "MainGroup".
            ControlSharedSizeGroupProperty = DependencyProperty.Register(nameof(ControlSharedSizeGroup), typeof(string), typeof(LabeledControl), new PropertyMetadata("MainGroup"));
            // No metadata is given, so MinContentWidth defaults to 0, and IsHorizontalLayout below
            // defaults to false, which Orientation reports as Vertical.
            MinContentWidthProperty = DependencyProperty.Register(nameof(MinContentWidth), typeof(int), typeof(LabeledControl));
            LabelTextWrappingWidthProperty = DependencyProperty.Register(nameof(LabelTextWrappingWidth), typeof(int), typeof(LabeledControl), new PropertyMetadata(200));
            IsHorizontalLayoutProperty = DependencyProperty.Register(nameof(IsHorizontalLayout), typeof(bool), typeof(LabeledControl));
            // NaN marks the width as unset, the value WPF treats as automatic sizing for
            // FrameworkElement widths.
            LabelTextBlockWidthProperty = DependencyProperty.Register(nameof(LabelTextBlockWidth), typeof(double), typeof(LabeledControl), new PropertyMetadata(double.NaN));

            // Makes WPF look up a style keyed by the LabeledControl type instead of
            // ContentControl's; without it the base style would render the content and ignore the
            // label properties.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledControl), new FrameworkPropertyMetadata(typeof(LabeledControl)));
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Brush LabelForegroundColor
        {
            get { return (Brush)GetValue(LabelForegroundColorProperty); }
            set { SetValue(LabelForegroundColorProperty, value); }
        }

        public double LabelFontSize
        {
            get { return (double)GetValue(LabelFontSizeProperty); }
            set { SetValue(LabelFontSizeProperty, value); }
        }

        public Visibility LabelVisibility
        {
            get { return (Visibility)GetValue(LabelVisibilityProperty); }
            set { SetValue(LabelVisibilityProperty, value); }
        }

        public double ControlWidth
        {
            get { return (double)GetValue(ControlWidthProperty); }
            set { SetValue(ControlWidthProperty, value); }
        }

        public double MaxControlWidth
        {
            get { return (double)GetValue(MaxControlWidthProperty); }
            set { SetValue(MaxControlWidthProperty, value); }
        }

        public string ControlSharedSizeGroup
        {
            get { return (string)GetValue(ControlSharedSizeGroupProperty); }
            set { SetValue(ControlSharedSizeGroupProperty, value); }
        }

        public int MinContentWidth
        {
            get { return (int)GetValue(MinContentWidthProperty); }
            set { SetValue(MinContentWidthProperty, value); }
        }

        public int LabelTextWrappingWidth
        {
            get { return (int)GetValue(LabelTextWrappingWidthProperty); }
            set { SetValue(LabelTextWrappingWidthProperty, value); }
        }

        public bool IsHorizontalLayout
        {
            get { return (bool)GetValue(IsHorizontalLayoutProperty); }
            set { SetValue(IsHorizontalLayoutProperty, value); }
        }

        /// <summary>
        /// The caption under the name the animation wizard's pages use (the same value as Label).
        /// </summary>
        public string Text
        {
            get { return Label; }
            set { Label = value; }
        }

        /// <summary>
        /// The labelled control under the name the animation wizard's pages use (the Content).
        /// </summary>
        public object Control
        {
            get { return Content; }
            set { Content = value; }
        }

        /// <summary>
        /// Horizontal puts the label beside the control (IsHorizontalLayout), Vertical above it.
        /// </summary>
        public Orientation Orientation
        {
            get { return IsHorizontalLayout ? Orientation.Horizontal : Orientation.Vertical; }
            // Any value other than Horizontal stores false, so reading it back always yields
            // Horizontal or Vertical.
            set { IsHorizontalLayout = value == Orientation.Horizontal; }
        }

        public double LabelTextBlockWidth
        {
            get { return (double)GetValue(LabelTextBlockWidthProperty); }
            set { SetValue(LabelTextBlockWidthProperty, value); }
        }

        /// <summary>
        /// Another name for LabelTextBlockWidth; like Text, Control and Orientation it is a plain
        /// CLR property, so XAML can assign it a value but not a Binding, which needs a dependency
        /// property as its target.
        /// </summary>
        public double TextLabelWidth
        {
            get { return LabelTextBlockWidth; }
            set { LabelTextBlockWidth = value; }
        }
    }
}
