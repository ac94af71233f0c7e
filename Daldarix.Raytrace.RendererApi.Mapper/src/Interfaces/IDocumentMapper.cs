namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using System.Collections.Generic;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Image.TextureImageConversion;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Provides a MapCollection structure for Transaction-layer STATIC Texture maps and allows appropriate
	/// Resource Sharing and scoping.
	/// Provides Texture Storage and Retrieval for Transaction-layer maps.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IDocumentMapper
	{
		/// <summary>
		/// Provides all Transaction-layer maps.
		/// </summary>
		ICollection<INodeMapper> AllMaps { get; }

		/// <summary>
		/// creates or retrieves an existing static texture map
		/// </summary>
		/// <param name="texture">the texture</param>
		/// <param name="conversion">the conversion</param>
		/// <param name="toneMapData">the texture tone mapping data</param>
		/// <param name="transaction">the transaction</param>
		/// <param name="gamma">The Gamma value to assign this image for resolution.
		/// Values 0 or underare ignored Until 1.0 when they are assumed to be gamma, this is determined in the 
		/// associated mapping instance and can be overridden by the conversion</param>
		/// <param name="isBackground">Is this a background image, which excludes Rescaling</param>
		/// <returns>the texture map</returns>
		ITextureMapper CreateTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData, ITransactionApi transaction, float gamma = 0f, bool isBackground = false);

		/// <summary>
		/// finds an existing texture map
		/// </summary>
		/// <param name="texture">the texture</param>
		/// <param name="conversion">the conversion</param>
		/// <param name="toneMapData">the texture tone mapping data</param>
		/// <returns>the texture map or null</returns>
		ITextureMapper FindTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData);

		/// <summary>
		/// Deletes a static texture map.
		/// </summary>
		/// <param name="texture">the texture</param>
		/// <param name="conversion">the conversion</param>
		/// <param name="toneMapData">the texture tone mapping data</param>
		/// <param name="transaction">the transaction used to destroy the objects in memory</param>
		void DeleteTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData, ITransactionApi transaction);

		/// <summary>
		/// Retrieves the default pure white texture with scope checked resource reference
		/// </summary>
		/// <param name="mapperToRegisterOn">Provides a mapper to register this one too.</param>
		/// <param name="transaction">used for updating the api.</param>
		/// <returns>the pure white texture</returns>
		ITextureMapper FindOrBuildDefaultWhiteTexture(INodeMapper mapperToRegisterOn, ITransactionApi transaction);

		/// <summary>
		/// Retrieves the default White texture with scope checked resource reference
		/// Allows choice of Resolution
		/// </summary>
		/// <param name="mapperToRegisterOn">Provides a mapper to register this one too.</param>
		/// <param name="transaction">used for updating the api.</param>
		/// <param name="resolution">The desired Texture resolution</param>
		/// <returns>the pure white texture</returns>
		ITextureMapper FindOrBuildDefaultFullWhiteTexture(INodeMapper mapperToRegisterOn, ITransactionApi transaction, Daldarix.Common.Base.Types.Int2 resolution);

		/// <summary>
		/// Raw Registration interface for any mapper to carry a dependency on a texture map
		/// Atm only the White texture works with this however, I anticipate a need to have
		/// default gray, default kerma or what ever default is handy to set as well.
		/// Right now it works with the map of default white.
		/// </summary>
		/// <param name="mapperToRegisterOn">the mapper we wish to track changes....(sucker!)</param>
		/// <param name="mapToRegister">the texture map to have a dependency on.</param>
		void RegisterMapper(INodeMapper mapperToRegisterOn, ITextureMapper mapToRegister);

		/// <summary>
		/// Unregister's a Map from another map's dependency list.
		/// Replaces the <see cref="RegisterMapper"/> interface.
		/// </summary>
		/// <param name="transaction">for destruction of certain data this is required</param>
		/// <param name="mapperToUnRegisterOn">Provides a mapper to unregister.</param>
		/// <param name="mapToUnRegister">to free up the dependency.</param>
		void UnRegisterMap(ITransactionApi transaction, INodeMapper mapperToUnRegisterOn, ITextureMapper mapToUnRegister);

		/// <summary>
		/// Destroy and Cleanup for all maps
		/// </summary>
		/// <param name="trans">Destruction API representations</param>
		void DestroyAll(ITransactionApi trans);

        /// <summary>
        /// Destroy and cleanup for all maps of the given type
        /// </summary>
        /// <param name="trans">Destruction API representations</param>
        void DestroyAllMapsOfType<T>(ITransactionApi trans);        
	}
}
