namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// For mapping between IPositionableDataModel and Api counterpart. In Cameras collection.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface ITransformMapUpdater : INodeMapUpdater
	{
		/// <summary>
		/// Initialize and actually kickoff the mapping interface.
		/// </summary>
		/// <param name="posDataModel">the datamodel we are mapping to api equivalent of.</param>
		/// <param name="instanceContainer">the container to instance this mapupdater within as per light rule.</param>
		/// <param name="trans">the transaction to use</param>
		void Initialize(IPositionableDataModel posDataModel, IBaseDataModel instanceContainer, ITransactionApi trans);

		/// <summary>
		/// Provides access to the transform group name associated with our api representation.
		/// </summary>
		string TransformGroupName { get; }

		/// <summary>
		/// Provides access to our DataModel
		/// </summary>
		IPositionableDataModel DataModel { get; }
	}
}
