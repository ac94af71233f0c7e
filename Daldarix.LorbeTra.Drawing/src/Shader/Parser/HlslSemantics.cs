/*
 * Enumerates shader semantics: plain names such as POSITION, numbered texture coordinates and
 * render targets, the SV_ system values, and Custom and None at the end.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
    using Daldarix.Common.Base.Types.MetaData;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public enum HlslSemantics : int {
        POSITION,
        NORMAL,
        COLOR,
        COLOR0,
        COLOR1,
        TEXCOORD0,
        TEXCOORD1,
        TEXCOORD2,
        TEXCOORD3,
        TEXCOORD4,
        TEXCOORD5,
        TEXCOORD6,
        TEXCOORD7,
        TEXCOORD8,
        TEXCOORD9,
        TANGENT,
        VFACE,
        VPOS,
        SV_ClipDistance0,
        SV_ClipDistance1,
        SV_ClipDistance2,
        SV_ClipDistance3,
        SV_CullDistance0,
        SV_CullDistance1,
        SV_CullDistance2,
        SV_CullDistance3,
        SV_Coverage,
        SV_Depth,
        /// <summary>
        /// This Label attribute from the metadata namespace attaches the text 1 to SV_IsFrontFace;
        /// SV_PrimitiveID is the only other member here that has a label, and its label is 0.
        /// </summary>
        [Label("1")]
        SV_IsFrontFace,
        SV_Position,
        SV_RenderTargetArrayIndex,
        SV_SampleIndex,
        SV_Target,
        SV_Target0,
        SV_Target1,
        SV_Target2,
        SV_Target3,
        SV_Target4,
        SV_Target5,
        SV_Target6,
        SV_Target7,
        SV_ViewportArrayIndex,
        SV_InstanceID,
        [Label("0")]
        SV_PrimitiveID,
        SV_VertexID,
        SV_DispatchThreadID,
        SV_DomainLocation,
        SV_GroupID,
        SV_GroupIndex,
        SV_GroupThreadID,
        SV_GSInstanceID,
        SV_InsideTessFactor,
        SV_OutputControlPointID,
        SV_TessFactor,
        Custom,
        None,
    }
}
