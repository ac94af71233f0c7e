/*
 * Validate checks in order that the value is a string, that it parses as a double in the given
 * culture and, only when CheckBounds is set, the bounds ValidationSetting selects, returning the
 * first failure's message.
 */
using System.Globalization;
using System.Windows.Controls;
using Daldarix.LocalizationResources.BasicControlsResources;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Accepts text that reads as a number in the binding's culture and, when CheckBounds is set,
    /// lies within the bounds that ValidationSetting names.
    /// </summary>
    public class NumberStringValidationRule : ValidationRule
    {
        /// <summary>
        /// Spans the whole double range, so only the parse check and ValidationSetting matter until
        /// the bounds are set.
        /// </summary>
        public NumberStringValidationRule()
            : this(double.MinValue, double.MaxValue)
        {
        }

        public NumberStringValidationRule(double minValue, double maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            CheckBounds = true;
        }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public bool CheckBounds { get; set; }

        public NumberValidationSetting ValidationSetting { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;
            if (text == null)
            {
                return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Not_a_String_Message);
            }
            double number;
            // Float allows a sign, decimal point, exponent and surrounding spaces, so "1e3" gives
            // 1000; the culture's NaN symbol also parses, and since every comparison with NaN is
            // false it then fails the bounds under any setting.
            if (!double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, cultureInfo, out number))
            {
                return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Invalid_Number_Message);
            }
            if (!CheckBounds)
            {
                return ValidationResult.ValidResult;
            }
            bool inBounds;
            switch (ValidationSetting)
            {
                case NumberValidationSetting.MinAndMax:
                    // Bounds are inclusive: with MinValue 0 and MaxValue 10, both "0" and "10"
                    // pass.
                    inBounds = number >= MinValue && number <= MaxValue;
                    break;
                case NumberValidationSetting.MinOnly:
                    inBounds = number >= MinValue;
                    break;
                case NumberValidationSetting.MaxOnly:
                    inBounds = number <= MaxValue;
                    break;
                // Any ValidationSetting value other than the three handled rejects every input
                // while CheckBounds is set; with CheckBounds off it is never read.
                default:
                    return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Invalid_ValidationSetting_Message);
            }
            return inBounds
                ? ValidationResult.ValidResult
                : new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Number_out_of_bounds_Message);
        }
    }
}
