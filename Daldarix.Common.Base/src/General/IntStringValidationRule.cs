/*
 * Validate checks in order that the value is a string, that it parses as an int in the given
 * culture, and then the inclusive bounds, returning the first failure's message.
 */
using System.Globalization;
using System.Windows.Controls;
using Daldarix.LocalizationResources.BasicControlsResources;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Accepts text that reads as a whole number and, when CheckBounds is set, lies within
    /// MinValue and MaxValue.
    /// </summary>
    public class IntStringValidationRule : ValidationRule
    {
        public IntStringValidationRule(int minValue, int maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            // Bounds are enforced unless a caller clears CheckBounds.
            CheckBounds = true;
        }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public bool CheckBounds { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;
            if (text == null)
            {
                return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Not_a_String_Message);
            }
            int number;
            // Signs, surrounding spaces and group separators are allowed: "1,234" under en-US
            // gives 1234. Text beyond the int range fails here, giving the invalid-number message
            // rather than out of bounds.
            if (!int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, cultureInfo, out number))
            {
                return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Invalid_Number_Message);
            }
            if (CheckBounds && (number < MinValue || number > MaxValue))
            {
                return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Number_out_of_bounds_Message);
            }
            return ValidationResult.ValidResult;
        }
    }
}
