namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.Raytrace.Neuray.Mapper.Mappers;

    /// <summary>
    /// The material declared for a decal.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDecalMaterialMapData : INodeMapData
    {
        string MaterialName { get; }

        void CreateData(IDecalDataModel decal, TextureLookupMapper decalTextureMapper, TextureLookupMapper decalOpacityMapper, TextureLookupMapper decalDiffuseLookup,
            TextureLookupMapper decalAlphaLookup, TextureLookupMapper decalSpecularLookup, TextureLookupMapper decalBumpLookup, ITransactionApi transactionApi);

        void SetDecalTextures(TextureLookupMapper decalTextureMapper, TextureLookupMapper decalOpacityMapper, TextureLookupMapper decalDiffuseLookup,
            TextureLookupMapper decalAlphaLookup, TextureLookupMapper decalSpecularLookup, TextureLookupMapper decalBumpLookupMapper);

        /// <summary>
        /// Declares the shader again; true when the decal has to be assigned the material again.
        /// </summary>
        bool RebuildShader(bool assignTextureLinks = true);

        void UpdateOpacity(float newopacity, bool doAssign, ITransactionApi trans);
    }
}
