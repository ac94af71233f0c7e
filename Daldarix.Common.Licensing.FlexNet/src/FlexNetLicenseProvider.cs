using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Daldarix.Common.Interfaces.Licensing;


namespace Daldarix.Common.Licensing.FlexNet
{
	/// <summary>
	/// Licensing provider backed by a FlexNet Embedded Server.
	/// </summary>
	public class FlexNetLicenseProvider : LicenseProvider, IDisposable
	{
		#region Data Fields

		private License cachedLicense;

		private FlexNetJob job;

		/// <summary>
		/// Counts GetLicense calls since the last full release or failed checkout. ReleaseLicense
		/// checks features in only when this count drops back to zero.
		/// </summary>
		private Int32 licenseReferenceCount;

		/// <summary>
		/// Indicates whether the first granted license is cached and reused.
		/// </summary>
		public static Boolean CacheLicense = false;

		/// <summary>
		/// Indicates whether licensing failures are thrown as exceptions.
		/// </summary>
		public static Boolean ThrowExceptionsOnError = true;

		#endregion

		#region Construction

		/// <summary>
		/// Constructor
		/// </summary>
		public FlexNetLicenseProvider()
		{
			licenseReferenceCount = 0;

			FlexNetJobFactory.Initialize();
		}
		
		#endregion

		#region Disposal

		/// <summary>
		/// Shuts down the FlexNet job factory.
		/// </summary>
		/// <param name="disposing">Indicates whether we are disposing of the object or this is finalization</param>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				FlexNetJobFactory.Shutdown();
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
		
		#region Methods

		/// <summary>
		/// @see LicenseProvider::GetLicense()
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, Object instance, [MarshalAs(UnmanagedType.U1)] Boolean allowExceptions)
		{
			// Failures are thrown only when both the global switch and the caller allow it.
			allowExceptions = ThrowExceptionsOnError && allowExceptions;

			// Bookkeep the number of times we've been called
			licenseReferenceCount++;

			// If we're caching the license, return the cached license if we've already created one
			if (CacheLicense)
			{
				// The count has already been incremented here, so each cached return needs one
				// matching ReleaseLicense.
				License cachedLicense = this.cachedLicense;
				if (cachedLicense != null)
				{
					return cachedLicense;
				}
			}

			// Validate our consumer
			ILicenseFeatureSupportProvider licenseFeatureSupportProvider = instance as ILicenseFeatureSupportProvider;
			if (licenseFeatureSupportProvider == null)
			{
				// Thrown whatever allowExceptions says.
				throw new ApplicationException("Instance provided to FlexNetLicenseProvider::GetLicense() must implement ILicenseFeatureSupportProvider.");
			}

			// Create our FlexNet job
			job = FlexNetJobFactory.CreateJob();

			// Create our license
			FlexNetLicense license = new FlexNetLicense(this);

			// Walk the list of features and check them out
			Boolean licensePermissionGranted = PopulateLicenseInfo(job, license, licenseFeatureSupportProvider);

			// Handle our licensing result
			if (licensePermissionGranted)
			{
				// We are checked out, so cache and return our license if we need to
				cachedLicense = license;
			}
			else
			{
				// We weren't checked out, so reset our count and release our job
				licenseReferenceCount = 0;

				#region PRQA S 3000 DCL1
				// A failed checkout resets the count and frees the job, so no ReleaseLicense for
				// this attempt can reach check-in.
				if (job != null)
				{
					job.Dispose();
				}

				job = null;
				#endregion

				// Throw an exception if we've been told to
				if (allowExceptions)
				{
					// The throw leaves the loop on its first pass, so only the first feature's
					// recorded exception is raised. With an empty dictionary nothing is thrown.
					foreach (String featureName in licenseFeatureSupportProvider.SupportedLicenseFeatureNamesToMaxCheckoutCountDictionary.Keys)
					{
						throw license.LicenseInfo.GetFeaturePermissionInfo(featureName).Exception;
					}
				}
			}

			// When exceptions are suppressed, a refused license is still returned; the per-feature
			// exceptions are in its LicenseInfo.
			return license;
		}

		/// <summary>
		/// Release the license. Releases internal job once released as many times as GetLicense() was called.
		/// </summary>
		/// <param name="licenseToRelease">The license to release.</param>
		public void ReleaseLicense(License licenseToRelease)
		{
			// Only release if caching
			if (CacheLicense)
			{
				// Make sure we've got the right license
				if (cachedLicense != licenseToRelease)
				{
					throw new ApplicationException("Attempted to release unknown license.");
				}

				// If we aren't referenced at least once, then crap
				Int32 referenceCount = licenseReferenceCount;
				// Stops a license from being released more times than GetLicense was called.
				if (referenceCount == 0)
				{
					throw new ApplicationException("Attempted to release released license.");
				}

				// If we don't have a job, then crap
				if (job == null)
				{
					throw new ApplicationException("Attempted to release with no available FlexNetJob.");
				}

				// Decrement the reference count
				Int32 newReferenceCount = --licenseReferenceCount;

				// If this was the last reference, release the license
				if (newReferenceCount == 0)
				{
					// Cleared before check-in so the next GetLicense checks out afresh instead of
					// returning this license.
					cachedLicense = null;

					// Makes one Checkin call per registered feature name, however many times that
					// feature was checked out.
					foreach (String featureName in ((FlexNetLicense)licenseToRelease).LicenseInfo.GetRegisteredFeatureNames())
					{
						// Release this feature
						job.Checkin(featureName);
					}

					// Dump our job
					#region PRQA S 3000 DCL1
					if (job != null)
					{
						job.Dispose();
					}

					job = null;
					#endregion
				}
			}
		}

		/// <summary>
		/// Populate license information based on the known feature license information
		/// </summary>
		/// <param name="job">The FlexNet job used to check out the features</param>
		/// <param name="license">The license to populate</param>
		/// <param name="licenseFeatureSupportProvider">The provider of the features to check out</param>
		/// <returns>True if the license has been used successfully, false otherwise</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public static Boolean PopulateLicenseInfo(FlexNetJob job, License license, ILicenseFeatureSupportProvider licenseFeatureSupportProvider)
		{
			// Passed by reference to every Checkout, so a value set for one feature carries over
			// to the features after it.
			Boolean errorFlag = false;

			FlexNetLicense flexNetLicense = license as FlexNetLicense;

			// Reset for each feature, so each registration gets only that feature's expiry. It
			// stays at DateTime.MinValue if Checkout never sets it.
			DateTime expirationDate = new DateTime();

			Boolean licensePermissionGranted;

			licensePermissionGranted = false;

			// Only the first feature decides whether permission is granted
			Boolean isFirstFeature = true;

			Int32 totalCheckoutCount = 0;
			
			// Walk the list of features and check them out
			foreach (String featureName in licenseFeatureSupportProvider.SupportedLicenseFeatureNamesToMaxCheckoutCountDictionary.Keys)
			{
				Int32 checkoutCount = 0;
				
				expirationDate = new DateTime();

				FlexNetErrorCode errorCode = FlexNetErrorCode.None;

				// Free licenses are handled specially (there is no FlexNet license to verify)
				Int32 maxCheckoutCount = licenseFeatureSupportProvider.SupportedLicenseFeatureNamesToMaxCheckoutCountDictionary[featureName];

				// A zero maximum marks a free feature. It is skipped with nothing registered and
				// leaves isFirstFeature true, so the next feature decides permission.
				if (maxCheckoutCount == 0)
				{
					continue;
				}

					// Makes up to maxCheckoutCount checkouts and stops at the first error. For
					// example, a maximum of 3 with an error on the third gives checkoutCount 2 and
					// no exception.
					for (Int32 checkoutIteration = 0; checkoutIteration < maxCheckoutCount; ++checkoutIteration)
					{
						errorCode = job.Checkout(featureName, licenseFeatureSupportProvider.LicenseVersion, ref errorFlag, ref expirationDate);

						if (errorCode != FlexNetErrorCode.None)
						{
							break;
						}

						++checkoutCount;
						++totalCheckoutCount;

						// Only a checkout of the deciding feature can set the result, and once set
						// it stays true. If the first feature fails and the second succeeds, the
						// result is false.
						licensePermissionGranted = isFirstFeature || licensePermissionGranted;
					}

				// An exception is recorded only when no checkout succeeded; a partial success
				// registers normally.
				if (checkoutCount == 0)
				{
					// Create exception information
					FlexNetException exception = new FlexNetException(errorCode);

					// Assumes license is a FlexNetLicense; otherwise flexNetLicense is null here.
					exception.LicenseInfo = flexNetLicense.LicenseInfo;
					exception.FeatureName = featureName;

					flexNetLicense.LicenseInfo.RegisterFeatureException(featureName, licenseFeatureSupportProvider.LicenseVersion, exception);

					isFirstFeature = false;
					continue;
				}

				// Assume that we are permissible
				if (checkoutCount > 0)
				{
				// Attempt to get the activation id.  The FlexNet API doesn't allow checkout of a trial license along with
				// a served license so we just check the ID.  A Float license is acquired from a license server,
				// so we don't have an activation id in this situation either.
				FlexNetSystemLicenseInfo systemLicenseInfo = FlexNetActivationLibrary.GetSystemLicenseInfo();
				String activationId = String.Empty;
				Boolean isTrial = false;
				
				// progressively search until we get something back
				for (Int32 fulfillmentIndex = 0; fulfillmentIndex < systemLicenseInfo.GetFulfillmentCount(); ++fulfillmentIndex)
				{
					FlexNetLicenseFulfillmentInfo fulfillmentInfo = systemLicenseInfo.GetFulfillmentInfo(fulfillmentIndex);
					if (fulfillmentInfo.GetFeatureLines().Contains(featureName))
					{
						activationId = fulfillmentInfo.GetActivationId();
						isTrial = fulfillmentInfo.GetFulfillmentType() == FlexNetLicenseFulfillmentInfo.FulfillmentType.Trial;
						break;
					}
				}

				#region Register feature permission info

				// Order matters: trial comes first, then an empty activation id means a floating
				// server, otherwise trusted storage with that id.
				if (isTrial)
				{
					flexNetLicense.LicenseInfo.RegisterTrialFeaturePermissionInfo(featureName, licenseFeatureSupportProvider.LicenseVersion, checkoutCount, expirationDate);
				}
				else if (String.IsNullOrEmpty(activationId))
				{
					flexNetLicense.LicenseInfo.RegisterFloatingLicenseServerFeaturePermissionInfo(featureName, licenseFeatureSupportProvider.LicenseVersion, checkoutCount, expirationDate);
				}
				else
				{
					flexNetLicense.LicenseInfo.RegisterTrustedStorageFeaturePermissionInfo(featureName, licenseFeatureSupportProvider.LicenseVersion, checkoutCount, expirationDate, activationId);
				}

				#endregion
				}

				// After the first non-free feature, later features can no longer grant permission.
				isFirstFeature = false;
			}
			
			return licensePermissionGranted;
		}
		#endregion
	}
}
