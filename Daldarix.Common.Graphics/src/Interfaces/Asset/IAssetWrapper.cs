namespace Daldarix.Common.Interfaces.Asset
{
	using global::System;
	using Daldarix.Common.Base.Types;

	/// <summary>
	/// Store a link to an asset.
	/// </summary>
	public interface IAssetWrapper : IDisposable
	{
		/// <summary>
		/// This event is fired when the underlying asset gets updated to show the
		/// underlying content type it was using has changed.  It should be fired by the
		/// asset wrapper whenever the underlying asset has been assigned.
		/// </summary>
		event EventHandler AssetUpdated;

		/// <summary>
		/// This event is fired when the underlying asset has been disposed because none
		/// of the users are using it anymore.  It should be fired by the asset wrapper whenever
		/// the underlying asset has been removed and should no longer be accessed.  This event is
		/// used to help make sure if an asset wrapper is cached, the cache's asset wrapper
		/// accessor returns null now that its content has been destroyed.
		/// </summary>
		event EventHandler AssetDisposed;

		/// <summary>
		/// The asset's GUID
		/// </summary>
		Guid Guid { get; }
	}
}
