/*
 * Validates an angle typed as one end of a range against the other end, which is supplied through
 * a bindable AngleObject. With only EndAngleObject set, the value must be strictly below its
 * Angle; with only StartAngleObject set, strictly above. A value that passes is then handed as a
 * string to the NumberStringValidationRule base for its own checks. Setting both bounds or neither
 * always yields invalid.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.Base.General;


namespace Daldarix.UI.Validation
{
    public class OutputAngleValidationRule : NumberStringValidationRule
    {
        public AngleObject EndAngleObject { get; set; }
        public AngleObject StartAngleObject { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            float val;
            try
            {
                // Text that cannot be parsed as a number, such as an empty string, throws
                // FormatException and is reported invalid with no message.
                val = System.Convert.ToSingle(value);
            }
            catch (System.FormatException)
            {
                return new ValidationResult(false, null);
            }

            if (StartAngleObject == null && EndAngleObject != null)
            {
                // Equal counts as failure: with End at 90, an input of 90 is rejected while 89.5
                // goes on to the base rule.
                if (val >= EndAngleObject.Angle)
                {
                    return new ValidationResult(false, null);
                }
                return base.Validate(value.ToString(), cultureInfo);
            }

            if (StartAngleObject != null && EndAngleObject == null)
            {
                if (val <= StartAngleObject.Angle)
                {
                    return new ValidationResult(false, null);
                }
                return base.Validate(value.ToString(), cultureInfo);
            }

            return new ValidationResult(false, null);
        }
    }

    public class AngleObject : DependencyObject
    {
        public float Angle
        {
            get { return (float)(GetValue(AngleProperty)); }
            set { SetValue(AngleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Angle.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(float), typeof(AngleObject), new PropertyMetadata(0.0f));
    }
}
