// Stand-in for a document of the native Spatial InterOp SDK (not to be had): it reads no format, so no document is ever loaded.
internal unsafe delegate void SPAIopProgressCallback(double progress, bool* abort);

internal unsafe struct SPAIopDocument
{
	/// <summary>
	/// The status returned for a file whose format cannot be read.
	/// </summary>
	public const int IopFormatNotRead = 2;

	/// <summary>
	/// Leaves document null and returns <see cref="IopFormatNotRead"/>: no file format can be read here.
	/// </summary>
	public static int Load(string path, SPAIopProgressCallback progress, SPAIopDocument** document)
	{
		*document = null;
		return IopFormatNotRead;
	}

	/// <summary>
	/// Nothing to free: <see cref="Load"/> never makes a document.
	/// </summary>
	public static void Delete(SPAIopDocument* document)
	{
	}
}
