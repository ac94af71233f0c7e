namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;
	using Daldarix.Raytrace.RendererApi.Mapper.Mappers;

	/// <summary>
	/// Maintains the data mappings between DataModels-World and Api-World.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IDecalMaterialMapData : INodeMapData
	{
		/// <summary>
		/// Provides a method to set the data layer.
		/// These values should be built previously in a transaction, or post assigned.
		/// Post Assigning is often problematic to ensure the graph is valid without certain connections.
		/// If used, we can't follow standard pattern of building in transaction and assigning then commiting.
		/// This was changed because we may not always have the decalLocation at this point and it must exist in
		/// the call
		/// </summary>
		/// <param name="decal">which decal it is on</param>
		/// <param name="decalTextureMapper">the mapper assigned to the texture</param>
		/// <param name="decalOpacityMapper">the mapper assigned to the opacity</param>
		/// <param name="decalDiffuseLookup">the lookup passed to the shader for diffuse</param>
		/// <param name="decalAlphaLookup">the lookup passed to the shader for alpha</param>
		/// <param name="decalSpecularLookup">the lookup passed to the shader for specular</param>
		/// <param name="decalBumpLookup">the lookup passed to the shader for bump</param>
		/// <param name="transactionApi">The transaction which will collect the changes.</param>
		void CreateData(IDecalDataModel decal, TextureLookupMapper decalTextureMapper,
			TextureLookupMapper decalOpacityMapper,
			TextureLookupMapper decalDiffuseLookup, TextureLookupMapper decalAlphaLookup,
			TextureLookupMapper decalSpecularLookup, TextureLookupMapper decalBumpLookup,
			ITransactionApi transactionApi);

		/// <summary>
		/// Allows the Texture Assignment data after the fact.  I believe this
		/// is connected to the "Has Decals" started.
		/// I put this here so I could remove it from the base creation step.
		/// It will set up a new shader in the engine and all so go ahead and call
		/// RebuildShader after this method to join up everything
		/// </summary>
		/// <param name="decalTextureMapper">the mapper assigned to the texture</param>
		/// <param name="decalOpacityMapper">the mapper assigned to the opacity</param>
		/// <param name="decalDiffuseLookup">the lookup passed to the shader for diffuse</param>
		/// <param name="decalAlphaLookup">the lookup passed to the shader for alpha</param>
		/// <param name="decalSpecularLookup">the lookup passed to the shader for specular</param>
		/// <param name="decalBumpLookup">the lookup passed to the shader for bump</param>
		void SetDecalTextures(
			TextureLookupMapper decalTextureMapper,
			TextureLookupMapper decalOpacityMapper,
			TextureLookupMapper decalDiffuseLookup,
			TextureLookupMapper decalAlphaLookup,
			TextureLookupMapper decalSpecularLookup,
			TextureLookupMapper decalBumpLookup);

		/// <summary>
		/// Allows the Texture Assignment data after the fact.  I believe this
		/// is connected to the "Has Decals" started.
		/// I put this here so I could remove it from the base creation step.
		/// It will set up a new shader in the engine and all so go ahead and call
		/// RebuildShader after this method to join up everything
		/// </summary>
		/// <param name="decalTextureMapper">the mapper assigned to the texture</param>
		/// <param name="decalOpacityMapper">the mapper assigned to the opacity</param>
		/// <param name="decalDiffuseLookup">the lookup passed to the shader for diffuse</param>
		/// <param name="decalAlphaLookup">the lookup passed to the shader for alpha</param>
		/// <param name="decalSpecularLookup">the lookup passed to the shader for specular</param>
		/// <param name="decalBumpLookup">the lookup passed to the shader for bump</param>
		/// <param name="decalGenericLookups">The set of generic lookups to apply to material excluding position, intensity and generics </param>
		void SetDecalTextures(
			TextureLookupMapper decalTextureMapper,
			TextureLookupMapper decalOpacityMapper,
			TextureLookupMapper decalDiffuseLookup,
			TextureLookupMapper decalAlphaLookup,
			TextureLookupMapper decalSpecularLookup,
			TextureLookupMapper decalBumpLookup,
			System.Collections.Generic.Dictionary<string, TextureLookupMapper> decalGenericLookups);

		/// <summary>
		/// Forces the mapper to reconstruct a material from the implementation infos in the data
		/// pushes it through the assignment and rebuild cycle and immediately reassigns it.
		/// </summary>
		/// <param name="assignTextureLinks">optional to assign the lookups on the current impl information</param>
		/// <returns>if it's valid</returns>
		bool RebuildShader(bool assignTextureLinks = true);

		/// <summary>
		/// The mapping of the Texture for decals
		/// </summary>
		TextureLookupMapper DecalTextureLookupMapper { get; }

		/// <summary>
		/// The mapping of the Opacity Texture
		/// </summary>
		TextureLookupMapper DecalOpacityLookupMapper { get; }

		/// <summary>
		/// Updates the opacity blend in the shader (byref)
		/// This represents the inverse of the opacity effect
		/// to be used in the blend node, going from opaque to transparent
		/// </summary>
		/// <param name="opacity">the new opacity</param>
		/// <param name="doAssign">wether or not to refresh the assignments in the multiblend</param>
		/// <param name="trans">the transaction to use</param>
		void UpdateOpacity(float opacity, bool doAssign, ITransactionApi trans);

		/// <summary>
		/// Provides an interface to the Data set by this respective mapping
		/// </summary>
		MaterialImplInfo CurrentMaterialImpl { get; }

		/// <summary>
		/// Provides the data model associated with this
		/// </summary>
		IDecalDataModel DecalDataModel { get; }

		/// <summary>
		/// Provides the Name of the material used for the decal if any
		/// </summary>
		string MaterialName { get; }
	}
}
