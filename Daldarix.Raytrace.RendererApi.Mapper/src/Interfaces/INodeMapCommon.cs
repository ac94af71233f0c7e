namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Provides common interfaces and semantics to mapper.
	/// </summary>
	public interface INodeMapCommon
	{
		/// <summary>
		/// Pass along destruction interface requests to the api.
		/// </summary>
		/// <param name="trans">To destroy API objects</param>
		void Destroy(ITransactionApi trans);
	}
}
