/*
 * Validates time span text for WPF bindings. Each of these fails with a localized message: a value
 * that is not a string, text that TimeSpan cannot parse, and, when CheckBounds is true, a span
 * outside the MinValue to MaxValue range. Anything else passes.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Daldarix.LocalizationResources.BasicControlsResources;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Accepts text that reads as a time span, e.g. "1.02:30", and, when CheckBounds is set, lies
    /// within MinValue and MaxValue.
    /// </summary>
    public class TimeSpanStringValidationRule : ValidationRule
    {
        public TimeSpanStringValidationRule(TimeSpan minValue, TimeSpan maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            // This constructor turns bounds checking on. Clearing CheckBounds later keeps only the
            // parse test.
            CheckBounds = true;
        }

        public TimeSpan MinValue { get; set; }

        public TimeSpan MaxValue { get; set; }

        public bool CheckBounds { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;
            if (text == null)
            {
                return new ValidationResult(false, BasicControlsResource.TimeSpanStringValidationRule_Not_a_String_Message);
            }
            TimeSpan timeSpan;
            // Parsing uses the culture WPF passes in, so separators follow that culture. For
            // example, "1.02:30" reads as one day, two hours and thirty minutes.
            if (!TimeSpan.TryParse(text, cultureInfo, out timeSpan))
            {
                return new ValidationResult(false, BasicControlsResource.TimeSpanStringValidationRule_Invalid_TimeSpan_Message);
            }
            // Both ends are inclusive, so a span equal to MinValue or MaxValue passes.
            if (CheckBounds && (timeSpan < MinValue || timeSpan > MaxValue))
            {
                return new ValidationResult(false, BasicControlsResource.TimeSpanStringValidationRule_TimeSpan_out_of_bounds_Message);
            }
            return ValidationResult.ValidResult;
        }
    }
}
