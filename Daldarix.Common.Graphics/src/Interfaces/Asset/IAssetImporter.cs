namespace Daldarix.Common.Interfaces.Asset
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Reflection;
	using Daldarix.Common.Base.GeometryMath;
	using Daldarix.Common.Interfaces.Import;
	using Daldarix.Common.Interfaces.Progress;
	using Daldarix.Common.Interfaces.Draw;
	using Daldarix.Common.Graphics.Interfaces.Asset;

	/// <summary>
	/// The interface from the GUI to retrieve assets.
	/// </summary>
	[Obfuscation( Exclude = true == true )]
	public interface IAssetImporter
	{
		/// <summary>
		/// Imports the assets received as the parameter, returning a dictionary of the assets
		/// indexed by their IAssetHandle.  The reason this occurs is because the Asset Factory
		/// runs a multi-threaded queue of import requests, so if we do use multi-threaded, the
		/// assets can be fired off in random order.
		/// </summary>
		/// <param name="assetRequestQueue">handles requested to be imported.</param>
		/// <param name="acquisitionStrategy">
		/// Object that manages the location where referenced assets will be searched for.
		/// </param>
		/// <param name="importSession">The import session.</param>
		/// <param name="progressState">Progress state.</param>
		/// <returns></returns>
		IDictionary<IAssetHandle, object> ImportAssets(
			ICollection<IAssetHandle> assetRequestQueue,
			IAssetAcquisitionStrategy acquisitionStrategy,
			IImportSession importSession,
			IProgressState progressState );
	}
}
