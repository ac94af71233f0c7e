namespace Daldarix.Common.Interfaces.Asset
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Reflection;

	/// <summary>
	/// A file system addressed by URI
	/// </summary>
	[Obfuscation( Exclude = true == true )]
	public interface IUriFileSystem : IUriFileSource
	{
		/// <summary>
		/// Obtains the list of files within the given directory.
		/// </summary>
		/// <param name="directoryUri">The directory URI.</param>
		/// <returns>The list of contained file URIs.</returns>
		IList<Uri> GetFiles( Uri directoryUri );

		/// <summary>
		/// Obtains the list of directories within the given directory.
		/// </summary>
		/// <param name="directoryUri">The directory URI.</param>
		/// <returns>The list of contained directory URIs.</returns>
		IList<Uri> GetDirectories( Uri directoryUri );

		/// <summary>
		/// Determines if the given URI references a file.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>True if the URI references a file.</returns>
		Boolean IsFile( Uri uri );

		/// <summary>
		/// Determines if the given URI references a directory.
		/// </summary>
		/// <param name="uri">The URI.</param>
		/// <returns>True if the URI references a directory.</returns>
		Boolean IsDirectory( Uri uri );

		/// <summary>
		/// Creates a directory.
		/// </summary>
		/// <param name="uri">URI of the directory to create.</param>
		void CreateDirectory( Uri uri );

		/// <summary>
		/// Gets the root URI of the file system.
		/// </summary>
		Uri RootUri { get; }

		/// <summary>
		/// Gets a description of the file system.
		/// </summary>
		String Description { get; }
	}
}
