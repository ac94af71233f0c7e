namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Provides a bridge between Datamodels specific to this mapper 
	/// and mapping it to it's api counterpart.
	/// Adjusted to work with a Shaded set of light parameters.
	/// Essentially a Eng/Light rig pair of api objects.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface ILightMapUpdater : INodeMapUpdater
	{
		/// <summary>
		/// Provides the <see cref="ILightDataModel"/> associated with this mapper.
		/// </summary>
		ILightDataModel LightDataModel { get; }

		/// <summary>
		/// Initialize and actually kickoff the mapping interface.
		/// </summary>
		/// <param name="light">the light to map to</param>
		/// <param name="instanceContainer">the container this belongs to if any</param>
		/// <param name="transaction">the transaction to use</param>
		void Initialize(ILightDataModel light, IBaseDataModel instanceContainer, ITransactionApi transaction);
	}
}
