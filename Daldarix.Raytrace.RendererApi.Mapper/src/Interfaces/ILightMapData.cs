namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Maintains the data mappings between DataModels-World and Api-World.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface ILightMapData : INodeMapData
	{
		/// <summary>
		/// Provides the <see cref="ILightDataModel"/> associated with this MapData.
		/// </summary>
		ILightDataModel LightDataModel { get; }

		/// <summary>
		/// Given an api reference and a new datamodel, creates all appropriate resources and 
		/// and builds the mappings.
		/// </summary>
		/// <param name="light">the new data model</param>
		/// <param name="instanceContainer">the container this belongs to if any</param>
		/// <param name="transaction">Provides a interactive update</param>
		void CreateData(ILightDataModel light, IBaseDataModel instanceContainer, ITransactionApi transaction);

		/// <summary>
		/// Call this method only from MapData to update the active state. 
		/// </summary>
		void UpdateActive();

		/// <summary>
		/// Call this method only from MapData to update the shader associated with the given light. 
		/// </summary>
		/// <param name="trans">The transaction for live interactivity</param>
		void UpdateShader(ITransactionApi trans);

		/// <summary>
		/// Call this method only from MapData to update the location of this light.
		/// </summary>
		/// <param name="trans">The transaction for live interactivity</param>
		void UpdateLocation(ITransactionApi trans);
    
		/// <summary>
		/// Rebuilds the contents of this light if required
		/// </summary>
		/// <param name="trans">Provides interactivity subtransaction</param>
		void DoRebuildLight(ITransactionApi trans);
	}
}
