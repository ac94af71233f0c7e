using System.Reflection;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;
using System;

namespace Daldarix.Exchange.Scene.Types
{
    /// <summary>
    /// SRF compatible image settings
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class TextureData
    {
        /// <summary>
        /// Address types of a texture.
        /// </summary>
        [DataContract]
        [Obfuscation(Exclude = true)]
        public enum AddressType
        {
            /// <summary>
            /// Members of these enums are serialized by name through EnumMember; renaming one
            /// breaks reading data written with the old name.
            /// </summary>
            [EnumMember] Border,
            [EnumMember] Clamp,
            [EnumMember] Mirror,
            [EnumMember] MirrorOnce,
            [EnumMember] Wrap,
        };

        /// <summary>
        /// Filter types of a texture.
        /// </summary>
        [DataContract]
        [Obfuscation(Exclude = true)]
        public enum FilterType
        {
            /// <summary>
            /// Min, mag and mip filters all default to Linear, not to this first member.
            /// </summary>
            [EnumMember] Anisotropic,
            /// <summary>
            /// The gaussian quad filter is equivalent to Gaussian weights (as are used by OpenGL when
            /// bicubic texture filtering is selected) in 3DSMax.
            /// </summary>
            [EnumMember] GaussianQuad,
            [EnumMember] Linear,
            [EnumMember] None,
            [EnumMember] Point,
            /// <summary>
            /// Linear filter modified by the pyramidal quad filter approximation.
            /// </summary>
            [EnumMember] PyramidalQuad,
        };

        /// <summary>
        /// Types of supported procedural mapping used by the SPR MR texture node.
        /// </summary>
        [DataContract]
        [Obfuscation(Exclude = true)]
        public enum ProceduralMappingType
        {
            /// <summary>
            /// None must stay first here so a zero-initialised value means no procedural mapping.
            /// </summary>
            [EnumMember] None,
            [EnumMember] Box,
            [EnumMember] Cylinder,
            [EnumMember] Sphere,
            [EnumMember] Ortho,
            [EnumMember] Radial,
            [EnumMember] Perspective,
            [EnumMember] Screen,
            [EnumMember] Center,
            [EnumMember] PieChart,
            [EnumMember] FollowPackageYAxis,
            [EnumMember] FollowProjection,
            [EnumMember] FollowPart,
            [EnumMember] Planar,
            [EnumMember] Axisymmetric,
        };

        /// <summary>
        /// UV transform types supported for application to the base UVW coordinate array in the SPR MR texture node.
        /// </summary>
        /// <remarks>
        /// The general DCC tool approach is to scale and then rotate the UV coordinates, but we default support
        /// for Alias Maya's convention which works differently. The difference is that Maya computes the
        /// shift based on the scale value for the texture in question. Users at Alias who require this should
        /// set UV coord transform type to particular enum value. <para />
        /// NOTE: all other DCC's will work using the default value.
        /// </remarks>
        [DataContract]
        [Obfuscation(Exclude = true)]
        public enum UvTransformType
        {
            /// <summary>
            /// The default, shift to the mid, apply rotation and then apply offset such that final scale values are in the 0-1 range.
            /// </summary>
            [EnumMember] MidrotateOffsetScale,
            /// <summary>
            /// The legacy method, in which the order of scale rotate offset is used for this texture.
            /// </summary>
            [EnumMember] ScaleRotateOffset,
            [EnumMember] _2DTransform,
            [EnumMember] _3DTransform,
            [EnumMember] Triplanar,
            [EnumMember] Custom,
            [EnumMember] Baked,
            [EnumMember] Interactive,
            [EnumMember] Ignore,
            [EnumMember] Build
        };

        /// <summary>
        /// Defaults describe an identity texture: unit gain, tiling, gamma and saturation, zero
        /// shift, offset and rotation, so a texture with nothing set leaves the image unchanged and
        /// repeats once over 0-1 UVs.
        /// </summary>
        public TextureData()
        {
            IsActive = true;
            UseDiffuseTextureSource = false;
            UseDiffuseTextureSettings = false;
            Amplification = 1f;
            TileS = 1f;
            TileT = 1f;
            ShiftS = 0f;
            ShiftT = 0f;
            Rotation = 0f;
            ColorGainRgb = new Float3(1,1,1);
            ColorOffsetRgb = Float3.Origin;
            GammaCorrection = 1f;
            EnableGreyscaleOperation = false;
            EnableInversion = false;
            EnableTransparencyFromAlpha = false;
            EnableTransparentBorder = false;
            EnableModulation = false;
            EnableAlphaToColor = false;
            AddressU = AddressType.Wrap;
            AddressV = AddressType.Wrap;
            AddressW = AddressType.Wrap;
            MinFilter = FilterType.Linear;
            MagFilter = FilterType.Linear;
            MipFilter = FilterType.Linear;
            // Negative bias moves mip selection toward the more detailed level; -1 is kept here as
            // the standard default.
            MipBias = -1f; // Default behaviour and matches kStdMipBiasValue = -1.0f; ---- > TEXTURE_Functions.h
            // Border colour is white with zero alpha, so Border addressing samples transparent
            // outside the 0-1 range.
            BorderColorRgba = new Float4(1,1,1,0);
            DoNormalMapConversion = false;
            DoNormalMapHeuristicCheck = false;
            ProceduralMapping = ProceduralMappingType.None;
            // Identity transform leaves procedural coordinates unchanged while mapping is None or
            // first enabled.
            ProceduralMappingTransform = Matrix44.Identity;
            // Levels default to a pass-through: input 0-1 maps to output 0-1 with gamma 1.
            InputWhite = 1.0f;
            InputBlack = 0.0f;
            InputGamma = 1.0f;
            OutputBlack = 0.0f;
            OutputWhite = 1.0f;
            Saturation = 1.0f;
        }
        /// <summary>
        /// Source and guid have no default; a null Source or empty Guid is left as is when not
        /// supplied.
        /// </summary>
        [DataMember] public Uri Source { get; set; }
        [DataMember] public Guid guid { get; set; }

        [DataMember] public bool IsActive { get; set; }
        [DataMember] public bool UseDiffuseTextureSettings { get; set; }
        [DataMember] public bool UseDiffuseTextureSource { get; set; }

        [DataMember] public float Amplification { get; set; }
        
        [DataMember] public Float3 ColorGainRgb { get; set; }
        [DataMember] public Float3 ColorOffsetRgb { get; set; }
        [DataMember] public float GammaCorrection { get; set; }
        [DataMember] public float Saturation { get; set; }
        [DataMember] public float InputBlack { get; set; }
        [DataMember] public float InputWhite { get; set; }
        [DataMember] public float InputGamma { get; set; }
        [DataMember] public float OutputBlack { get; set; }
        [DataMember] public float OutputWhite { get; set; }
        [DataMember] public float TileS { get; set; }
        [DataMember] public float TileT { get; set; }
        [DataMember] public float ShiftS { get; set; }
        [DataMember] public float ShiftT { get; set; }
        [DataMember] public float Rotation { get; set; }
        /// <summary>
        /// Not set in the constructor, so it holds the first enum member, MidrotateOffsetScale;
        /// reordering the enum changes that default and the meaning of stored numeric values.
        /// </summary>
        [DataMember] public UvTransformType UvTransform { get; set; }
        /// <summary>
        /// Also left false by default, unlike the others it is not assigned explicitly.
        /// </summary>
        [DataMember] public bool FlipSourceVCoordinates { get; set; }
        [DataMember] public bool EnableModulation { get; set; }
        [DataMember] public bool EnableInversion { get; set; }
        [DataMember] public bool EnableTransparencyFromAlpha { get; set; }
        [DataMember] public bool EnableTransparentBorder { get; set; }
        [DataMember] public bool EnableGreyscaleOperation { get; set; }
        [DataMember] public bool EnableAlphaToColor { get; set; }
        [DataMember] public AddressType AddressU { get; set; }
        [DataMember] public AddressType AddressV { get; set; }
        [DataMember] public AddressType AddressW { get; set; }
        [DataMember] public FilterType MinFilter { get; set; }
        [DataMember] public FilterType MagFilter { get; set; }
        [DataMember] public FilterType MipFilter { get; set; }
        [DataMember] public float MipBias { get; set; }
        [DataMember] public Float4 BorderColorRgba { get; set; }
        [DataMember] public bool DoNormalMapConversion { get; set; }
        [DataMember] public bool DoNormalMapHeuristicCheck { get; set; }
        [DataMember] public ProceduralMappingType ProceduralMapping { get; set; }
        [DataMember] public Matrix44 ProceduralMappingTransform { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow: struct members are copied, but Source is a shared Uri
        /// instance between original and clone.
        /// </summary>
        public TextureData Clone() { return (TextureData) MemberwiseClone(); }
    }
}
