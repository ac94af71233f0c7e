namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Maintains the data mappings between DataModels-World and Api-World.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IPartMapData : INodeMapData
	{
		/// <summary>
		/// Provides the data model associated with this.
		/// </summary>
		IInventoryPartDataModel PartDataModel { get; set; }

		/// <summary>
		///  Provides the data model associated with this.
		/// </summary>
		IPartInstanceDataModel PartInstanceDataModel { get; }

		/// <summary>
		/// Provides the data model associated with this.
		/// </summary>
		IModelInstanceDataModel ModelInstanceDataModel { get; }

		/// <summary>
		/// Provides the object name in the shared environment
		/// </summary>
		string ObjectName { get; }

		/// <summary>
		/// Provides the shared environments instance which can merge with the collective part's instance.
		/// </summary>
		string PartOffsetInstanceName { get; }

		/// <summary>
		/// Provides a method to set the data layer.
		/// These values should be built previously in a transaction, or post assigned.
		/// Post Assigning is often problematic to ensure the graph is valid without certain connections.
		/// If used, we can't follow standard pattern of building in transaction and assigning then commiting.
		/// <see cref="AssignMaterial"/> After this, you must Assign a material.
		/// </summary>
		/// <param name="partInstance">
		/// The partInstance assigned to this Map Data.
		/// </param>
		/// <param name="inventoryPart">
		/// The inventoryPart assigned to this Map Data.
		/// </param>
		/// <param name="modelInstance">
		/// The the Root Model Instance assigned to this Map Data.
		/// </param>
		/// <param name="assignedMaterialMapData">the material map data to assign initially (can be changed later)</param>
		/// <param name="meshNormalOffset">the smooth normal offset</param>
		/// <param name="groupToJoin">The Transform/Instance group to join behind this instance (or null)</param>
		/// <param name="transaction">All actions are built on transactions</param>
		/// <param name="allowInstancing">So if the camera is set to ignore it (distiller) it will ignore it.</param>
		void CreateData(IPartInstanceDataModel partInstance, IInventoryPartDataModel inventoryPart,
			IModelInstanceDataModel modelInstance, IMaterialMapData assignedMaterialMapData, float meshNormalOffset, string groupToJoin, ITransactionApi transaction, bool allowInstancing = true);

		/// <summary>
		/// Assign another material to this instance.  Provides switchability.
		/// </summary>
		/// <param name="materialData">switch to this material map</param>
		/// <param name="transaction">the transaction to structure the change in.</param>
		void AssignMaterial(IMaterialMapData materialData, ITransactionApi transaction);

		/// <summary>
		/// Force displacable, MaterialMapData will have it's own internal notions and will stay at it's requested value.
		/// This will only replace certain behaviors at the application not asset or shader level
		/// </summary>
		/// <param name="displacable">wether it is or not</param>
		/// <param name="transaction">for context</param>
		void SetDisplacability(bool displacable, ITransactionApi transaction);

		/// <summary>
		/// Call this method only from MapData. 
		/// </summary>
		/// <param name="transaction">The transaction to reassign Visibility in.</param>
		void UpdateVisibility(ITransactionApi transaction);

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
		/// Does a full rebuild of the instance with all new data.
		/// </summary>
		/// <param name="trans">Provides interactivity subtransaction</param>
		void RebuildInstance(ITransactionApi trans);

		/// <summary>
		/// forces a rebuild of the Mesh Offset.
		/// </summary>
		/// <param name="trans">Provides interactivity subtransaction</param>
		void RebuildMeshOffset(ITransactionApi trans);

		/// <summary>
		/// forces a rebuild of the Mesh Only.
		/// </summary>
		/// <param name="transaction">Provides interactivity subtransaction</param>
		void RebuildMesh(ITransactionApi transaction);

		/// <summary>
		/// Rebuilds only the Instane Material..
		/// </summary>
		/// <param name="transaction">Provides interactive subtransaction</param>
		void RebuildInstanceMaterial(ITransactionApi transaction);

		/// <summary>
		/// Joins the given group by the passed in name; will join the 'default' if necessary.
		/// First creates the group based on the name using the set transform.
		/// Will join the given group by the passed in name.
		/// Will join the 'default' if given null.
		/// </summary>
		/// <param name="transformGroupName"> Name of the group to join the object into.</param>
		/// <param name="trans">to join it</param>
		void JoinGroup(string transformGroupName, ITransactionApi trans);

		/// <summary>
		/// Applies the mesh approximation settings.
		/// </summary>
		void ApplyMeshApprox();

		/// <summary>
		/// sets the mesh radius to the desired radius based on the index 
		/// of the subdivisions that the bridge should use
		/// </summary>
		/// <param name="transaction">the transaction to do it in</param>
		void UpdateCornerRounding(ITransactionApi transaction);
	}
}
