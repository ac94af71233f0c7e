namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System;
    using System.Reflection;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;
    using TextureMappingImageConversionToneMappingData = Daldarix.Common.Interfaces.Image.TextureImageConversion.TextureMappingImageConversionToneMappingData;

    /// <summary>
    /// Interface for texture set map to a neuray texture.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ITextureMapper : INodeMapper, INodeMapUpdater, INodeMapCommon, INodeMapData
    {
        /// <summary>
        /// Occurs when a material should be updated that utilizes this texture
        /// </summary>
        event EventHandler RequiresMaterialUpdate;

        /// <summary>
        /// Name of the 2d image in the db
        /// </summary>
        string ImageName { get; }

        /// <summary>
        /// Name of the texture in the db
        /// </summary>
        string TextureName { get; }

        /// <summary>
        /// Gets the texture data model.
        /// </summary>
        IInventoryTextureDataModel TextureDataModel { get; }

        /// <summary>
        /// Gets the conversion mode for this texture.
        /// </summary>
        TextureMappingImageConversion ImageConversion { get; }

        /// <summary>
        /// Gets the tone map data for this texture.
        /// </summary>
        TextureMappingImageConversionToneMappingData ToneMapData { get; }

        /// <summary>
        /// Gets a value indicating whether this texture is an hdr texture.
        /// </summary>
        bool IsHDR { get; }

        /// <summary>
        /// Gets the texture resolution.
        /// </summary>
        Int2 Resolution { get; }

        /// <summary>
        /// Return whether the mapped material is a normal map.
        /// </summary>
        /// <returns>True if this is a texture applied to the normal slot.</returns>
        bool DetermineIsNormalMap();

        /// <summary>
        /// Maps all texture properties to a Neuray texture instance and optional bump map.
        /// </summary>
        /// <param name="texture">
        /// Texture data model. May not be null.
        /// It is recommend to query the IService instance for the instance data model.
        /// </param>
        /// <param name="animTex">Optional animated bump map.</param>
        /// <param name="conversion">Image conversion mode.</param>
        /// <param name="toneMapData">Tone map mode and parameters. Can be null if the image conversion does not include tone mapping.</param>
        /// <param name="transaction">Transaction to be used when modifying a Neuray element. Can be null.</param>
        /// <param name="isBackground">Optional flag that indicates this texture is a background texture.</param>
        void MapTexture(
            IInventoryTextureDataModel texture,
            IInventoryTextureDataModel animTex,
            TextureMappingImageConversion conversion,
            TextureMappingImageConversionToneMappingData toneMapData,
            ITransactionApi transaction,
            bool isBackground = false);

        /// <summary>
        /// Creates a white texture for defaulting unmapped material properties.
        /// </summary>
        /// <param name="transaction">Neuray transaction.</param>
        void MapDefaultWhiteTexture(ITransactionApi transaction);
    }

    /// <summary>
    /// Controls image conversion options.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum TextureMappingImageConversion
    {
        /// <summary>
        /// No conversion from original image format. RGB channels only.
        /// </summary>
        None = default(int),

        /// <summary>
        /// Convert from RGBA to RGB+alpha.
        /// </summary>
        ExtractAlpha = 1 << 0,

        /// <summary>
        /// Apply an inverse gamma filter.
        /// </summary>
        InverseGamma = 1 << 1,

        /// <summary>
        /// Add a transparent border to an image so that it can be used with displacement without tiling,
        /// </summary>
        TransparentBorder = 1 << 2,

        /// <summary>
        /// Apply full adaptive tone mapping.
        /// </summary>
        FullToneMap = 1 << 3,

        /// <summary>
        /// Premultiply alpha.
        /// </summary>
        PremultiplyAlpha = 1 << 4,

        /// <summary>
        /// Flips the horizontal axis along which the image is mirrored.
        /// </summary>
        FlipHorizontal = 1 << 5
    }
}
