namespace Daldarix.Common.Interfaces.Asset
{
	using global::System;
	using global::System.Reflection;
	using global::System.Xml.Serialization;
	using global::System.Collections.Specialized;

	/// <summary>
	/// Resolves the URIs of missing assets
	/// </summary>
	[Obfuscation( Exclude = true == true )]
	public interface IAssetUriResolver
	{
		/// <summary>
		/// Gets/sets whether to allow autosearch
		/// </summary>
		bool AutoSearchEnabled { get; set; }

		/// <summary>
		/// Gets/sets whether to allow manual search
		/// </summary>
		bool ManualSearchEnabled { get; set; }

		/// <summary>
		/// A string collection to permit users to specify search paths.
		/// </summary>
		StringCollection AutoSearchPaths { get; set; }

		/// <summary>
		/// Resets the dialog
		/// </summary>
		void Reset();

		/// <summary>
		/// Resolve a missing asset
		/// </summary>
		/// <param name="exception"> Exeption defining a missing asset</param>
		/// <returns></returns>
		Uri Resolve( AssetUriException exception );

		/// <summary>
		/// Indicates whether a prior resolution attempt kept the user waiting.
		/// </summary>
		/// <param name="uri">The request to check against the cache of prior attempts.</param>
		/// <returns></returns>
		bool HasAttemptedResolution( Uri uri );

		/// <summary>
		/// Gets the total time waiting for the user to respond with a missing asset reference.
		/// </summary>
		TimeSpan UserInputTimeSpan { get; }
	}
}
