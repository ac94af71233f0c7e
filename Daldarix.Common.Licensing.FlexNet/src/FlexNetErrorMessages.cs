/*
 * Turns FlexNetErrorCode values into text for users. GetSpecificErrorMessage holds hand-written
 * wording for some codes and returns null for all others. GetErrorMessage uses that wording when
 * it exists and otherwise builds a generic message from the code's integer value and its enum
 * member name. ContainsSpecificErrorMessage reports whether the specific lookup gives any text.
 * FlexNetException constructors that take only a code get their message from GetErrorMessage.
 */
using System;
using Daldarix.Common.Base.General;

namespace Daldarix.Common.Licensing.FlexNet
{
    /// <summary>
    /// Every member is static and no state is kept between calls.
    /// </summary>
    public class FlexNetErrorMessages
    {
        /// <summary>
        /// Determines whether there is a known specific error message for this error code.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns></returns>
        public static bool ContainsSpecificErrorMessage(FlexNetErrorCode errorCode)
        {
            // Because the default case returns null, this is true only for codes listed in the
            // switch of GetSpecificErrorMessage.
            return !string.IsNullOrEmpty(GetSpecificErrorMessage(errorCode));
        }

        /// <summary>
        /// Gets the error message for the given <see cref="FlexNetErrorCode"/>.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public static string GetErrorMessage(FlexNetErrorCode errorCode)
        {
            var flexLicensingMsg = GetSpecificErrorMessage(errorCode);

            // Specific wording always wins; the generic format below is used only when the lookup
            // gives null.
            if (!string.IsNullOrEmpty(flexLicensingMsg)) return flexLicensingMsg;

            // Enum.GetName returns null for an integer that is not a defined member, such as a raw
            // native code cast to FlexNetErrorCode, and that case gives "FlexNet Licensing Error
            // #N (UNKNOWN)".
            var errorName = Enum.GetName(typeof(FlexNetErrorCode), errorCode);

            if (errorName == null) return string.Format("FlexNet Licensing Error #{0} (UNKNOWN)", (int) errorCode);

            // For a defined member without specific text, such as LicenseNotDeleteable, the member
            // name passed through AddSpacesBetweenCamelCasedWords goes inside the parentheses,
            // after the numeric value.
            var prettyName = errorName.AddSpacesBetweenCamelCasedWords();

            return string.Format("FlexNet Licensing Error #{0} ({1})", (int) errorCode, prettyName);
        }

        /// <summary>
        /// Gets the specific error message, if there is one.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns></returns>
        public static string GetSpecificErrorMessage(FlexNetErrorCode errorCode)
        {
            // Some codes share wording. Both version-mismatch codes share one message and both
            // syntax codes share another, and NumberOfSimultaneousUsersAtMaximum and
            // NumberOfLicensedCheckoutsAlreadyCheckedOut return the same string.
            switch (errorCode)
            {
                case FlexNetErrorCode.SpecifiedLicenseDaemonIsDown:
                    return "Your floating license manager is running, but the Daldarix daemon is not.";

                case FlexNetErrorCode.LicenseLocationNotSpecified:
                    return "The license has not been installed properly.";

                case FlexNetErrorCode.RequestToLicenseServerTimedOut:
                    return "Your floating license manager is not responding, or its address is specified incorrectly.";
                    
                case FlexNetErrorCode.NumberOfSimultaneousUsersAtMaximum:
                    return "The number of simultaneous users allowed is currently at maximum.";

                case FlexNetErrorCode.FeatureExpired:
                    return "Your license has expired.";

                case FlexNetErrorCode.FeatureStartDateInFuture:
                    return "Your license specifies a date range in the future.";

                case FlexNetErrorCode.FeatureVendorDaemonVersionMismatch:
                case FlexNetErrorCode.LicenseBadVersionAndVendorDaemonVersionMismatch:
                    return "Your license supports another version of this software.";

                case FlexNetErrorCode.CannotConnectToLicenseDaemon:
                    return "Could not connect to floating license server.";

                case FlexNetErrorCode.LicenseHasAlreadyBeenCheckedInOrFreed:
                    return "Invalid license key.";

                case FlexNetErrorCode.LicenseFeatureNotSupported:
                    return "Requested feature not supported by license.";

                case FlexNetErrorCode.NumberOfLicensedCheckoutsAlreadyCheckedOut:
                    return "The number of simultaneous users allowed is currently at maximum.";

                case FlexNetErrorCode.BadSyntaxInLicenseFileKeyword:
                case FlexNetErrorCode.LicenseFileHasNoFeaturesDefined:
                    return "Invalid license content syntax.";

                case FlexNetErrorCode.FeatureNotFoundInAnyActiveLicenseFiles:
                    return "Could not locate license.";

                // Null marks "no specific message". Both callers test with string.IsNullOrEmpty,
                // so adding a case here changes both of their results.
                default:
                    return null;
            }
        }
    }
}
