/*
 * Declares a labeled control for picking an integer range. The lower and upper values and their
 * outer limits are dependency properties that markup can bind to. Text-box settings are borrowed
 * from the numeric text box types. The class holds no logic of its own: each wrapper only reads or
 * writes its dependency property, and the constructor loads the XAML that uses them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Daldarix.Presentation.BasicControls.Multi
{
    [TemplatePart(Name = "PART_UpperText", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_RangeSlider", Type = typeof(RangeSlider))]
    [TemplatePart(Name = "PART_LowerText", Type = typeof(TextBox))]
    public partial class LabeledIntsAndRangeSlider : LabeledControl
    {
        /// <summary>
        /// The defaults put the selection at 20 to 80 inside limits of 1 to 100. Each registration
        /// has only a default and no callback, so nothing here keeps LowerValue at or above
        /// LowerMinimum or below UpperValue.
        /// </summary>
        public static readonly DependencyProperty LowerValueProperty =
            DependencyProperty.Register("LowerValue", typeof(int), typeof(LabeledIntsAndRangeSlider), new PropertyMetadata(20));

        public static readonly DependencyProperty LowerMinimumProperty =
            DependencyProperty.Register("LowerMinimum", typeof(int), typeof(LabeledIntsAndRangeSlider), new PropertyMetadata(1));

        public static readonly DependencyProperty UpperValueProperty =
            DependencyProperty.Register("UpperValue", typeof(int), typeof(LabeledIntsAndRangeSlider), new PropertyMetadata(80));

        public static readonly DependencyProperty UpperMaximumProperty =
            DependencyProperty.Register("UpperMaximum", typeof(int), typeof(LabeledIntsAndRangeSlider), new PropertyMetadata(100));

        /// <summary>
        /// AddOwner reuses the properties registered on NumericTextBox and IntNumericTextBox, so
        /// their type and default metadata come from those registrations rather than being declared
        /// here.
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty = NumericTextBox.NumberFormatProperty.AddOwner(typeof(LabeledIntsAndRangeSlider));
        public static readonly DependencyProperty ValidateTextBoxValueProperty = NumericTextBox.ValidateTextBoxValueProperty.AddOwner(typeof(LabeledIntsAndRangeSlider));
        public static readonly DependencyProperty SensitivityProperty = IntNumericTextBox.SensitivityProperty.AddOwner(typeof(LabeledIntsAndRangeSlider));
        public static readonly DependencyProperty TextBoxUpdateSourceTriggerProperty = IntNumericTextBox.TextBoxUpdateSourceTriggerProperty.AddOwner(typeof(LabeledIntsAndRangeSlider));

        public LabeledIntsAndRangeSlider()
            : base()
        {
            // Loads the element tree defined in the paired XAML markup.
            this.InitializeComponent();
        }

        public int LowerValue
        {
            get { return (int)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }

        public int LowerMinimum
        {
            get { return (int)GetValue(LowerMinimumProperty); }
            set { SetValue(LowerMinimumProperty, value); }
        }

        public int UpperValue
        {
            get { return (int)GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); }
        }

        public int UpperMaximum
        {
            get { return (int)GetValue(UpperMaximumProperty); }
            set { SetValue(UpperMaximumProperty, value); }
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
        /// The int cast has to match the type that IntNumericTextBox registered for this property;
        /// otherwise every read throws InvalidCastException.
        /// </summary>
        public int Sensitivity
        {
            get { return (int)GetValue(SensitivityProperty); }
            set { SetValue(SensitivityProperty, value); }
        }

        public UpdateSourceTrigger TextBoxUpdateSourceTrigger
        {
            get { return (UpdateSourceTrigger)GetValue(TextBoxUpdateSourceTriggerProperty); }
            set { SetValue(TextBoxUpdateSourceTriggerProperty, value); }
        }
    }
}
