namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;
    using TextureMappingImageConversionToneMappingData = Daldarix.Common.Interfaces.Image.TextureImageConversion.TextureMappingImageConversionToneMappingData;

    /// <summary>
    /// Holds the texture mappers of a document, shared per texture and conversion, and destroys them.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDocumentMapper
    {
        /// <summary>
        /// Maps a texture with the given conversion and adds its mapper to the document's mappers.
        /// </summary>
        ITextureMapper CreateTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData, ITransactionApi transaction, bool isBackground = false);

        /// <summary>
        /// Finds the mapper of a texture with the given conversion, or null.
        /// </summary>
        ITextureMapper FindTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData);

        /// <summary>
        /// Destroys and forgets the mapper of a texture with the given conversion.
        /// </summary>
        void DeleteTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData, ITransactionApi transaction);

        /// <summary>
        /// Gets the plain white texture, mapping it once.
        /// </summary>
        ITextureMapper FindOrBuildDefaultWhiteTexture(ITransactionApi transaction);

        /// <summary>
        /// Destroys every mapper of the document.
        /// </summary>
        void DestroyAll(ITransactionApi neuray);
    }
}
