namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// This interface instances must hold Data to which we map to (aggregation).
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IDecalPartMapData : INodeMapData
	{
		/// <summary>
		/// If any initial values are to be set, that is done within this method, sent on construction.
		/// </summary>
		/// <param name="decal">The decal being mapped.</param>
		/// <param name="partInstanceDataModel">The part instance the decal is applied to.</param>
		/// <param name="decalMaterialMapData">The material map data used for the decal.</param>
		/// <param name="groupToJoin">The name of the group to join.</param>
		/// <param name="transactionApi">All actions are built on transactions</param>
		void CreateData(IDecalDataModel decal, IPartInstanceDataModel partInstanceDataModel, IDecalMaterialMapData decalMaterialMapData, string groupToJoin, ITransactionApi transactionApi);

		/// <summary>
		/// Updates the decal's transform. 
		/// Call this method only from MapData.
		/// </summary>
		void UpdateDecalLocation();

		/// <summary>
		/// Updates the part's transform. 
		/// Call this method only from MapData.
		/// </summary>
		void UpdatePartLocation();

		/// <summary>
		/// Updates the part's visibility. 
		/// Call this method only from MapData.
		/// </summary>
		void UpdateVisibility();

		/// <summary>
		/// Updates the part's UV Projection,
		/// Call this method only from MapData.
		/// </summary>
		void UpdateUVProjection();

		/// <summary>
		/// Rebuilds only the Instance
		/// </summary>
		void RebuildInstance();

		/// <summary>
		/// Joins the given group by the passed in name; will join the 'default' if necessary.
		/// First creates the group based on the name using the set transform.
		/// Will join the given group by the passed in name.
		/// Will join the 'default' if given null.
		/// </summary>
		/// <param name="transformGroupName"> Name of the group to join the object into.</param>
		/// <param name="trans">use this transaction for the work parts</param>
		void JoinGroup(string transformGroupName, ITransactionApi trans);

		/// <summary>
		/// Platform dependent handle to the data model.
		/// </summary>
		IDecalDataModel DecalDataModel { get; }

		/// <summary>
		/// Platform dependent handle to the data model.
		/// </summary>
		IPartInstanceDataModel PartDataModel { get; }

		/// <summary>
		/// the name of the object it is instancing
		/// </summary>
		string ObjectName { get; }

		/// <summary>
		/// the name of the instance
		/// </summary>
		string InstanceName { get; }
	}
}
