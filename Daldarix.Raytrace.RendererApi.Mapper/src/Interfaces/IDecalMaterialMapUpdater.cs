namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using System;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Bridges the DataModels-World with the Api-World for use in Decals.
	/// Provides mechanisms to update the Api-World as is changes in the DataModels-World.
	/// Provides for connection between Part and Decal via material.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IDecalMaterialMapUpdater : INodeMapUpdater
	{
		/// <summary>
		/// Notify the mapper that a material reassignment is required
		/// Will be raised due to opacity fading currently.
		/// </summary>
		event EventHandler ReassignMaterialRequiredEvent;

		/// <summary>
		/// Provides the Data model used for decal creation and updating
		/// </summary>

		IDecalDataModel DecalDataModel { get; }

		/// <summary>
		/// The shader used to represent the material for this instance
		/// </summary>
		IDecalMaterialMapData DecalMaterialMapData { get; }

		/// <summary>
		/// Begins the process of mapping and connects the MapData to the api representation whenever possible.
		/// </summary>
		/// <param name="decalDataModel">our decal data</param>
		/// <param name="transaction">what transaction to use for building</param>
		/// <param name="isForEmissiveDecal">if thru the Decal Material Pass</param>
		void Initialize(IDecalDataModel decalDataModel, ITransactionApi transaction, bool isForEmissiveDecal = false);
	}
}
