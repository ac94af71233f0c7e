/*
 * Wraps native FlexNet activation calls behind static methods. DeleteLicense, GetSystemLicenseInfo
 * and ActivateAsrLicense call Initialize when Module1.ax is false, then wrap Module1.aw in a
 * FlexNetSystemLicenseInfo and pass its handle to a flxActCommon function. A zero result from
 * these calls goes to ThrowExceptionForLastError. Shutdown undoes this work and sets Module1.ax
 * back to false. Two pure helpers sort fulfillment types into deletable and returnable ones.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Daldarix.Common.Licensing.FlexNet
{
    public partial class FlexNetActivationLibrary
    {
        /// <summary>
        /// Does nothing unless Module1.ax is true, so calling it twice is harmless. Module1.aw is
        /// closed before flxActCommonLibraryCleanup runs. Clearing ax afterwards makes the next
        /// DeleteLicense, GetSystemLicenseInfo or ActivateAsrLicense call run Initialize again.
        /// </summary>
        public static unsafe void Shutdown()
        {
            if (Module1.ax)
            {
                if (Module1.aw != null)
                {
                    Module1.flxActCommonHandleClose(Module1.aw);
                    // Nulling the handle after closing it means the null check above skips the
                    // close on any later pass.
                    Module1.aw = null;
                }
                Module1.flxActCommonLibraryCleanup();
                Module1.ax = false;
            }
        }

        /// <summary>
        /// Deletes the given license from the local license store.
        /// </summary>
        /// <param name="licenseFulfillmentInfo">The license fulfillment info.</param>
        public static unsafe void DeleteLicense(FlexNetLicenseFulfillmentInfo licenseFulfillmentInfo)
        {
            if (!Module1.ax) Initialize();

            // Only deletable licenses can be deleted

            switch (licenseFulfillmentInfo.GetFulfillmentType())
            {
                // These are the same three types that IsFulfillmentTypeDeletable accepts, and the
                // two lists must stay in step. Any other type, for example ServedActivation,
                // throws LicenseNotDeleteable before any native call is made.
                case FlexNetLicenseFulfillmentInfo.FulfillmentType.Trial:
                case FlexNetLicenseFulfillmentInfo.FulfillmentType.Emergency:
                case FlexNetLicenseFulfillmentInfo.FulfillmentType.ShortCode:
                    break;
                default:
                    throw new FlexNetException(FlexNetErrorCode.LicenseNotDeleteable);
            }

            if (!Module1.ax) Initialize();

            // Removes the fulfillment from the license space that the system handle refers to. A
            // result of zero is treated as failure and turned into an exception.
            uint deleted = Module1.flxActCommonLicSpcProductDelete(new FlexNetSystemLicenseInfo(Module1.aw).GetFlexNetHandle(), licenseFulfillmentInfo.GetFlexNetHandle());

            if (deleted == 0u) ThrowExceptionForLastError();
        }

        /// <summary>
        /// Repairs a previously activated license. Not supported yet.
        /// </summary>
        /// <param name="licenseFulfillmentInfo">The license fulfillment info.</param>
        /// <exception cref="System.NotImplementedException"></exception>
        public static void RepairLicense(FlexNetLicenseFulfillmentInfo licenseFulfillmentInfo)
        {
            throw new NotImplementedException("RepairLicense code has not been tested.");
        }

        /// <summary>
        /// Builds a new FlexNetSystemLicenseInfo around the same Module1.aw on every call.
        /// Initialize runs first if Module1.ax is false.
        /// </summary>
        public static unsafe FlexNetSystemLicenseInfo GetSystemLicenseInfo()
        {
            if (!Module1.ax) Initialize();

            return new FlexNetSystemLicenseInfo(Module1.aw);
        }

        /// <summary>
        /// Activates the ASR license.
        /// </summary>
        /// <param name="asrFilePath">The ASR file path.</param>
        public static unsafe void ActivateAsrLicense(string asrFilePath)
        {
            if (!Module1.ax) Initialize();

            FlexNetSystemLicenseInfo systemInfo = new FlexNetSystemLicenseInfo(Module1.aw);

            // ToCString puts an ANSI copy of the path on the unmanaged heap. The finally block
            // frees it even when the native call throws, and the result is checked only after the
            // memory is released.
            sbyte* asrStr = FlexNetUtility.ToCString(asrFilePath);

            uint activated;
            try
            {
                activated = Module1.flxActCommonLicSpcAddASRs(systemInfo.GetFlexNetHandle(), asrStr);
            }
            finally
            {
                Marshal.FreeHGlobal(new IntPtr(asrStr));
            }

            if (activated == 0u) ThrowExceptionForLastError();
        }

        /// <summary>
        /// Determines whether the specified fulfillment type is returnable.
        /// </summary>
        /// <param name="fulfillmentType">Type of the fulfillment.</param>
        /// <returns></returns>
        public static bool IsFulfillmentTypeReturnable(FlexNetLicenseFulfillmentInfo.FulfillmentType fulfillmentType)
        {
            // Only ServedActivation and PublisherActivation count as returnable. No type is in
            // both this list and the deletable list, so Trial, for example, is deletable but not
            // returnable.
            switch (fulfillmentType)
            {
                case FlexNetLicenseFulfillmentInfo.FulfillmentType.ServedActivation:
                case FlexNetLicenseFulfillmentInfo.FulfillmentType.PublisherActivation:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines whether the specified fulfillment type is deletable.
        /// </summary>
        /// <param name="fulfillmentType">Type of the fulfillment.</param>
        /// <returns></returns>
        public static bool IsFulfillmentTypeDeletable(FlexNetLicenseFulfillmentInfo.FulfillmentType fulfillmentType)
        {
            // Mirrors the type check in DeleteLicense, so this answers in advance whether that
            // method will throw LicenseNotDeleteable.
            switch (fulfillmentType)
            {
                case FlexNetLicenseFulfillmentInfo.FulfillmentType.Trial:
                case FlexNetLicenseFulfillmentInfo.FulfillmentType.Emergency:
                case FlexNetLicenseFulfillmentInfo.FulfillmentType.ShortCode:
                    return true;
                default:
                    return false;
            }
        }
    }
}
