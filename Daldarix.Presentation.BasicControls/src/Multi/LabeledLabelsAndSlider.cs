/*
 * Exposes the values of a labeled slider flanked by two text labels as dependency properties. The
 * label properties reuse the identities from LabelsAndSlider, and Value, Minimum and Maximum reuse
 * the RangeBase ones, each with its own default for this type. No callbacks or coercion are added,
 * so values are stored as set.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// Interaction logic for LabeledLabelsAndSlider.xaml
    /// </summary>
    public partial class LabeledLabelsAndSlider : LabeledControl
    {
        public LabeledLabelsAndSlider()
        {
            InitializeComponent();
        }

        public string LeftLabel
        {
            get { return (string) GetValue(LeftLabelProperty); }
            set { SetValue(LeftLabelProperty, value); }
        }

        /// <summary>
        /// Both labels share the LabelsAndSlider identities and default to an empty string instead
        /// of null.
        /// </summary>
        public static readonly DependencyProperty LeftLabelProperty =
            LabelsAndSlider.LeftLabelProperty.AddOwner(typeof(LabeledLabelsAndSlider), new PropertyMetadata(String.Empty));

        public string RightLabel
        {
            get { return (string) GetValue(RightLabelProperty); }
            set { SetValue(RightLabelProperty, value); }
        }

        public static readonly DependencyProperty RightLabelProperty =
            LabelsAndSlider.RightLabelProperty.AddOwner(typeof(LabeledLabelsAndSlider), new PropertyMetadata(String.Empty));

        public double Value
        {
            get { return (double) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default, so a bound Value writes back to the source without naming a
        /// mode; it defaults to 0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            RangeBase.ValueProperty.AddOwner(typeof(LabeledLabelsAndSlider), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double Minimum
        {
            get { return (double) GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Minimum defaults to 0 and Maximum to 1, so the default slider covers the range from 0 to
        /// 1.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            RangeBase.MinimumProperty.AddOwner(typeof(LabeledLabelsAndSlider), new PropertyMetadata(0d));

        public double Maximum
        {
            get { return (double) GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty =
            RangeBase.MaximumProperty.AddOwner(typeof(LabeledLabelsAndSlider), new PropertyMetadata(1d));
    }
}
