using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Licensing.LicensingCore;


namespace Daldarix.Common.Licensing.FlexNet
{
	/// <summary>
	/// Licensing object backed by a FlexNet Embedded Server.
	/// </summary>
	public class FlexNetLicense : License, IDisposable
	{
		#region Data Fields

		/// <summary>
		/// Null when the license is built directly by FlexNetLicenseObject, in which case Dispose
		/// releases nothing.
		/// </summary>
		private FlexNetLicenseProvider licenseProvider;

		private ILicenseInfo licenseInfo;

		#endregion

		#region Construction

		/// <summary>
		/// @see License::License()
		/// </summary>
		public FlexNetLicense(FlexNetLicenseProvider licenseProvider)
		{
			this.licenseProvider = licenseProvider;
			this.licenseInfo = new LicenseInfo();
		}
		#endregion

		#region Disposal

		/// <summary>
		/// @see License::Dispose()
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// While it is illegal to call Dispose() more than once, we're
			// deviating from MS guidelines here because our license client
			// will dispose of a license after *each* call to the licensing
			// system (while the system itself has cached the first result).
			// See below.

			if (disposing)
			{
				#region PRQA S 3000 DCL1
				if (licenseProvider != null)
				{
					// Each Dispose counts as one release. The provider checks features in only
					// after as many releases as GetLicense calls, so repeated Dispose on a cached
					// license is expected.
					licenseProvider.ReleaseLicense(this);
				}
				#endregion
			}
			else
			{
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// @see License::Dispose()
		/// </summary>
		public sealed override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		#endregion

		#region Properties
		
		/// <summary>
		/// The license information gathered for this license
		/// </summary>
		public virtual ILicenseInfo LicenseInfo
		{
			get
			{
				return licenseInfo;
			}
		}

		/// <summary>
		/// @see License::LicenseKey
		/// </summary>
		public override String LicenseKey
		{
			get
			{
				// Every instance reports the same key; it does not identify a particular license.
				return "FlexNet License";
			}	
		}

		#endregion
	}
}
