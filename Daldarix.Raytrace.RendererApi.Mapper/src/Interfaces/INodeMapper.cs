namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	/// <summary>
	/// A mapper of document nodes into the api, capable of starting, stopping and destruction.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INodeMapper : INodeMapCommon
	{
		/// <summary>
		/// Property to query if the mapper is actively mapping attribute values.
		/// </summary>
		bool IsMapping { get; }

		/// <summary>
		/// Start the mapping process.
		/// </summary>
		void StartMapping();

		/// <summary>
		/// Stop the mapping process.
		/// </summary>
		void CeaseMapping();
	}
}
