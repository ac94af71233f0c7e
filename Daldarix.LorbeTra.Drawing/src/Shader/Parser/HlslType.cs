/*
 * Lists data types used in shader code: scalars and vectors, matrices, textures and a sampler
 * state, Boolean and Void, two float4 texture variants, and unsigned integers.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
    using System.Reflection;

    /// <summary>
    /// Enumeration of HLSL data types.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum HlslType {
        Float,
        Float2,
        Float3,
        Float4,
        Int,
        Int2,
        Int3,
        Int4,
        Matrix22,
        Matrix23,
        Matrix24,
        Matrix33,
        Matrix34,
        Matrix44,
        Texture1D,
        Texture2D,
        Texture3D,
        TextureCube,
        SamplerState,
        Boolean,
        Void,
        Texture2D_float4,
        RWTexture2D_float4,
        /// <summary>
        /// Values are implicit, so the order here fixes each number: Uint is 23, Uint2 is 24 and
        /// Uint3 is 25, after the texture variants at 21 and 22.
        /// </summary>
        Uint,
        Uint2,
        Uint3,
    }
}
