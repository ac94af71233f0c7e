namespace Daldarix.Common.Interfaces.Asset
{
	using global::System.IO;

	/// <summary>
	/// Wraps an abstract stream object.
	/// </summary>
	public interface IStreamProvider
	{
		/// <summary>
		/// Gets a new stream.
		/// </summary>
		/// <returns></returns>
		Stream OpenStream();
	}
}
