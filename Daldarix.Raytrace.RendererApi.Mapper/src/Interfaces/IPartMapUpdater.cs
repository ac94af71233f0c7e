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
	public interface IPartMapUpdater : INodeMapUpdater
	{
		/// <summary>
		/// Get the current inventory part data model.
		/// </summary>
		IInventoryPartDataModel InventoryPartDataModel { get; }

		/// <summary>
		/// Get the current Part Instance data model.
		/// </summary>
		IPartInstanceDataModel PartInstanceDataModel { get; }

		/// <summary>
		/// Provides a convenient interface to the Model Instance
		/// </summary>
		IModelInstanceDataModel ModelInstanceDataModel { get; }

		/// <summary>
		/// Get the current material data model.  Namely the default material.
		/// </summary>
		IInventoryMaterialDataModel MaterialDataModel { get; }

		/// <summary>
		/// Provides access to the shared mesh normal offset
		/// </summary>
		float MeshNormalOffset { get; }

		/// <summary>
		/// Initialize the Mapper
		/// </summary>
		/// <param name="partInstance">model containing the DataModel content representing the part Asset.</param>
		/// <param name="inventoryPart">model containing the DataModel content representing the part Asset.</param>
		/// <param name="modelInstance">Model instance to start with</param>
		/// <param name="material">the default material for this instance, might be null.</param>
		/// <param name="meshNormalOffset">the smooth normal offset</param>
		/// <param name="transaction">All actions are built on transactions</param>
		/// <param name="allowInstancing">So if the camera is set to ignore it (distiller) it will ignore it.</param>
		/// <param name="camera">The camera this part instance is for (or null, if default is wanted)</param>
		void Initialize(IPartInstanceDataModel partInstance, IInventoryPartDataModel inventoryPart,
			IModelInstanceDataModel modelInstance, IInventoryMaterialDataModel material, float meshNormalOffset, ITransactionApi transaction, bool allowInstancing = true, ICameraDataModel camera = null);

		/// <summary>
		/// Substitutes the given material as the assigned material into the currently active map.
		/// This will allow the user to accomplish things outside normal assignment channels.
		/// Will accept a transaction and will use the transaction as per design standard this is
		/// a blending operator a new blend similar to 15.9 p will be built in the assignment tree
		/// under this material.
		/// </summary>
		/// <param name="material">The material to temporarily replace this one with for substitution a standin
		/// essentially for decals.  Regardless of it's type it will not be cached under the current 
		/// Material-Map objects.  Up to 3rd parties to manage</param>
		/// <param name="transaction">to bubble this to the renderer immediately</param>
		/// <param name="camera">The camera for the current scene being substituted into</param>
		void SubstituteMaterialTemporarily(IInventoryMaterialDataModel material, ITransactionApi transaction, ICameraDataModel camera);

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
		/// Update the Material, if the material is null do nothing.  The reason is that while we are in
		/// Distiller setup mode the material can toggle from null to a single material.  The Distiller Material
		/// is not a real available material
		/// </summary>
		/// <param name="material">the material to use</param>
		/// <param name="forceUpdate">force the update (when we have a new temp assignment instead of a regular one replace events)</param>
		void UpdateMaterial(IInventoryMaterialDataModel material, bool forceUpdate = false);

		/// <summary>
		/// Update the Material, if the material is null do nothing.  The reason is that while we are in
		/// Distiller setup mode the material can toggle from null to a single material.  The Distiller Material
		/// is not a real available material
		/// </summary>
		/// <param name="material">the material to use</param>
		/// <param name="transaction">the transaction to use</param>
		/// <param name="camera">The Camera this material is based on (or null, if default camera is wanted)</param>
		/// <param name="forceUpdate">force the update (when we have a new temp assignment instead of a regular one replace events)</param>
		void UpdateMaterial(IInventoryMaterialDataModel material, ITransactionApi transaction, ICameraDataModel camera = null, bool forceUpdate = false);    
	}
}
