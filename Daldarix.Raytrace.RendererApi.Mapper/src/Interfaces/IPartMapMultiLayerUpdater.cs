namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Maintains the mapping(s) between DataModel and Raytrace objects.
	/// This instance has a strong thread lock internally; a full transaction will be necessary to effect
	/// rendering state.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IPartMapMultiLayerUpdater : INodeMapUpdater
	{
		/// <summary>
		/// Get the current inventory part data model.
		/// </summary>
		IInventoryPartDataModel PartDataModel { get; }

		/// <summary>
		/// Get the current Part Instance data model.
		/// </summary>
		IPartInstanceDataModel PartInstanceDataModel { get; }

		/// <summary>
		/// Provides a convenient interface to the Model Instance
		/// </summary>
		IModelInstanceDataModel ModelInstanceDataModel { get; }

		/// <summary>
		/// Substitutes the given material as the assigned material into the currently active map.
		/// This will allow the user to accomplish things outside normal assignment channels.
		/// Will accept a transaction and will use the transaction as per design standard this is
		/// a blending operator a new blend similar to 15.9 p will be built in the assignment tree
		/// under this material.
		/// </summary>
		/// <param name="trans">Provides interactivity subtransaction</param>
		/// <param name="camera">The camera for the current scene being substituted into</param>
		void SubstituteMaterialTemporarily(ITransactionApi trans, ICameraDataModel camera);

		/// <summary>
		/// Adds the given decal to the list of decals names to be hidden when showing decals.
		/// </summary>
		/// <param name="decalname">Decal name to add to the hidden list.</param>
		void AddDecal(string decalname);

		/// <summary>
		/// Removes the given decal from the list of decals names to be hidden when showing decals.
		/// Will also ensure the decal is visible.
		/// </summary>
		/// <param name="decalname">Decal name to remove from the hidden list.</param>
		void RemoveDecal(string decalname);

		/// <summary>
		/// Hides the given decal in the list of decals names to be hidden when showing decals.
		/// </summary>
		/// <param name="decalname">Decal name to hide.</param>
		void HideDecal(string decalname);

		/// <summary>
		/// Shows the given decal in the list of decals names to be hidden when showing decals.
		/// </summary>
		/// <param name="decalname">Decal name to show.</param>
		void ShowDecal(string decalname);

		/// <summary>
		/// Initialize the Mapper
		/// </summary>
		/// <param name="partInstance">model containing the DataModel content representing the part Asset.</param>
		/// <param name="inventoryPart">model containing the DataModel content representing the part Asset.</param>
		/// <param name="modelInstance">Model instance to start with</param>
		/// <param name="transaction">All actions are built on transactions</param>
		/// <param name="camera">The camera, the map is for (or null, if default camera is wanted)</param>
		void Initialize(IPartInstanceDataModel partInstance, IInventoryPartDataModel inventoryPart,
			IModelInstanceDataModel modelInstance, ITransactionApi transaction, ICameraDataModel camera = null);
	}
}
