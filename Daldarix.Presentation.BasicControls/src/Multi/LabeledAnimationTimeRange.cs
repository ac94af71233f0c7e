/*
 * Bundles the settable values of a labeled animation time-range control as dependency properties,
 * so they can be styled, bound and animated like any other WPF property. Two integer pairs
 * describe the range: a lower value with its minimum and an upper value with its maximum. The
 * formatting, validation, sensitivity and update-trigger properties reuse the identities
 * registered by NumericTextBox and IntNumericTextBox rather than registering new ones. No property
 * here has a change or coerce callback, so whatever is set is stored unchanged.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// Interaction logic for LabeledAnimationTimeRange.xaml
    /// </summary>
    [TemplatePart(Name = "PART_UpperText", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_RangeSlider", Type = typeof(RangeSlider))]
    [TemplatePart(Name = "PART_LowerText", Type = typeof(TextBox))]
    public partial class LabeledAnimationTimeRange : LabeledControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LabeledAnimationTimeRange"/> class.
        /// </summary>
        public LabeledAnimationTimeRange()
        {
            InitializeComponent();
        }

        public int LowerValue
        {
            get { return (int) GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }

        /// <summary>
        /// Defaults to 20, which sits inside the default span from LowerMinimum 1 to UpperValue 80.
        /// </summary>
        public static readonly DependencyProperty LowerValueProperty =
            DependencyProperty.Register("LowerValue", typeof(int), typeof(LabeledAnimationTimeRange), new PropertyMetadata(20));

        public int LowerMinimum
        {
            get { return (int) GetValue(LowerMinimumProperty); }
            set { SetValue(LowerMinimumProperty, value); }
        }

        /// <summary>
        /// Defaults to 1; nothing here clamps LowerValue to it, so a LowerValue of 0 is kept as
        /// given.
        /// </summary>
        public static readonly DependencyProperty LowerMinimumProperty =
            DependencyProperty.Register("LowerMinimum", typeof(int), typeof(LabeledAnimationTimeRange), new PropertyMetadata(1));

        public int UpperValue
        {
            get { return (int) GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); }
        }

        /// <summary>
        /// Defaults to 80; it is not coerced against LowerValue, so setting it to 10 while
        /// LowerValue is 20 leaves the pair inverted.
        /// </summary>
        public static readonly DependencyProperty UpperValueProperty =
            DependencyProperty.Register("UpperValue", typeof(int), typeof(LabeledAnimationTimeRange), new PropertyMetadata(80));

        public int UpperMaximum
        {
            get { return (int) GetValue(UpperMaximumProperty); }
            set { SetValue(UpperMaximumProperty, value); }
        }

        /// <summary>
        /// Defaults to 100, giving the default order 1 ≤ 20 ≤ 80 ≤ 100 across the four range
        /// properties.
        /// </summary>
        public static readonly DependencyProperty UpperMaximumProperty =
            DependencyProperty.Register("UpperMaximum", typeof(int), typeof(LabeledAnimationTimeRange), new PropertyMetadata(100));

        public string NumberFormat
        {
            get { return (string) GetValue(NumberFormatProperty); }
            set { SetValue(NumberFormatProperty, value); }
        }

        /// <summary>
        /// AddOwner shares the NumericTextBox property identity, so the same NumberFormatProperty
        /// key reads and writes this value on either type.
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty =
            NumericTextBox.NumberFormatProperty.AddOwner(typeof(LabeledAnimationTimeRange));

        public bool ValidateTextBoxValue
        {
            get { return (bool) GetValue(ValidateTextBoxValueProperty); }
            set { SetValue(ValidateTextBoxValueProperty, value); }
        }

        public static readonly DependencyProperty ValidateTextBoxValueProperty =
            NumericTextBox.ValidateTextBoxValueProperty.AddOwner(typeof(LabeledAnimationTimeRange));

        public int Sensitivity
        {
            get { return (int) GetValue(SensitivityProperty); }
            set { SetValue(SensitivityProperty, value); }
        }

        /// <summary>
        /// Shares the IntNumericTextBox identity, as TextBoxUpdateSourceTriggerProperty below also
        /// does.
        /// </summary>
        public static readonly DependencyProperty SensitivityProperty =
            IntNumericTextBox.SensitivityProperty.AddOwner(typeof(LabeledAnimationTimeRange));

        public UpdateSourceTrigger TextBoxUpdateSourceTrigger
        {
            get { return (UpdateSourceTrigger) GetValue(TextBoxUpdateSourceTriggerProperty); }
            set { SetValue(TextBoxUpdateSourceTriggerProperty, value); }
        }

        public static readonly DependencyProperty TextBoxUpdateSourceTriggerProperty =
            IntNumericTextBox.TextBoxUpdateSourceTriggerProperty.AddOwner(typeof(LabeledAnimationTimeRange));

        public double Framerate
        {
            get { return (double) GetValue(FramerateProperty); }
            set { SetValue(FramerateProperty, value); }
        }

        /// <summary>
        /// A double defaulting to 60.0, kept apart from the integer range values; no conversion
        /// between frames and the range is computed here.
        /// </summary>
        public static readonly DependencyProperty FramerateProperty =
            DependencyProperty.Register("Framerate", typeof(double), typeof(LabeledAnimationTimeRange), new PropertyMetadata(60.0));
    }
}
