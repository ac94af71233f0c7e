/*
 * Holds the settings that describe one shader configuration. These cover material, lighting and
 * PRT feature flags, alpha test settings, camera type, clip plane count, per-light type and
 * shadowing, texture lookup flags and coordinate channels for each map, and a coordinate
 * generation mode per channel. Equals and GetHashCode give value semantics, so instances can be
 * compared or used as hash keys: the hash packs a few fields into bits plus the material hash, and
 * Equals settles any collision field by field. ReadBinaryData and WriteBinaryData move the fields
 * through a BinaryReader/BinaryWriter in one fixed order that both must keep in step.
 * MaterialDescription must be set before Equals, GetHashCode or WriteBinaryData run, since each
 * calls into it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.LorbeTra.Drawing.Shader.Base
{
    /// <summary>
    /// The [Serializable] attribute covers runtime serialization only. The binary reader and writer
    /// below use their own explicit field layout and do not depend on it.
    /// </summary>
    [Serializable]
    public class ShaderDescription
    {
        // Parts of shader description
        //  1. Basic feature description
        //  2. Input channel description
        //  3. Extra user description

        #region 1. Feature Description Block

        /// <summary>
        /// Describes the characteristics of a material. 
        /// </summary>
        public MaterialDescription MaterialDescription { get; set; }

        /// <summary>
        /// Anisotropic specular highlights are produced for this model.
        /// </summary>
        public bool CanDoAnisotropy { get; set; }

        /// <summary>
        /// Baked lighting with Ambient Occlusion is used on this model.
        /// </summary>
        public bool EnableBakedLightingAO { get; set; }

        /// <summary>
        /// Baked lighting with Ambient Occlusion is used on this model, and the normal is two-sided.
        /// </summary>
        public bool EnableBakedLightingAOTwoSided { get; set; }

        /// <summary>
        /// Baked lighting with Spherical Harmonics are used on this model.
        /// </summary>
        public bool EnableBakedLightingSH { get; set; }

        /// <summary>
        /// Baked lighting with Spherical Harmonics are used on this model, and the normal is two-sided.
        /// </summary>
        public bool EnableBakedLightingSHTwoSided { get; set; }

        /// <summary>
        /// Reflection shows when this model is rendered in planar mode and an appropriate material slot is enabled.
        /// </summary>
        public bool EnableReflectionsAsPlanar { get; set; }

        /// <summary>
        /// The compressed PRT lighting system is used.
        /// </summary>
        public bool EnableCompressedPRT { get; set; }

        /// <summary>
        /// The uncompressed PRT lighting system is used.
        /// </summary>
        public bool EnableUncompressedPRT { get; set; }

        /// <summary>
        /// The compressed PRT lighting system is used, and the underlying normal is two-sided.
        /// </summary>
        public bool EnableTwoSidedCompressedPRT { get; set; }

        /// <summary>
        /// The uncompressed PRT lighting system is used, and the underlying normal is two-sided.
        /// </summary>
        public bool EnableTwoSidedUncompressedPRT { get; set; }

        /// <summary>
        /// The compressed PRT AO lighting system is used, and the underlying normal is two-sided.
        /// </summary>
        public bool EnableTwoSidedCompressedAO { get; set; }

        /// <summary>
        /// The PRT system is enabled, but the 3rd order is computed with visibility bits.
        /// </summary>
        public bool EnablePRTNoShadows { get; set; }

        /// <summary>
        /// A custom specular occlusion map is enabled.
        /// </summary>
        public bool EnableSpecularAO { get; set; }

        /// <summary>
        /// Indicates if alpha clipping is enabled on this material.
        /// </summary>
        public bool AlphaTestEnable { get; set; }

        /// <summary>
        /// What level of shadow quality needs to be generated.
        /// </summary>
        public int ShadowSamplingQuality { get; set; }

        #endregion


        #region 2. Input Channel Description

        /// <summary>
        /// Specifies the comparison used for alpha clipping.
        /// </summary>
        public Compare AlphaTestFunction { get; set; } = Compare.NotEqual;

        /// <summary>
        /// Specifies the alpha clip value in the range of 0-1.
        /// </summary>
        public float AlphaTestThreshold { get; set; } = 0.015f;

        /// <summary>
        /// Specifies whether the camera is considered perspective or orthorgraphic.
        /// </summary>
        public CameraTypes CameraType { get; set; } = CameraTypes.Perspective;

        /// <summary>
        /// The number of clipping planes the vertex shader should clip against.
        /// </summary>
        public int NumberOfClippingPlanes { get; set; }
        #endregion


        #region 3. Extra Description

        /// <summary>
        /// Describes the state of any given lighting in the render pass. An array will be built with the count of lights in the render pass.
        /// </summary>
        public List<ShaderLightDescription> Lights { get; } = new List<ShaderLightDescription>();

        /// <summary>
        /// Starts with one None entry per value of TextureCoordinateChannel plus two more, so an
        /// enum with 8 values gives 10 entries. The property has no setter, so the length is fixed
        /// per instance. Equals compares the array with SequenceEqual, and the binary methods read
        /// and write exactly Length ints, so the stored record grows whenever that enum gains
        /// values.
        /// </summary>
        public TextureCoordinateGenerationEnum[] TextureCoordinateGenerationChannels { get; } =
            Enumerable.Repeat<TextureCoordinateGenerationEnum>(TextureCoordinateGenerationEnum.None, Enum.GetValues(typeof (TextureCoordinateChannel)).Length + 2).ToArray<TextureCoordinateGenerationEnum>();

        #region flags

        /// <summary>
        /// Bit flags combined per texture map, where None (0) means the map's lookup is off. Equals
        /// relies on this by comparing a map's channel only while its lookup is non-zero. The bits
        /// run from 0 (Enable) to 17 (ToneMap), so any combination fits in the single Int32 that
        /// WriteBinaryData stores.
        /// </summary>
        [System.Flags]
        [Obfuscation(Exclude = true)]
        public enum TextureLookupEnum
        {
            None = 0,
            Enable = 1,
            Invert = 1 << 1,
            Greyscale = 1 << 2,
            Amplify = 1 << 3,
            TileS = 1 << 4,
            TileT = 1 << 5,
            ColorMatrix = 1 << 6,
            ColorOffset = 1 << 7,
            GammaCorrection = 1 << 8,
            TransparencyFromAlpha = 1 << 9,
            TransparentBorder = 1 << 10,
            TextureModulate = 1 << 11,
            FlipRB = 1 << 12,
            DropAlpha = 1 << 13,
            GaussianDiamond = 1 << 14,
            RGBEExpansion = 1 << 15,
            Rotation = 1 << 16,
            ToneMap = 1 << 17
        }

        /// <summary>
        /// The members take implicit values: None 0, Normal 1, NormalColored 2, Cube 3. They are
        /// stored as Int32, so reordering or inserting members changes how existing binary data is
        /// read back.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum ShaderLightShadowingType
        {
            None = 0,
            /// <summary>
            /// Shadows that can be applied directly to lit data as a multiply.
            /// </summary>
            Normal,
            NormalColored,
            Cube,
        }
        #endregion

        // Generalized state of lighing
        [Serializable]
        public struct ShaderLightDescription
        {
            /// <summary>
            /// Each light in the pass has one entry. Equals compares type and shadowingType
            /// pairwise by index, so the same lights in a different order give unequal
            /// descriptions.
            /// </summary>
            public LightType type;
            public ShaderLightShadowingType shadowingType;
        }

        // Mapping Lookups
        public TextureLookupEnum DiffuseMapLookup { get; set; }
        public TextureLookupEnum SpecularMapLookup { get; set; }
        public TextureLookupEnum MetallicMapLookup { get; set; }
        public TextureLookupEnum RoughnessMapLookup { get; set; }
        public TextureLookupEnum TransparencyMapLookup { get; set; }
        public TextureLookupEnum DecalTransparencyMapLookup { get; set; }
        public TextureLookupEnum BumpMapLookup { get; set; }
        public TextureLookupEnum DisplacementMapLookup { get; set; }
        public TextureLookupEnum AnisotropicMapLookup { get; set; }
        public TextureLookupEnum AnisotropicRotationMapLookup { get; set; }
        public TextureLookupEnum FlakeColorMapLookup { get; set; }
        public TextureLookupEnum FlakeCoverageMapLookup { get; set; }
        public TextureLookupEnum FlakeRoughnessMapLookup { get; set; }
        public TextureLookupEnum FlakeSizeMapLookup { get; set; }
        public TextureLookupEnum FlipFlopAmountLookup { get; set; }
        public TextureLookupEnum FlipFlopColorLookup { get; set; }
        public TextureLookupEnum ClearCoatMapLookup { get; set; }
        public TextureLookupEnum ClearCoatRoughnessMapLookup { get; set; }
        public TextureLookupEnum ClearCoatNormalMapLookup { get; set; }
        public TextureLookupEnum EmissiveMapLookup { get; set; }
        // Mapping Channels
        public int DiffuseMapLookupChannel { get; set; }
        /// <summary>
        /// Each channel pairs with the lookup of the same name. It only affects equality while that
        /// lookup is non-zero, so differing channel values on a disabled map leave two descriptions
        /// equal.
        /// </summary>
        public int SpecularMapLookupChannel { get; set; }
        public int MetallicMapLookupChannel { get; set; }
        public int RoughnessMapLookupChannel { get; set; }
        public int TransparencyMapLookupChannel { get; set; }
        public int DecalTransparencyMapLookupChannel { get; set; }
        public int BumpMapLookupChannel { get; set; }
        /// <summary>
        /// Has no matching lookup property, so Equals compares it unconditionally and it is written
        /// after all the other channels.
        /// </summary>
        public int AtlasMapLookupChannel { get; set; }
        public int AnisotropicMapLookupChannel { get; set; }
        public int AnisotropicRotationMapLookupChannel { get; set; }
        public int FlakeColorMapLookupChannel { get; set; }
        public int FlakeCoverageMapLookupChannel { get; set; }
        public int FlakeRoughnessMapLookupChannel { get; set; }
        public int FlakeSizeMapLookupChannel { get; set; }
        public int FlipFlopAmountLookupChannel { get; set; }
        public int FlipFlopColorLookupChannel { get; set; }
        public int ClearCoatMapLookupChannel { get; set; }
        public int ClearCoatRoughnessMapLookupChannel { get; set; }
        public int ClearCoatNormalMapLookupChannel { get; set; }
        public int EmissiveMapLookupChannel { get; set; }

        /// <summary>
        /// These flags are compared in Equals and form the tail of the binary record, written in
        /// declaration order after ShadowSamplingQuality as one byte each.
        /// </summary>
        public bool ShaderModel3 { get; set; }
        public bool EnableAlphaColorModulation { get; set; }
        public bool ForceTransparencyModulation { get; set; }
        public bool PackedNormals { get; set; }
        public bool EnableOpacityMultiplier { get; set; }
        #endregion

        /// <summary>
        /// Returns false at the first differing field and true only if all checks pass. Float and
        /// enum fields are compared exactly. A lookup's channel counts only when that lookup is
        /// enabled: with DiffuseMapLookup None on both sides, channels 0 and 2 still compare equal,
        /// while with Enable on both they do not. The Lights list is compared last, by count and
        /// then entry by entry.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The is-check also accepts derived types. A null obj returns false before any cast.
            if( null == obj || !(obj is ShaderDescription) )
                return false;

            ShaderDescription other = (ShaderDescription)obj;

            // Delegates to MaterialDescription's own Equals, so material equality follows that
            // type's rules.
            if (!MaterialDescription.Equals(other.MaterialDescription))
                return false;

            if (CanDoAnisotropy != other.CanDoAnisotropy)
                return false;
            if (EnableBakedLightingAO != other.EnableBakedLightingAO)
                return false;
            if (EnableBakedLightingAOTwoSided != other.EnableBakedLightingAOTwoSided)
                return false;
            if (EnableBakedLightingSH != other.EnableBakedLightingSH)
                return false;
            if (EnableBakedLightingSHTwoSided != other.EnableBakedLightingSHTwoSided)
                return false;
            if (EnableReflectionsAsPlanar != other.EnableReflectionsAsPlanar)
                return false;
            if (EnableUncompressedPRT != other.EnableUncompressedPRT)
                return false;
            if (EnableCompressedPRT != other.EnableCompressedPRT)
                return false;
            if (EnableTwoSidedUncompressedPRT != other.EnableTwoSidedUncompressedPRT)
                return false;
            if (EnableTwoSidedCompressedPRT != other.EnableTwoSidedCompressedPRT)
                return false;
            if (EnableTwoSidedCompressedAO != other.EnableTwoSidedCompressedAO)
                return false;
            if (EnablePRTNoShadows != other.EnablePRTNoShadows)
                return false;
            if (EnableSpecularAO != other.EnableSpecularAO)
                return false;
            if (AlphaTestEnable != other.AlphaTestEnable)
                return false;
            if (AlphaTestFunction != other.AlphaTestFunction)
                return false;
            // Exact float comparison: thresholds that differ only in their last bit make the two
            // descriptions unequal.
            if (AlphaTestThreshold != other.AlphaTestThreshold)
                return false;
            if (CameraType != other.CameraType)
                return false;
            if (NumberOfClippingPlanes != other.NumberOfClippingPlanes)
                return false;
            // Element-wise and order-sensitive. Both arrays have the same length because both are
            // sized from the same enum at construction.
            if ( !TextureCoordinateGenerationChannels.SequenceEqual(other.TextureCoordinateGenerationChannels) )
                return false;
            // DiffuseMapLookup, like every other lookup below, compares unconditionally.
            if (DiffuseMapLookup != other.DiffuseMapLookup)
                return false;
            if (SpecularMapLookup != other.SpecularMapLookup)
                return false;
            if (TransparencyMapLookup != other.TransparencyMapLookup)
                return false;
            if (DecalTransparencyMapLookup != other.DecalTransparencyMapLookup)
                return false;
            if (BumpMapLookup != other.BumpMapLookup)
                return false;
            if (AnisotropicMapLookup != other.AnisotropicMapLookup)
                return false;
            if (AnisotropicRotationMapLookup != other.AnisotropicRotationMapLookup)
                return false;
            if (FlakeColorMapLookup != other.FlakeColorMapLookup)
                return false;
            if (FlakeCoverageMapLookup != other.FlakeCoverageMapLookup)
                return false;
            if (FlakeRoughnessMapLookup != other.FlakeRoughnessMapLookup)
                return false;
            if (FlakeSizeMapLookup != other.FlakeSizeMapLookup)
                return false;
            if (FlipFlopAmountLookup != other.FlipFlopAmountLookup)
                return false;
            if (FlipFlopColorLookup != other.FlipFlopColorLookup)
                return false;
            if (ClearCoatMapLookup != other.ClearCoatMapLookup)
                return false;
            if (ClearCoatRoughnessMapLookup != other.ClearCoatRoughnessMapLookup)
                return false;
            if (ClearCoatNormalMapLookup != other.ClearCoatNormalMapLookup)
                return false;
            if (EmissiveMapLookup != other.EmissiveMapLookup)
                return false;

            // The lookup must match before its channel is considered.
            if (MetallicMapLookup != other.MetallicMapLookup)
                return false;
            // The lookups are already known equal here, so testing only this instance's lookup for
            // non-zero is enough. With both Enable and channels 1 vs 3 the result is false; with
            // both None the channels are ignored.
            if (MetallicMapLookup != 0 && MetallicMapLookupChannel != other.MetallicMapLookupChannel ) 
                return false;

            if (RoughnessMapLookup != other.RoughnessMapLookup)
                return false;
            if (RoughnessMapLookup != 0 && RoughnessMapLookupChannel != other.RoughnessMapLookupChannel) 
                return false;

            // The remaining maps follow the same rule, checking the channel only when the lookup,
            // already matched above, is enabled.
            if ( DiffuseMapLookup != 0 && DiffuseMapLookupChannel != other.DiffuseMapLookupChannel ) 
                return false;
            if ( SpecularMapLookup != 0 && SpecularMapLookupChannel != other.SpecularMapLookupChannel ) 
                return false;
            if ( TransparencyMapLookup != 0 && TransparencyMapLookupChannel != other.TransparencyMapLookupChannel ) 
                return false;
            if ( DecalTransparencyMapLookup != 0 && DecalTransparencyMapLookupChannel != other.DecalTransparencyMapLookupChannel ) 
                return false;
            if ( AnisotropicMapLookup != 0 && AnisotropicMapLookupChannel != other.AnisotropicMapLookupChannel ) 
                return false;
            if ( AnisotropicRotationMapLookup != 0 && AnisotropicRotationMapLookupChannel != other.AnisotropicRotationMapLookupChannel ) 
                return false;
            if ( FlakeColorMapLookup != 0 && FlakeColorMapLookupChannel != other.FlakeColorMapLookupChannel ) 
                return false;
            if ( FlakeCoverageMapLookup != 0 && FlakeCoverageMapLookupChannel != other.FlakeCoverageMapLookupChannel ) 
                return false;
            if ( FlakeRoughnessMapLookup != 0 && FlakeRoughnessMapLookupChannel != other.FlakeRoughnessMapLookupChannel ) 
                return false;
            if ( FlakeSizeMapLookup != 0 && FlakeSizeMapLookupChannel != other.FlakeSizeMapLookupChannel ) 
                return false;
            if ( FlipFlopAmountLookup != 0 && FlipFlopAmountLookupChannel != other.FlipFlopAmountLookupChannel ) 
                return false;
            if ( FlipFlopColorLookup != 0 && FlipFlopColorLookupChannel != other.FlipFlopColorLookupChannel ) 
                return false;
            if ( ClearCoatMapLookup != 0 && ClearCoatMapLookupChannel != other.ClearCoatMapLookupChannel ) 
                return false;
            if ( ClearCoatRoughnessMapLookup != 0 && ClearCoatRoughnessMapLookupChannel != other.ClearCoatRoughnessMapLookupChannel ) 
                return false;
            if ( ClearCoatNormalMapLookup != 0 && ClearCoatNormalMapLookupChannel != other.ClearCoatNormalMapLookupChannel ) 
                return false;
            if( EmissiveMapLookup != 0 && EmissiveMapLookupChannel != other.EmissiveMapLookupChannel )
                return false;
            if ( BumpMapLookup != 0 && BumpMapLookupChannel != other.BumpMapLookupChannel ) 
                return false;
            // Compared regardless of any lookup, since no lookup property exists for the atlas.
            if ( AtlasMapLookupChannel != other.AtlasMapLookupChannel ) 
                return false;
            if (ShadowSamplingQuality != other.ShadowSamplingQuality)
                return false;
            if (ShaderModel3 != other.ShaderModel3)
                return false;
            if (EnableAlphaColorModulation != other.EnableAlphaColorModulation)
                return false;
            if (ForceTransparencyModulation != other.ForceTransparencyModulation)
                return false;
            if (PackedNormals != other.PackedNormals)
                return false;
            if (EnableOpacityMultiplier != other.EnableOpacityMultiplier)
                return false;

            // Lights compare (both count and types)
            if (Lights.Count != other.Lights.Count) return false;
            // The counts are already known equal at this point. The loop pairs lights by index, so
            // order matters.
            if (Lights.Count == other.Lights.Count)
            {
                for (int i = 0; i < Lights.Count; i++)
                {
                    if (Lights[i].type != other.Lights[i].type) return false;
                    if (Lights[i].shadowingType != other.Lights[i].shadowingType) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Every field that feeds the hash is also compared in Equals. Equal descriptions therefore
        /// hash equally, provided MaterialDescription's hash agrees with its Equals. Fields are
        /// OR-ed into one int at fixed shifts, and the shifted ranges overlap, so distinct
        /// descriptions can share a hash and Equals makes the final call.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;

            // Id generation (order is important)
            
            hash = hash | ((int)CameraType << 16);
            // For example, 2 lights give 2 << 13 = 16384, and ShadowSamplingQuality 1 gives 1 <<
            // 12 = 4096. Together they make 20480. A quality of 2 would instead set bit 13, the
            // same bit as one light.
            hash = hash | (Lights.Count << 13);
            hash = hash | (ShadowSamplingQuality << 12);
            // Diffuse and Specular share the same shift. Enable (1) on either or both yields 4, so
            // the hash cannot tell which map is enabled.
            hash = hash | ((int)DiffuseMapLookup << 2);
            hash = hash | ((int)SpecularMapLookup << 2);
            // For example, Enable|Invert (3) << 3 = 24. Added to the running example, 20480 | 4 |
            // 24 = 20508. The six lookups shifted by 3 all land on the same bits, and ToneMap ends
            // up at bit 20, above CameraType's shift of 16.
            hash = hash | ((int)MetallicMapLookup << 3);
            hash = hash | ((int)RoughnessMapLookup << 3);
            hash = hash | ((int)ClearCoatMapLookup << 3);
            hash = hash | ((int)AnisotropicRotationMapLookup << 3);
            hash = hash | ((int)FlakeCoverageMapLookup << 3);
            hash = hash | ((int)FlipFlopAmountLookup << 3);
            
            // Continuing the example, 17 * 20508 = 348636 is added to the material hash. In the
            // default unchecked context any overflow wraps rather than throwing.
            return MaterialDescription.GetHashCode() + 17 * hash;
        }

        public override string ToString()
        {
            // The hash is not unique, so two different descriptions can print the same text.
            return "ShaderDescription (" + GetHashCode().ToString() + ")";
        }


        #region Binary Reader/Writer Functions

        /// <summary>
        /// Fills this instance from the stream in exactly the order WriteBinaryData emits. Any
        /// field added or moved must change both methods the same way, or every later value is
        /// misread. A new MaterialDescription replaces the existing reference before reading its
        /// own block. If the stream ends early, BinaryReader throws and the instance is left partly
        /// filled.
        /// </summary>
        internal void ReadBinaryData(BinaryReader reader)
        {
            MaterialDescription = new MaterialDescription();
            MaterialDescription.ReadBinaryData(reader);
            CanDoAnisotropy = reader.ReadBoolean();
            EnableBakedLightingAO = reader.ReadBoolean();
            EnableBakedLightingAOTwoSided = reader.ReadBoolean();
            EnableBakedLightingSH = reader.ReadBoolean();
            EnableBakedLightingSHTwoSided = reader.ReadBoolean();
            EnableReflectionsAsPlanar = reader.ReadBoolean();
            EnableCompressedPRT = reader.ReadBoolean();
            EnableUncompressedPRT = reader.ReadBoolean();
            EnableTwoSidedCompressedPRT = reader.ReadBoolean();
            EnableTwoSidedUncompressedPRT = reader.ReadBoolean();
            EnablePRTNoShadows = reader.ReadBoolean();
            EnableSpecularAO = reader.ReadBoolean();
            AlphaTestEnable = reader.ReadBoolean();
            // Enums arrive as raw Int32 and are cast without checking, so a number outside the
            // enum becomes an undefined value rather than an error.
            AlphaTestFunction = (Compare)reader.ReadInt32();
            AlphaTestThreshold = reader.ReadSingle();
            CameraType = (CameraTypes)reader.ReadInt32();
            NumberOfClippingPlanes = reader.ReadInt32();
            // A count prefix, then two ints per light. For example, a count of 2 is followed by 4
            // ints.
            int numOfLights = reader.ReadInt32();
            for (int i = 0; i < numOfLights; i++)
            {
                ShaderLightDescription light = new ShaderLightDescription();
                light.type = (LightType)reader.ReadInt32();
                light.shadowingType = (ShaderLightShadowingType)reader.ReadInt32();
                // Appended to the existing list, so any lights already present stay in front of
                // the ones read.
                Lights.Add(light);
            }
            DiffuseMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            SpecularMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            TransparencyMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            DecalTransparencyMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            BumpMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            AnisotropicMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            AnisotropicRotationMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            FlakeColorMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            FlakeCoverageMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            FlakeRoughnessMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            FlakeSizeMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            FlipFlopAmountLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            FlipFlopColorLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            ClearCoatMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            ClearCoatRoughnessMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            ClearCoatNormalMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            EmissiveMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            // Metallic and Roughness follow Emissive here rather than their declaration order,
            // matching the writer.
            MetallicMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            RoughnessMapLookup = (ShaderDescription.TextureLookupEnum)reader.ReadInt32();
            DiffuseMapLookupChannel = reader.ReadInt32();
            SpecularMapLookupChannel = reader.ReadInt32();
            TransparencyMapLookupChannel = reader.ReadInt32();
            DecalTransparencyMapLookupChannel = reader.ReadInt32();
            BumpMapLookupChannel = reader.ReadInt32();
            AnisotropicMapLookupChannel = reader.ReadInt32();
            AnisotropicRotationMapLookupChannel = reader.ReadInt32();
            FlakeColorMapLookupChannel = reader.ReadInt32();
            FlakeCoverageMapLookupChannel = reader.ReadInt32();
            FlakeRoughnessMapLookupChannel = reader.ReadInt32();
            FlakeSizeMapLookupChannel = reader.ReadInt32();
            FlipFlopAmountLookupChannel = reader.ReadInt32();
            FlipFlopColorLookupChannel = reader.ReadInt32();
            ClearCoatMapLookupChannel = reader.ReadInt32();
            // The Emissive channel comes before the ClearCoat roughness and normal channels,
            // unlike in the lookup block. WriteBinaryData uses the same order.
            EmissiveMapLookupChannel = reader.ReadInt32();
            ClearCoatRoughnessMapLookupChannel = reader.ReadInt32();
            ClearCoatNormalMapLookupChannel = reader.ReadInt32();
            MetallicMapLookupChannel = reader.ReadInt32();
            RoughnessMapLookupChannel = reader.ReadInt32();
            AtlasMapLookupChannel = reader.ReadInt32();
            // Reads one int per existing array entry; no length is stored. A stream written when
            // the array had a different size misaligns every value after this point.
            for (int i = 0; i < TextureCoordinateGenerationChannels.Length; i++)
                TextureCoordinateGenerationChannels[i] = (TextureCoordinateGenerationEnum)reader.ReadInt32();
            ShadowSamplingQuality = reader.ReadInt32();

            // The trailing flags are one byte each, as written at the end of WriteBinaryData.
            ShaderModel3 = reader.ReadBoolean();
            EnableAlphaColorModulation = reader.ReadBoolean();
            ForceTransparencyModulation = reader.ReadBoolean();
            PackedNormals = reader.ReadBoolean();
            EnableOpacityMultiplier = reader.ReadBoolean();
        }

        /// <summary>
        /// The layout after the material block is: 13 booleans; alpha function, alpha threshold,
        /// camera type and clip plane count (4 bytes each); the light count plus 8 bytes per light;
        /// 19 lookups; 20 channels; one int per coordinate generation entry; shadow quality; and 5
        /// booleans. That comes to 198 + 8·lights + 4·entries bytes. For example, no lights and 10
        /// entries give 238 bytes.
        /// </summary>
        internal void WriteBinaryData(BinaryWriter writer)
        {
            MaterialDescription.WriteBinaryData(writer);
            writer.Write(CanDoAnisotropy);
            writer.Write(EnableBakedLightingAO);
            writer.Write(EnableBakedLightingAOTwoSided);
            writer.Write(EnableBakedLightingSH);
            writer.Write(EnableBakedLightingSHTwoSided);
            writer.Write(EnableReflectionsAsPlanar);
            writer.Write(EnableCompressedPRT);
            writer.Write(EnableUncompressedPRT);
            writer.Write(EnableTwoSidedCompressedPRT);
            writer.Write(EnableTwoSidedUncompressedPRT);
            writer.Write(EnablePRTNoShadows);
            writer.Write( EnableSpecularAO );
            writer.Write(AlphaTestEnable);
            writer.Write((int)AlphaTestFunction);
            writer.Write(AlphaTestThreshold);
            writer.Write((int)CameraType);
            writer.Write(NumberOfClippingPlanes);
            // The count lets the reader know how many type/shadowing pairs follow.
            writer.Write(Lights.Count);
            foreach (ShaderLightDescription light in Lights)
            {
                writer.Write((int)light.type);
                writer.Write((int)light.shadowingType);
            }
            writer.Write((int)DiffuseMapLookup);
            writer.Write((int)SpecularMapLookup);
            writer.Write((int)TransparencyMapLookup);
            writer.Write((int)DecalTransparencyMapLookup);
            writer.Write((int)BumpMapLookup);
            writer.Write( (int)AnisotropicMapLookup );
            writer.Write( (int)AnisotropicRotationMapLookup );
            writer.Write( (int)FlakeColorMapLookup );
            writer.Write( (int)FlakeCoverageMapLookup );
            writer.Write( (int)FlakeRoughnessMapLookup );
            writer.Write( (int)FlakeSizeMapLookup );
            writer.Write( (int)FlipFlopAmountLookup );
            writer.Write( (int)FlipFlopColorLookup );
            writer.Write( (int)ClearCoatMapLookup );
            writer.Write((int)ClearCoatRoughnessMapLookup);
            writer.Write((int)ClearCoatNormalMapLookup);
            writer.Write( (int)EmissiveMapLookup );
            writer.Write( (int)MetallicMapLookup );
            writer.Write( (int)RoughnessMapLookup );
            writer.Write(DiffuseMapLookupChannel);
            writer.Write(SpecularMapLookupChannel);
            writer.Write(TransparencyMapLookupChannel);
            writer.Write(DecalTransparencyMapLookupChannel);
            writer.Write(BumpMapLookupChannel);
            writer.Write( AnisotropicMapLookupChannel );
            writer.Write( AnisotropicRotationMapLookupChannel );
            writer.Write( FlakeColorMapLookupChannel );
            writer.Write( FlakeCoverageMapLookupChannel );
            writer.Write( FlakeRoughnessMapLookupChannel );
            writer.Write( FlakeSizeMapLookupChannel );
            writer.Write( FlipFlopAmountLookupChannel );
            writer.Write( FlipFlopColorLookupChannel );
            writer.Write( ClearCoatMapLookupChannel );
            writer.Write( EmissiveMapLookupChannel );
            writer.Write(ClearCoatRoughnessMapLookupChannel);
            writer.Write(ClearCoatNormalMapLookupChannel);
            writer.Write( MetallicMapLookupChannel );
            writer.Write( RoughnessMapLookupChannel );
            writer.Write(AtlasMapLookupChannel);
            // Only the entries are written, not the length, so the reader relies on its own array
            // having the same size.
            for (int i = 0; i < TextureCoordinateGenerationChannels.Length; i++)
                writer.Write((int)TextureCoordinateGenerationChannels[i]);
            writer.Write(ShadowSamplingQuality);

            writer.Write(ShaderModel3);
            writer.Write(EnableAlphaColorModulation);
            writer.Write(ForceTransparencyModulation);
            writer.Write(PackedNormals);
            writer.Write(EnableOpacityMultiplier);
        }

        #endregion
    }
}
