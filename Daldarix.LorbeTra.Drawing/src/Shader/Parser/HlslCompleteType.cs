/*
 * Pairs an HLSL type with optional static and const modifiers and writes them as HLSL source text.
 * ToString joins the modifiers to the keyword that HlslTypeToHlslString returns, so a static const
 * Float4 becomes "static const float4".
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
    public class HlslCompleteType {
        #region Properties

        /// <summary>
        /// Defaults to Void, so a freshly created instance prints "void".
        /// </summary>
        public HlslType Type { get; set; } = HlslType.Void;

        public bool IsConst { get; set; }

        public bool IsStatic { get; set; }

        #endregion Properties


        /// <summary>
        /// The modifiers always come in the fixed order static, then const, and each carries its
        /// own trailing space, so the keyword needs no separator. With both flags set and Matrix44
        /// the result is "static const float4x4".
        /// </summary>
        public override string ToString() {
            var ret = "";

            if (IsStatic)
                ret += "static ";

            if (IsConst)
                ret += "const ";

            return ret + HlslTypeToHlslString(Type);
        }

        /// <summary>
        /// Matrix members map to HLSL float row-by-column names, so Matrix23 gives "float2x3". Only
        /// the two Texture2D variants with a float4 suffix carry an explicit element type. Any enum
        /// value without a case, Int2 excepted as it is listed, returns "notatype" and does not
        /// throw, so a new HlslType member needs a case here to print correctly.
        /// </summary>
        public static string HlslTypeToHlslString(HlslType t) {
            switch (t) {
                case HlslType.Boolean:
                    return "bool";
                case HlslType.Float:
                    return "float";
                case HlslType.Float2:
                    return "float2";
                case HlslType.Float3:
                    return "float3";
                case HlslType.Float4:
                    return "float4";
                case HlslType.Int:
                    return "int";
                case HlslType.Int2:
                    return "int2";
                case HlslType.Int3:
                    return "int3";
                case HlslType.Int4:
                    return "int4";
                case HlslType.Matrix22:
                    return "float2x2";
                case HlslType.Matrix23:
                    return "float2x3";
                case HlslType.Matrix24:
                    return "float2x4";
                case HlslType.Matrix33:
                    return "float3x3";
                case HlslType.Matrix34:
                    return "float3x4";
                case HlslType.Matrix44:
                    return "float4x4";
                case HlslType.Texture1D:
                    return "Texture1D";
                case HlslType.Texture2D:
                    return "Texture2D";
                case HlslType.Texture3D:
                    return "Texture3D";
                case HlslType.TextureCube:
                    return "TextureCube";
                case HlslType.SamplerState:
                    return "SamplerState";
                case HlslType.Void:
                    return "void";
                case HlslType.Texture2D_float4:
                    return "Texture2D<float4>";
                case HlslType.RWTexture2D_float4:
                    return "RWTexture2D<float4>";
                case HlslType.Uint:
                    return "uint";
                case HlslType.Uint2:
                    return "uint2";
                case HlslType.Uint3:
                    return "uint3";
            }

            return "notatype";
        }
    }
}
