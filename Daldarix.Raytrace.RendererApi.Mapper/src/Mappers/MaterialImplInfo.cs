/*
 * Carries the result of mapping a material: its shader graph, the Guids of the textures it
 * references, the parameter names for each texture slot and for bump enabling, and an override
 * flag.
 */
using Daldarix.Common.Base.Collections;
using SRT = Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class MaterialImplInfo
    {
        public SRT.ShaderGraph shaderGraph { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new instance never holds null here.
        /// </summary>
        public GuidList TextureReferencesGuidList { get; set; } = new GuidList();

        public string DiffuseTextureParameter { get; set; }
        public string MetallicTextureParameter { get; set; }
        public string RoughnessTextureParameter { get; set; }
        public string SpecularTextureParameter { get; set; }
        public string AnisoTextureParameter { get; set; }
        public string TransparencyTextureParameter { get; set; }
        public string BumpTextureParameter { get; set; }
        public string DisplacementTextureParameter { get; set; }
        public string BumpEnableParameter { get; set; }
        public bool MaterialOverriden { get; set; }
    }
}
