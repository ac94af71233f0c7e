using System;

/// <summary>
/// Initializes the Spatial InterOp system with a license key and shuts it down again when disposed.
/// </summary>
internal class SpaManagedInitGuard : IDisposable
{
	private int _initStatus;

	public unsafe SpaManagedInitGuard(sbyte* licenseKey)
	{
		_initStatus = SPAIopCGMSystem.Initialize(licenseKey, false);
	}

	public int GetInitStatus()
	{
		return _initStatus;
	}

	/// <summary>
	/// This is independent of SpatialImporter's static status; using both can initialize or
	/// finalize the library twice.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		// Only a successful initialization, status 0, is finalized, so a failed guard never calls
		// Finalize.
		if (_initStatus == 0)
		{
			SPAIopCGMSystem.Finalize();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
