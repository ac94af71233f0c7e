namespace Daldarix.Common.Interfaces.Asset
{
using global::System;
using global::System.IO;
using global::System.Collections.Generic;

	/// <summary>
	/// A source of files addressed by URI
	/// </summary>
	public interface IUriFileSource
	{
		/// <summary>
		/// Gets the supported schemes.
		/// </summary>
		/// <returns>The schemes this file system can support.</returns>
		IList<String> GetSupportedSchemes();

		/// <summary>
		/// Determines if the given URI is supported by this instance.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>True if the given URI is supported by this instance.</returns>
		Boolean CanProvideStream( Uri uri );

		/// <summary>
		/// Gets an IStreamProvider that can provide access to the contents of the given URI.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <param name="fileMode">File mode.</param>
		/// <param name="fileAccess">File access.</param>
		/// <returns>A stream.</returns>
		IStreamProvider GetStreamProvider( Uri uri, FileMode fileMode, FileAccess fileAccess );

		/// <summary>
		/// Determines if the given URI is supported by this instance.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>True if the given URI is supported by this instance.</returns>
		Boolean CanProvideFilePath( Uri uri );

		/// <summary>
		/// Gets the file identified by the given URI as a local file, not an embedded resource in an archive.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>The file path of the given URI.</returns>
		String GetFilePath( Uri uri );

		/// <summary>
		/// Determines if the given URI exists.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>True if the given URI exists.</returns>
		Boolean Exists( Uri uri );

		/// <summary>
		/// Gives the creation date time associated with the given URI.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>The creation date time.</returns>
		DateTime GetCreationDateTime( Uri uri );

		/// <summary>
		/// Gives the modified date time associated with the given URI.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>The modified date time.</returns>
		DateTime GetLastModificationDateTime( Uri uri );
	}
}
