using System;
using System.Globalization;
using System.Windows.Controls;

namespace Daldarix.UI.Validation
{
    public class ClusterAddressValidationRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(
                    false, LocalizationResources.RenderingResources.RenderingOptionsResource.ClusterAddressValidationRule_value_cannot_be_empty_Message);
            }

            // ToString lets non-string values, such as numbers, be checked by the same text rules.
            String address = value.ToString();
            if (String.IsNullOrEmpty(address))
            {
                return new ValidationResult(
                    false, LocalizationResources.RenderingResources.RenderingOptionsResource.ClusterAddressValidationRule_ServerAddressFormat_Message);
            }

            try
            {
                // If no host can be read from the address, 
                // prepend "ws://" to test for validity.
                Uri uri = new UriBuilder(address).Uri;
                if (!String.IsNullOrEmpty(uri.Host))
                {
                    return ValidationResult.ValidResult;
                }

                // The retried URI's host is not examined. The address passes whenever this
                // construction does not throw.
                uri = new UriBuilder("ws://" + address).Uri;
            }
            catch (Exception)
            {
                // This catches every exception type, so any failure to build either URI becomes a
                // format error instead of propagating.
                return new ValidationResult(
                    false, LocalizationResources.RenderingResources.RenderingOptionsResource.ClusterAddressValidationRule_ServerAddressFormat_Message);
            }

            return ValidationResult.ValidResult;
        }
    }
}
