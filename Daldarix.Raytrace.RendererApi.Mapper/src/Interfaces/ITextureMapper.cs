namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.Base.Types;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Image.TextureImageConversion;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Bridges the Api-World and the DataModels-World.
	/// Maintains a TextureLookup engine to spawn textures with image names
	/// whcih are not serialized to the datamodel-world.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface ITextureMapper : INodeMapper
	{
		/// <summary>
		/// provides notification to those mapping to this map that the map has updated,
		/// and that the next time you evaluate the material it will reflect the new state of this map.
		/// </summary>
		event System.EventHandler RequiresMaterialUpdate;

		/// <summary>
		/// Provides an Image Name for a known map.
		/// </summary>
		string ImageName { get; }

		/// <summary>
		/// Provides a name for the texture map which incorporates the defining attributes.
		/// </summary>
		string TextureName { get; }
    
		/// <summary>
		/// Provides the data model associated with the Mapper.
		/// </summary>
		IInventoryTextureDataModel TextureDataModel { get; }

		/// <summary>
		/// Provides the image conversion settings.
		/// </summary>
		TextureMappingImageConversion ImageConversion { get; }

		/// <summary>
		/// provides tone mapping data settings
		/// </summary>
		TextureMappingImageConversionToneMappingData ToneMapData { get; }

		/// <summary>
		/// Provides whether the underlying image is of an HDR varity.
		/// </summary>
		bool IsHDR { get; }

		/// <summary>
		/// Provides whether the underlying image is of a Normal Map.
		/// </summary>
		/// <returns>returns whether it's a normal map</returns>
		bool DetermineIsNormalMap();

		/// <summary>
		/// Provides whether the underlying image is of a Vector Map.
		/// This only matters as to whether or not we apply gamma to the image.
		/// </summary>
		/// <returns>returns whether it's a vector map</returns>
		bool DetermineIsVectorMap();

		/// <summary>
		/// provides resolution information from the image, intelligently implemented where possible.
		/// Integer Division to construct 2D only image.y must be equal
		/// to zero.
		/// </summary>
		Int2 Resolution { get; }

		/// <summary>
		/// Provides all the required information for the map to build itself better.
		/// Ahh Metadata nirvana.
		/// </summary>
		/// <param name="texture">the texture to map to</param>
		/// <param name="animTex">the animated texture to map to if one exists (contains 2 textures)</param>
		/// <param name="conversion">sRGB, Linear, Clamp, Wrap Around, etc (to be determined by the enums we build in our requirements. <see cref="TextureMappingImageConversion"/></param>
		/// <param name="toneMapData">the tone map settings</param>
		/// <param name="transaction">the transaction we use for doing this</param>
		/// <param name="gamma">The Gamma value to assign this image for resolution.
		/// Values 0 or underare ignored Until 1.0 when they are assumed to be gamma, this determined in the 
		/// Resolution property and can be overridden by the conversion</param>
		/// <param name="isBackground">Is this an environment background, excludes rescaling</param>
		void MapTexture(IInventoryTextureDataModel texture, IInventoryTextureDataModel animTex, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData, ITransactionApi transaction, float gamma = 0f, bool isBackground = false);

		/// <summary>
		/// Maps a the pure white texture (and consumes only 4 bytes)  This method is effectively a reset to be called with
		/// the <see cref="TransactionApi.PushNonBroadcastTransaction"/> in transaction.
		/// </summary>
		/// <param name="transaction">used for updating the api.</param>
		void MapDefaultWhiteTexture(ITransactionApi transaction);

		/// <summary>
		/// Maps a the full rez pure white texture (and consumes only ~1mb)  This method is effectively a reset to be called with
		/// the <see cref="TransactionApi.PushNonBroadcastTransaction"/> in transaction.
		/// </summary>
		/// <param name="transaction">used for updating the api.</param>
		/// <param name="resolution">the desired resolution</param>
		void MapDefaultFullWhiteTexture(ITransactionApi transaction, Int2 resolution);
	}
}
