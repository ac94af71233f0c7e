/*
 * Holds one material's texture inputs as channels, one per map kind: diffuse and specular through
 * metallic flakes, flip-flop colour, clear coat, emission and sheen. Each channel pairs a texture
 * wrapper with a TextureConstructionInfo, and its Operations and Settings properties are read-only
 * views into that Info. The Info is therefore the one place to change how a channel's texture is
 * processed. Every Info starts as its own new instance, so the views work on a fresh set without
 * setup, and Clone makes a shallow copy of the whole set.
 */
using System;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Asset.Asset;

namespace Daldarix.Common.Asset.Direct3DWrapper
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TextureSet : ICloneable
    {
        /// <summary>
        /// No work is needed here, because every Info property has its own initializer and every
        /// map starts null.
        /// </summary>
        public TextureSet()
        {
        }

        #region Properties

        /// <summary>
        /// Maps are set independently of the matching Info, so assigning or clearing a map leaves
        /// that channel's Operations and Settings unchanged.
        /// </summary>
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper DiffuseSurfaceMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper SpecularSurfaceMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper MetallicMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper RoughnessMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper TransparencyMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper DecalTransparencyMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper BumpMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper DisplacementMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper AnisotropicMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper AnisotropicRotationMap { get; set; }

        /// <summary>
        /// The flake and flip-flop channels follow the same pattern with their own Infos; for
        /// example, FlakeSizeMap is paired with FlakeSizeInfo.
        /// </summary>
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper FlakeColorMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper FlakeCoverageMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper FlakeRoughnessMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper FlakeSizeMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper FlipFlopAmountMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper FlipFlopColorMap { get; set; }

        /// <summary>
        /// Clear coat has three channels with separate Infos: ClearCoatInfo, ClearCoatRoughnessInfo
        /// and ClearCoatNormalInfo.
        /// </summary>
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper ClearCoatMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper ClearCoatRoughnessMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper ClearCoatNormalMap { get; set; }

        /// <summary>
        /// This map's Info is named EmissiveMapInfo and its views EmissiveMapOperations and
        /// EmissiveMapSettings, unlike channels such as BumpMap, whose Info drops the word Map.
        /// </summary>
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper EmissiveMap { get; set; }

        /// <summary>
        /// These three channels also keep Map in their Info names: SheenMapInfo,
        /// SheenRoughnessMapInfo and SpecularAmountMapInfo.
        /// </summary>
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper SheenMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper SheenRoughnessMap { get; set; }
        public Daldarix.Common.Interfaces.Asset.ITextureWrapper SpecularAmountMap { get; set; }

        /// <summary>
        /// Each getter reads TextureOperations from the channel's current Info on every call, so
        /// replacing or editing that Info changes what it returns. There is no setter, and changes
        /// go through the Info.
        /// </summary>
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations DiffuseOperations { get { return DiffuseInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations SpecularOperations { get { return SpecularInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations MetallicOperations { get { return MetallicInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations RoughnessOperations { get { return RoughnessInfo.TextureOperations; } }
        /// <summary>
        /// Transparency and decal transparency are separate channels with separate Infos, so their
        /// operations can differ.
        /// </summary>
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations TransparencyOperations { get { return TransparencyInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations ClearCoatOperations { get { return ClearCoatInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations ClearCoatRoughnessOperations { get { return ClearCoatRoughnessInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations ClearCoatNormalOperations { get { return ClearCoatNormalInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations EmissiveMapOperations { get { return EmissiveMapInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations SheenMapOperations { get { return SheenMapInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations SheenRoughnessMapOperations { get { return SheenRoughnessMapInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations SpecularAmountMapOperations { get { return SpecularAmountMapInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations DecalTransparencyOperations { get { return DecalTransparencyInfo.TextureOperations; } }
        /// <summary>
        /// Bump and displacement each read their own Info, so the two channels are processed
        /// independently.
        /// </summary>
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations BumpOperations { get { return BumpInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations DisplacementOperations { get { return DisplacementInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations AnisotropicOperations { get { return AnisotropicInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations AnisotropicRotationOperations { get { return AnisotropicRotationInfo.TextureOperations; } }

        /// <summary>
        /// The flake and flip-flop operations read from their own Infos in the same way as the
        /// channels above.
        /// </summary>
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations FlakeColorOperations { get { return FlakeColorInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations FlakeCoverageOperations { get { return FlakeCoverageInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations FlakeRoughnessOperations { get { return FlakeRoughnessInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations FlakeSizeOperations { get { return FlakeSizeInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations FlipFlopAmountOperations { get { return FlipFlopAmountInfo.TextureOperations; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations FlipFlopColorOperations { get { return FlipFlopColorInfo.TextureOperations; } }
  
        /// <summary>
        /// A channel's Settings getter reads the same Info as its Operations getter, so the
        /// operations and settings of one channel always come from a single Info.
        /// </summary>
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings BumpSettings { get { return BumpInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings DisplacementSettings { get { return DisplacementInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings TransparencySettings { get { return TransparencyInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings DecalTransparencySettings { get { return DecalTransparencyInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings SpecularSettings { get { return SpecularInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings DiffuseSettings { get { return DiffuseInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings AnisotropicSettings { get { return AnisotropicInfo.TextureSettings; } }
        
        /// <summary>
        /// The settings are grouped by channel family, not in map order, and each one still reads
        /// the Info with the matching name.
        /// </summary>
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings FlakeColorSettings { get { return FlakeColorInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings FlakeCoverageSettings { get { return FlakeCoverageInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings FlakeRoughnessSettings { get { return FlakeRoughnessInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings FlakeSizeSettings { get { return FlakeSizeInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings FlipFlopAmountSettings { get { return FlipFlopAmountInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings FlipFlopColorSettings { get { return FlipFlopColorInfo.TextureSettings; } }

        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings EmissiveMapSettings { get { return EmissiveMapInfo.TextureSettings; } }
        
        /// <summary>
        /// AnisotropicRotationSettings and AnisotropicSettings come from two separate Infos, so the
        /// two anisotropic channels are configured independently.
        /// </summary>
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings AnisotropicRotationSettings { get { return AnisotropicRotationInfo.TextureSettings; } }
        
        /// <summary>
        /// ClearCoatSettings reads ClearCoatInfo, the same Info behind ClearCoatOperations, which
        /// is the pair that serves ClearCoatMap.
        /// </summary>
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings ClearCoatSettings { get { return ClearCoatInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings MetallicSettings { get { return MetallicInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings RoughnessSettings { get { return RoughnessInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings ClearCoatRoughnessSettings { get { return ClearCoatRoughnessInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings ClearCoatNormalSettings { get { return ClearCoatNormalInfo.TextureSettings; } }

        /// <summary>
        /// Channels with Map in their Info names keep it here too; for example, SheenMapSettings
        /// reads SheenMapInfo.
        /// </summary>
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings SheenMapSettings { get { return SheenMapInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings SheenRoughnessMapSettings { get { return SheenRoughnessMapInfo.TextureSettings; } }
        public Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings SpecularAmountMapSettings { get { return SpecularAmountMapInfo.TextureSettings; } }

        #endregion

        /// <summary>
        /// Each Info property gets a new instance when the set is constructed, so no two channels
        /// and no two TextureSets start out with a shared one; the Operations and Settings views
        /// read these values.
        /// </summary>
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo BumpInfo { get; set; } = new TextureConstructionInfo();   
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo DisplacementInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo TransparencyInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo DecalTransparencyInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo SpecularInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo MetallicInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo RoughnessInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo DiffuseInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo AnisotropicInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo AnisotropicRotationInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo FlakeColorInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo FlakeCoverageInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo FlakeRoughnessInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo FlakeSizeInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo FlipFlopAmountInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo FlipFlopColorInfo { get; set; } = new TextureConstructionInfo();
        /// <summary>
        /// ClearCoatInfo is the Info for ClearCoatMap; the name drops the word Map, as BumpInfo
        /// does for BumpMap.
        /// </summary>
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo ClearCoatInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo ClearCoatRoughnessInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo ClearCoatNormalInfo { get; set; } = new TextureConstructionInfo();
        /// <summary>
        /// EmissiveMapInfo belongs to EmissiveMap and feeds EmissiveMapOperations and
        /// EmissiveMapSettings.
        /// </summary>
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo EmissiveMapInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo SheenMapInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo SheenRoughnessMapInfo { get; set; } = new TextureConstructionInfo();
        public Daldarix.Common.Asset.Asset.TextureConstructionInfo SpecularAmountMapInfo { get; set; } = new TextureConstructionInfo();

        /// <summary>
        /// MemberwiseClone copies every backing field, so the clone refers to the same texture
        /// wrapper objects as its source. Assigning a different wrapper to one set afterwards does
        /// not affect the other.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
