/*
 * WPF validation rule accepting text that contains no IllegalEntries character and is either empty
 * or parses as a short of at least 1. Checks run in that order, and empty or null text skips
 * parsing, leaving nValue at min so it passes.
 */
using Daldarix.LocalizationResources.BasicControlsResources;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace Daldarix.UI.Validation
{
    public class NumberValidationRule : ValidationRule
    {
        private short min = 1;

        public string IllegalEntries { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            short nValue = min;
            string strValue = (string)value;

            // IllegalEntries must be set, as Any on null throws; a null value never matches.
            if (IllegalEntries.Any(c => (strValue != null) && strValue.Contains(c)))
                return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Invalid_Number_Message);

            if (!string.IsNullOrEmpty(strValue))
            {
                if (!short.TryParse(value.ToString(), out nValue))
                    return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Invalid_Number_Message);
            }

            // "0" parses but fails here; "40000" fails TryParse above and gets the invalid-number
            // message instead.
            if (nValue < min)
                return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Number_out_of_bounds_Message);

            return ValidationResult.ValidResult;
        }
    }
}
