namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;
	using Daldarix.Raytrace.RendererApi.Mapper.Mappers;

	/// <summary>
	/// Maintains the data mappings between DataModels-World and Api-World.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IMaterialMapData : INodeMapData
	{
		/// <summary>
		/// Provides the mapping of the Displacemant Bump.
		/// </summary>
		bool EnableDisplacement { get; }

		/// <summary>
		/// Provides the Name of the material being used for this instance.
		/// </summary>
		string MaterialName { get; }

		/// <summary>
		/// Provides the data model associated with this.
		/// </summary>
		IInventoryMaterialDataModel MaterialDataModel { get; }

		/// <summary>
		/// Provides an interface to the Data set by this respective mapping
		/// </summary>
		MaterialImplInfo CurrentMaterialImpl { get; }

		/// <summary>
		/// Provides a method to set the data layer.
		/// These values should be built previously in a transaction, or post assigned.
		/// Post Assigning is often problematic to ensure the graph is valid without certain connections.
		/// If used, we can't follow standard pattern of building in transaction and assigning then commiting.
		/// </summary>
		/// <param name="partDataModel">the partDataModel for context.</param>
		/// <param name="materialData">the material being mapped Very well I suppose... ;)</param>
		/// <param name="enableDisplacement">is it possible to allow displacement</param>
		/// <param name="transactionApi">The transaction which will collect the changes.</param>
		/// <param name="forIesThumb">This is for an IES thumb where LINEAR is required color space</param>
		/// <param name="camera">The Camera this material is based on (or null, if default camera is wanted)</param>
		void CreateData(IPartInstanceDataModel partDataModel, IInventoryMaterialDataModel materialData, bool enableDisplacement, ITransactionApi transactionApi, bool forIesThumb = false, ICameraDataModel camera = null);

		/// <summary>
		/// Allows the setting of the Displacement differently from the default.
		/// </summary>
		/// <param name="displacable">is displacement allowed?</param>
		/// <param name="trans">the transaction to use</param>
		/// <returns>The resulting displacablility from the input</returns>
		bool SetAllowDisplacement(bool displacable, ITransactionApi trans);

		/// <summary>
		/// Forces the mapper to reconstruct a material from the implementation infos in the data
		/// pushes it through the assignment and rebuild cycle and immediately reassigns it.
		///
		/// Wanted to do this from:
		///         DataModelUtil.GetImplInfos              to
		///         CreateData()                    change in setting core variables
		///         SetDiplacableData()             to retain bump structure or not
		///		
		/// </summary>
		/// <param name="trans">the transaction to use for updates</param>
		/// <returns>if it's valid</returns>
		bool RebuildShader(ITransactionApi trans);

		/// <summary>
		/// Updates the Rounded Corner strengths
		/// </summary>
		/// <param name="cornerRounding">the new value in inches</param>
		/// <param name="trans">the transaction to use</param>
		void UpdateCornerRounding(float cornerRounding, ITransactionApi trans);

		/// <summary>
		/// Updates the opacity blend in the shader (byref)
		/// This represents the inverse of the opacity effect
		/// to be used in the blend node, going from opaque to transparent
		/// </summary>
		/// <param name="opacity">the new opacity</param>
		/// <param name="doAssign">wether or not to refresh the assignments in the multiblend</param>
		/// <param name="trans">the transaction to use</param>
		void UpdateOpacity(float opacity, bool doAssign, ITransactionApi trans);
	}
}
