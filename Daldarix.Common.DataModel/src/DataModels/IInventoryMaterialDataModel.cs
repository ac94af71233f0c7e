/*
 * A material in the inventory: an animatable, asset-backed data model wrapping a UserMaterial and
 * exposing one texture data model per map slot, from diffuse and specular through flakes, clear
 * coat, flip-flop, emissive and sheen. Each slot has a TextureOperations getter of matching name,
 * and the material also keeps a list of textures, a list of texture operations and a dictionary
 * from lookup type to texture wrapper.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Texture;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IInventoryMaterialDataModel : IAnimatableDataModel, IAssetHandleDataModel
    {
        /// <summary>
        /// Material is a UserMaterial kept beside the per-slot texture data models that follow.
        /// </summary>
        UserMaterial Material { get; }

        /// <summary>
        /// Each of the twenty-two map getters from here to SpecularAmountMap has a
        /// TextureOperations getter below whose name matches it.
        /// </summary>
        IInventoryTextureDataModel DiffuseMap { get; }
        IInventoryTextureDataModel SpecularMap { get; }
        IInventoryTextureDataModel MetallicMap { get; }
        IInventoryTextureDataModel RoughnessMap { get; }
        IInventoryTextureDataModel TransparencyMap { get; }
        IInventoryTextureDataModel BumpMap { get; }
        IInventoryTextureDataModel DisplacementMap { get; }

        IInventoryTextureDataModel AnisotropicMap { get; }
        IInventoryTextureDataModel AnisotropicRotationMap { get; }

        IInventoryTextureDataModel FlakeColorMap { get; }
        IInventoryTextureDataModel FlakeCoverageMap { get; }
        IInventoryTextureDataModel FlakeRoughnessMap { get; }
        IInventoryTextureDataModel FlakeSizeMap { get; }

        IInventoryTextureDataModel ClearCoatMap { get; }
        IInventoryTextureDataModel ClearCoatRoughnessMap { get; }
        IInventoryTextureDataModel ClearCoatNormalMap { get; }

        IInventoryTextureDataModel FlipFlopAmountMap { get; }
        IInventoryTextureDataModel FlipFlopColorMap { get; }

        IInventoryTextureDataModel EmissiveMap { get; }

        IInventoryTextureDataModel SheenMap { get; }
        IInventoryTextureDataModel SheenRoughnessMap { get; }

        IInventoryTextureDataModel SpecularAmountMap { get; }

        // Textures
        ObservableList<IInventoryTextureDataModel> Textures { get; }
        /// <summary>
        /// TextureOperationsList and DistTextures return a mutable List and Dictionary, so callers
        /// can change their contents even though neither has a setter.
        /// </summary>
        List<TextureOperations> TextureOperationsList { get; }
        /// <summary>
        /// DistTextures holds at most one TextureWrapper per TextureLookupType, since dictionary
        /// keys are unique.
        /// </summary>
        Dictionary<TextureLookupType, TextureWrapper> DistTextures { get; }

        TextureOperations BumpTextureOperations { get; }
        TextureOperations DisplacementTextureOperations { get; }
        /// <summary>
        /// ThinFilmThicknessTextureOperations is the one operations entry with no matching map
        /// getter above.
        /// </summary>
        TextureOperations ThinFilmThicknessTextureOperations { get; }
        TextureOperations TransparencyTextureOperations { get; }
        TextureOperations SpecularTextureOperations { get; }

        TextureOperations MetallicTextureOperations { get; }
        TextureOperations RoughnessTextureOperations { get; }
        TextureOperations DiffuseTextureOperations { get; }

        TextureOperations AnisotropicTextureOperations { get; }
        TextureOperations AnisotropicRotationTextureOperations { get; }

        TextureOperations FlakeColorTextureOperations { get; }
        TextureOperations FlakeCoverageTextureOperations { get; }
        TextureOperations FlakeRoughnessTextureOperations { get; }
        TextureOperations FlakeSizeTextureOperations { get; }

        TextureOperations FlipFlopAmountTextureOperations { get; }
        TextureOperations FlipFlopColorTextureOperations { get; }

        TextureOperations ClearCoatTextureOperations { get; }
        TextureOperations ClearCoatRoughnessTextureOperations { get; }
        TextureOperations ClearCoatNormalTextureOperations { get; }

        /// <summary>
        /// From emissive on, the operations names keep the word Map, as in
        /// EmissiveMapTextureOperations, while the earlier ones drop it.
        /// </summary>
        TextureOperations EmissiveMapTextureOperations { get; }

        TextureOperations SheenMapTextureOperations { get; }
        TextureOperations SheenRoughnessMapTextureOperations { get; }

        TextureOperations SpecularAmountMapTextureOperations { get; }

        bool LinkTiling { get; }
        /// <summary>
        /// BumpAsDisplacement is a flag that sits beside the separate BumpMap and DisplacementMap
        /// slots and their own operations.
        /// </summary>
        bool BumpAsDisplacement { get; }
        bool LinkAlphaToDiffuse { get; }

        /// <summary>
        /// CanBeLiveUpdated also appears on the background and background plate interfaces.
        /// </summary>
        bool CanBeLiveUpdated { get; }
    }
}
