using System;
using System.Globalization;
using System.Runtime.InteropServices;


namespace Daldarix.Common.Licensing.FlexNet
{
	/// <summary>
	/// Wrapper around the FlexNetLicenseFulfillmentInfo
	/// </summary>
	public class FlexNetLicenseFulfillmentInfo : IDisposable
	{

		#region Enums

		/// <summary>
		/// See flxActFulfillmentType in header file flx_common.h
		/// </summary>
		public enum FulfillmentType
		{
			/// <summary>
			/// No license type.
			/// </summary>
			None = -1,
			/// <summary>
			/// Unknown type of license.
			/// </summary>
			Unknown,
			/// <summary>
			/// License obtained as trial.
			/// </summary>
			Trial,
			/// <summary>
			/// License obtained using a short code.
			/// </summary>
			ShortCode,
			/// <summary>
			/// Emergency code type.
			/// </summary>
			Emergency,
			/// <summary>
			/// License obtained as Floating License from server web site.
			/// </summary>
			ServedActivation,
			/// <summary>
			/// License obtained as overdraft from a server.
			/// </summary>
			ServedOverdraftActivation,
			/// <summary>
			/// License obtained from FlexNet web site.
			/// </summary>
			PublisherActivation,
			/// <summary>
			/// License obtained as overdraft from the FlexNet web site.
			/// </summary>
			PublisherOverdraftActivation
		};

		#endregion

		#region Data Members

		/// <summary>
		/// Points into a product specification owned by the FlexNetSystemLicenseInfo that created
		/// this wrapper. It is never freed here, so it is only valid while that owner is
		/// undisposed.
		/// </summary>
		private IntPtr productLicenseSpecification;

		#endregion

		#region Construction

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="flxActProdLicSpc">A native FlexNet product license specification</param>
		internal unsafe FlexNetLicenseFulfillmentInfo(flxActProdLicSpc* flxActProdLicSpc)
		{
			// Kept as an IntPtr so the field needs no unsafe context; each accessor casts it back
			// to the native pointer type.
			IntPtr productLicenseSpecification = new IntPtr(flxActProdLicSpc);
			this.productLicenseSpecification = productLicenseSpecification;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets activation identification number associated with the license.
		/// </summary>
		/// <returns>Unique identification number for the activation</returns>
		public unsafe String GetActivationId()
		{
			return FlexNetUtility.ToDotNetString(FlexNetLibrary.flxActCommonProdLicSpcEntitlementIdGet((flxActProdLicSpc*)productLicenseSpecification.ToPointer()));
		}

		/// <summary>
		/// Gets fulfillment number associated with the license.
		/// </summary>
		/// <returns>Unique identification number for the fulfillment</returns>
		public unsafe String GetFulfillmentId()
		{
			return FlexNetUtility.ToDotNetString(FlexNetLibrary.flxActCommonProdLicSpcFulfillmentIdGet((flxActProdLicSpc*)productLicenseSpecification.ToPointer()));
		}
		
		/// <summary>
		/// Gets the expiration date for the fulfillment
		/// </summary>
		/// <returns>DateTime when fulfillment expires, or null if permanent</returns>
		public unsafe DateTime? GetExpirationDate()
		{
			// Get the expiration date string from the system
			String expirationDate = FlexNetUtility.ToDotNetString(FlexNetLibrary.flxActCommonProdLicSpcExpDateGet((flxActProdLicSpc*)productLicenseSpecification.ToPointer()));

			// Convert it to a DateTime object and return it
			if (!String.IsNullOrEmpty(expirationDate) && !expirationDate.Equals("permanent"))
			{
				// Invariant culture makes parsing independent of the machine's regional settings.
				// A string that DateTime.Parse cannot read throws FormatException.
				return DateTime.Parse(expirationDate, CultureInfo.InvariantCulture.DateTimeFormat);
			}
			else
			{
				// A null, empty or "permanent" expiry string means no expiry and is reported as
				// null.
				return null;
			}
		}

		/// <summary>
		/// Gets identification number associated with fulfillment product license fulfillment.
		/// </summary>
		/// <returns>Unique identification number for the activated product license fulfillment</returns>
		public unsafe String GetProductId()
		{
			return FlexNetUtility.ToDotNetString(FlexNetLibrary.flxActCommonProdLicSpcProductIdGet((flxActProdLicSpc*)productLicenseSpecification.ToPointer()));
		}

		/// <summary>
		/// Gets identification number associated with the suite.
		/// </summary>
		/// <returns>Unique identification number for the suite</returns>
		public unsafe String GetSuiteId()
		{
			return FlexNetUtility.ToDotNetString(FlexNetLibrary.flxActCommonProdLicSpcSuiteIdGet((flxActProdLicSpc*)productLicenseSpecification.ToPointer()));
		}

		/// <summary>
		/// Gets the feature lines.
		/// </summary>
		/// <returns>FeatureLines</returns>
		public unsafe String GetFeatureLines()
		{
			return FlexNetUtility.ToDotNetString(FlexNetLibrary.flxActCommonProdLicSpcFeatureLineGet((flxActProdLicSpc*)productLicenseSpecification.ToPointer()));
		}

		/// <summary>
		/// Gets fulfillment type.
		/// </summary>
		/// <returns>Fulfillment type</returns>
		public unsafe FlexNetLicenseFulfillmentInfo.FulfillmentType GetFulfillmentType()
		{
			// The native value is cast without checking. A value outside the declared members
			// still converts, to an unnamed FulfillmentType.
			return (FlexNetLicenseFulfillmentInfo.FulfillmentType) FlexNetLibrary.flxActCommonProdLicSpcFulfillmentTypeGet((flxActProdLicSpc*)productLicenseSpecification.ToPointer());
		}

		/// <summary>
		/// Gets the Native object's handle
		/// </summary>
		/// <returns>Native object's handle</returns>
		public unsafe flxActProdLicSpc* GetFlexNetHandle()
		{
			// The returned pointer is borrowed from the owning system license info and must not be
			// deleted by the caller.
			return (flxActProdLicSpc*)productLicenseSpecification.ToPointer();
		}

		#endregion

		#region Disposal

		/// <summary>
		/// Dispose this object's native resources
		/// </summary>
		/// <param name="disposing">Indicates whether we are disposing of the object or this is finalization</param>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Nothing is released on either path because the product specification belongs to the
			// system license info.
			if (disposing)
			{
				// It is not our product license spec, do not dispose of it.
			}
			else
			{
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Dispose our Native object
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
