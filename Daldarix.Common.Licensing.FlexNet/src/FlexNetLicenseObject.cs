/*
 * Builds a FlexNetLicense for a set of feature names, each mapped to a maximum checkout count, and
 * holds it until disposal. The license comes one of two ways. One way goes through the .NET
 * LicenseManager, which calls the FlexNetLicenseProvider named in the attribute. The other creates
 * a job directly, populates the license, then disposes the job. Disposing this object disposes the
 * license it holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Daldarix.Common.Interfaces.Licensing;


namespace Daldarix.Common.Licensing.FlexNet
{
	/// <summary>
	/// Object that obtains a FlexNet license for a set of features.
	/// </summary>
    [LicenseProviderAttribute(typeof(FlexNetLicenseProvider))]
    public class FlexNetLicenseObject : IDisposable
    {
		#region Data Fields

		private FlexNetLicense license;

		#endregion

		#region Construction

		/// <summary>
		/// Constructor
		/// </summary>
		public FlexNetLicenseObject([MarshalAs(UnmanagedType.U1)] Boolean useDotNetLicenseManager, float licenseVersion, IDictionary<String,Int32> supportedLicenseFeatureNamesToMaxCheckoutCountDictionary)
		{
            // Both paths read the version and feature dictionary through this object;
            // FlexNetLicenseProvider.GetLicense throws unless its instance argument implements
            // ILicenseFeatureSupportProvider.
            LicenseFeatureSupportProvider licenseFeatureSupportProvider = new LicenseFeatureSupportProvider(licenseVersion, supportedLicenseFeatureNamesToMaxCheckoutCountDictionary);

            if (useDotNetLicenseManager)
            {
                // The "as" cast leaves the field null if the manager returns a license of another
                // type; with CacheLicense set, the provider may return its shared cached license.
                this.license = LicenseManager.Validate(typeof(FlexNetLicenseObject), licenseFeatureSupportProvider) as FlexNetLicense;
            }
            else
            {
                // Create a license to return
                this.license = new FlexNetLicense(null);

                FlexNetJob job = FlexNetJobFactory.CreateJob();
                try
                {
                    // The first feature with a nonzero count decides the result: for
                    // {"A":0,"B":2,"C":1}, A is skipped and the result is true only if B checks
                    // out at least once.
                    if (!FlexNetLicenseProvider.PopulateLicenseInfo(job, license, licenseFeatureSupportProvider))
                    {
                        throw new FlexNetException(FlexNetErrorCode.BaseLicenseFeatureNotValid);
                    }
				}
                finally
                {
                    if (job != null)
                    {
                        job.Dispose();
                    }
                }
            }
        }

        #endregion

		#region Properties
		
		/// <summary>
		/// The license obtained for this object
		/// </summary>
        public virtual FlexNetLicense License
        {
            get
            {
				return license;
            }
        }
        
		#endregion
        
		#region Disposal
        
		/// <summary>
		/// Dispose the obtained license.
		/// </summary>
		/// <param name="disposing">Indicates whether we are disposing of the object or this is finalization</param>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
		{
			if (disposing)
			{
				#region PRQA S 3000 DCL1
				if (license != null)
				{
					// A provider-backed license decrements the provider's reference count here
					// and, at zero with caching on, checks its features back in.
					license.Dispose();
					license = null;
				}
				#endregion
				GC.SuppressFinalize(this);
			}
			else
			{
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
		
		#region Nested Types

		private class LicenseFeatureSupportProvider : Common.Interfaces.Licensing.ILicenseFeatureSupportProvider
		{
			private float licenseVersion;

			private IDictionary<String,Int32> supportedLicenseFeatureNamesToMaxCheckoutCountDictionary;

			public LicenseFeatureSupportProvider(float licenseVersion, IDictionary<String,Int32> supportedLicenseFeatureNamesToMaxCheckoutCountDictionary)
			{
				this.licenseVersion = licenseVersion;
				this.supportedLicenseFeatureNamesToMaxCheckoutCountDictionary = supportedLicenseFeatureNamesToMaxCheckoutCountDictionary;
			}
			
			public virtual IDictionary<String,Int32> SupportedLicenseFeatureNamesToMaxCheckoutCountDictionary
			{
				get
				{
					return supportedLicenseFeatureNamesToMaxCheckoutCountDictionary;
				}
			}
			
			public virtual float LicenseVersion
			{
				get
				{
					return licenseVersion;
				}
			}
		}
		#endregion
	}
}
