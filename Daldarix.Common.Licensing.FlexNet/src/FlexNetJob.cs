using System;
using System.Runtime.InteropServices;


namespace Daldarix.Common.Licensing.FlexNet
{
	/// <summary>
	/// Wraps native FlexNet lm_job object.
	/// </summary>
	public class FlexNetJob : IDisposable
	{
		#region Properties

		#endregion

		#region Data Fields

		/// <summary>
		/// Set to null once lc_free_job has run. Every entry point checks for null and throws
		/// ObjectDisposedException.
		/// </summary>
		private unsafe lm_handle* flexNetJobHandle;

		#endregion

		#region Construction

		internal unsafe FlexNetJob(lm_handle* jobHandle)
		{
			flexNetJobHandle = jobHandle;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Call FlexNet's lc_free_job() on the lm_handle
		/// </summary>
		private unsafe void Free()
		{
			lm_handle* jobHandle = flexNetJobHandle;

			if (jobHandle == null)
			{
				throw new ObjectDisposedException("FlexNetJob");
			}
			
			FlexNetLibrary.lc_free_job(jobHandle);
			flexNetJobHandle = null;
		}

		/// <summary>
		/// Call FlexNet's lc_checkin() on the lm_job
		/// </summary>
		/// <param name="featureName">The FlexNet feature being checked in</param>
		public unsafe void Checkin(String featureName)
		{
			if (flexNetJobHandle == null)
			{
				throw new ObjectDisposedException("FlexNetJob");
			}

			sbyte* UnmanagedFeatureName = FlexNetUtility.ToCString(featureName);
			// Check-in needs a live job handle; the feature name is converted to a C string first.
			FlexNetLibrary.lc_checkin(flexNetJobHandle, UnmanagedFeatureName, 0);
		}

		#endregion

		#region Disposal

		/// <summary>
		/// Dispose FlexNet job.
		/// </summary>
		/// <param name="disposing">Indicates whether we are disposing of the object or this is finalization</param>
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			lm_handle* jobHandle = flexNetJobHandle;

			if (disposing)
			{
				if (jobHandle == null)
				{
					// A second Dispose throws instead of doing nothing. Callers must drop their
					// reference after disposing, as ReleaseLicense does.
					throw new ObjectDisposedException("FlexNetJob");
				}

				FlexNetLibrary.lc_free_job(jobHandle);

				// Cleared after the free so later calls report the job as disposed.
				flexNetJobHandle = null;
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
	}
}
