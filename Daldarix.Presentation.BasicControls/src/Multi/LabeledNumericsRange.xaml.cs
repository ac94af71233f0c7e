/*
 * Declares a labeled control for choosing a decimal range, with the outer bounds and the selected
 * start and end as decimal dependency properties. Text-box settings such as format, validation,
 * sensitivity, update trigger and value limits are reused from NumericTextBox, so the same names
 * and defaults apply here. The class runs no logic: the wrappers only read and write the
 * properties, and the XAML loaded by the constructor consumes them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Daldarix.Common.Base.General;

namespace Daldarix.Presentation.BasicControls.Multi
{
    [TemplatePart(Name = "PART_UpperText", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_RangeSlider", Type = typeof(RangeSlider))]
    [TemplatePart(Name = "PART_LowerText", Type = typeof(TextBox))]
    public partial class LabeledNumericsRange : LabeledControl
    {
        /// <summary>
        /// The (decimal) cast is required: a bare 0 would box as an int, and Register rejects a
        /// default whose type differs from the property type with an ArgumentException.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(decimal), typeof(LabeledNumericsRange), new PropertyMetadata((decimal)0));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(decimal), typeof(LabeledNumericsRange), new PropertyMetadata((decimal)0));

        /// <summary>
        /// All four decimal properties default to 0, so until they are set the range and the
        /// selection collapse to the single value 0. Nothing here keeps StartSelection between
        /// Minimum and EndSelection.
        /// </summary>
        public static readonly DependencyProperty StartSelectionProperty =
            DependencyProperty.Register("StartSelection", typeof(decimal), typeof(LabeledNumericsRange), new PropertyMetadata((decimal)0));

        public static readonly DependencyProperty EndSelectionProperty =
            DependencyProperty.Register("EndSelection", typeof(decimal), typeof(LabeledNumericsRange), new PropertyMetadata((decimal)0));

        /// <summary>
        /// AddOwner shares the NumericTextBox registrations, including their default metadata,
        /// instead of declaring new properties.
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty = NumericTextBox.NumberFormatProperty.AddOwner(typeof(LabeledNumericsRange));
        public static readonly DependencyProperty ValidateTextBoxValueProperty = NumericTextBox.ValidateTextBoxValueProperty.AddOwner(typeof(LabeledNumericsRange));
        public static readonly DependencyProperty SensitivityProperty = NumericTextBox.SensitivityProperty.AddOwner(typeof(LabeledNumericsRange));
        public static readonly DependencyProperty UpdateSourceTriggerProperty = NumericTextBox.UpdateSourceTriggerProperty.AddOwner(typeof(LabeledNumericsRange));
        public static readonly DependencyProperty ValidationSettingProperty = NumericTextBox.ValidationSettingProperty.AddOwner(typeof(LabeledNumericsRange));
        public static readonly DependencyProperty MinValueProperty = NumericTextBox.MinValueProperty.AddOwner(typeof(LabeledNumericsRange));
        public static readonly DependencyProperty MaxValueProperty = NumericTextBox.MaxValueProperty.AddOwner(typeof(LabeledNumericsRange));

        public LabeledNumericsRange()
            : base()
        {
            this.InitializeComponent();
        }

        public decimal Minimum
        {
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public decimal Maximum
        {
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public decimal StartSelection
        {
            get { return (decimal)GetValue(StartSelectionProperty); }
            set { SetValue(StartSelectionProperty, value); }
        }

        public decimal EndSelection
        {
            get { return (decimal)GetValue(EndSelectionProperty); }
            set { SetValue(EndSelectionProperty, value); }
        }

        public string NumberFormat
        {
            get { return (string)GetValue(NumberFormatProperty); }
            set { SetValue(NumberFormatProperty, value); }
        }

        public bool ValidateTextBoxValue
        {
            get { return (bool)GetValue(ValidateTextBoxValueProperty); }
            set { SetValue(ValidateTextBoxValueProperty, value); }
        }

        /// <summary>
        /// Unlike the integer range control, Sensitivity here is read as double, matching the type
        /// NumericTextBox registered; a mismatched cast would throw InvalidCastException on every
        /// read.
        /// </summary>
        public double Sensitivity
        {
            get { return (double)GetValue(SensitivityProperty); }
            set { SetValue(SensitivityProperty, value); }
        }

        public UpdateSourceTrigger UpdateSourceTrigger
        {
            get { return (UpdateSourceTrigger)GetValue(UpdateSourceTriggerProperty); }
            set { SetValue(UpdateSourceTriggerProperty, value); }
        }

        public NumberValidationSetting ValidationSetting
        {
            get { return (NumberValidationSetting)GetValue(ValidationSettingProperty); }
            set { SetValue(ValidationSettingProperty, value); }
        }

        /// <summary>
        /// MinValue and MaxValue are double while Minimum and Maximum are decimal, so they are
        /// separate properties, and setting one pair does not change the other.
        /// </summary>
        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
    }
}
