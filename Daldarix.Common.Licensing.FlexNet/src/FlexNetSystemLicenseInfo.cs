using System;
using System.Runtime.InteropServices;


namespace Daldarix.Common.Licensing.FlexNet
{
	/// <summary>
	/// Wrapper around the FlexNetSystemLicenseInfo
	/// </summary>
	public class FlexNetSystemLicenseInfo : IDisposable
	{
		#region Data Fields

		/// <summary>
		/// Owned native license specification. Dispose(true) deletes it and then sets it to
		/// IntPtr.Zero.
		/// </summary>
		private IntPtr systemLicenseSpecification;

		#endregion

		#region Disposal

		/// <summary>
		/// Dispose native resources
		/// </summary>
		/// <param name="disposing">Indicates whether we are disposing of the object or this is finalization</param>
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// Release the native license specification
				if (systemLicenseSpecification != IntPtr.Zero)
				{
					FlexNetLibrary.flxActCommonLicSpcDelete((flxActLicSpc*)systemLicenseSpecification.ToPointer());
					// Zeroing after the delete makes a second Dispose skip the native delete.
					systemLicenseSpecification = IntPtr.Zero;
				}
			}
			else
			{
				// Suppress Finalization of base class
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Force dispose of any unmanaged resources by calling the virtual Dispose(bool)
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Get the number of fulfillments in this activated product.
		/// Activated products are unique on number, type and/or machine linking if any.
		/// </summary>
		/// <returns>Number of fulfillments in the information associated with the wrapped product license specification</returns>
		/// <remarks>Each fulfillment index associated with the unique product license will be unique, but can (will?) be reused for other activated products</remarks>
		public unsafe Int32 GetFulfillmentCount()
		{
			// The native count is cast to Int32. Valid indices for GetFulfillmentInfo are 0 to
			// count - 1.
			return (Int32) FlexNetLibrary.flxActCommonLicSpcGetNumberProducts((flxActLicSpc*)systemLicenseSpecification.ToPointer());
		}

		/// <summary>
		/// Get the specification for a fulfillment
		/// </summary>
		/// <param name="fulfillmentIndex">The index associated with this licensing specification</param>
		/// <returns>An object associated with the license specification identified by its index</returns>
		/// <remarks>Each fulfillment index associated with the unique product license will be unique, but can (will?) be reused for other activated products</remarks>
		public unsafe FlexNetLicenseFulfillmentInfo GetFulfillmentInfo(Int32 fulfillmentIndex)
		{
			// The index is cast to UInt32, so a negative index wraps to a large unsigned value.
			flxActProdLicSpc* productLicenseSpecification = FlexNetLibrary.flxActCommonLicSpcGet((flxActLicSpc*)systemLicenseSpecification.ToPointer(), (UInt32) fulfillmentIndex);

			if (productLicenseSpecification == null)
			{
				// A null from the native lookup becomes an exception rather than a wrapper around
				// a null pointer.
				throw new FlexNetException(FlexNetErrorCode.UnableToObtainFulfillmentInfo);
			}

			// The wrapper borrows a pointer held inside this object's specification, so it must
			// not be used after this object is disposed.
			return new FlexNetLicenseFulfillmentInfo(productLicenseSpecification);
		}

		/// <summary>
		/// Get the Native object's handle
		/// </summary>
		/// <returns>Native object's handle</returns>
		public unsafe flxActLicSpc* GetFlexNetHandle()
		{
			return (flxActLicSpc*)systemLicenseSpecification.ToPointer();
		}

		#endregion
	}
}
