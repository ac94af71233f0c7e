/*
 * Holds the parameters of a physically based appearance on top of AppearanceProps, as plain
 * settable properties with no logic. Colors default to white (1, 1, 1), except SubsurfaceColor and
 * TranslucencyColor, which default to black. Numbers default to zero unless given a value, such as
 * Ior 1.5, ThinFilmThickness 0.4, ThinFilmIor 1.3, F_0 0.02 and Rv2DspbrTextureScale 1. Texture
 * properties are strings that stay null until assigned, and MaterialSubType starts as "generic".
 */
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.SolidWorksUtils
{
    public class DspbrAppearanceProps : AppearanceProps
    {
        public float AbbeNumber { get; set; }
        public Float3 Albedo { get; set; } = new Float3(1f, 1f, 1f);
        public string AlbedoTexture { get; set; }
        public float Anisotropy { get; set; }
        public float AnisotropyRotation { get; set; }
        public float AttenuationDistance { get; set; }
        public Float3 AttenuationColor { get; set; } = new Float3(1f, 1f, 1f);
        public float Clearcoat { get; set; }
        public float ClearcoatRoughness { get; set; }
        public float CutoutOpacity { get; set; }
        public string CutoutOpacityTexture { get; set; }
        public float Displacement { get; set; }
        /// <summary>
        /// EmissionEnergyNormalization, EmissionMode and ThinWalled are plain ints, so any integer
        /// is kept as given.
        /// </summary>
        public int EmissionEnergyNormalization { get; set; }
        public Float3 EmissionColor { get; set; } = new Float3(1f, 1f, 1f);
        public int EmissionMode { get; set; }
        public float EmissionValue { get; set; }
        public float FlakeCoverage { get; set; }
        public Float3 FlakeColor { get; set; } = new Float3(1f, 1f, 1f);
        public float FlakeRoughness { get; set; }
        public float FlakeSize { get; set; }
        public float FlipFlop { get; set; }
        public Float3 FlipFlopColor { get; set; } = new Float3(1f, 1f, 1f);
        public float Ior { get; set; } = 1.5f;
        public float Metallic { get; set; }
        public string NormalTexture { get; set; }
        public float DspbrRoughness { get; set; }
        public string RoughnessTexture { get; set; }
        public float SheenRoughness { get; set; }
        public Float3 SheenColor { get; set; } = new Float3(1f, 1f, 1f);
        public float Specular { get; set; }
        public Float3 SpecularTint { get; set; } = new Float3(1f, 1f, 1f);
        public float SubsurfaceAnisotropy  { get; set; }
        public Float3 SubsurfaceColor { get; set; } = new Float3(0f,0f,0f);
        public int ThinWalled  { get; set; }
        public float Translucency { get; set; }
        public Float3 TranslucencyColor { get; set; } = new Float3(0f, 0f, 0f);
        public float Transparency { get; set; }
        public float ThinFilm { get; set; }
        public float ThinFilmThickness { get; set; } = 0.4f;
        public float ThinFilmIor { get; set; } = 1.3f;
        public string MaterialSubType { get; set; } = "generic";
        public string MetallicTexture { get; set; }
        public string ClearcoatNormalTexture { get; set; }
        public string FlakeTexture { get; set; }
        public string DisplacementTexture { get; set; }
        public string ThinFilmThicknessTexture { get; set; }
        public float F_0 { get; set; } = 0.02f;
        public float Rv2DspbrTextureScale { get; set; } = 1.0f;
    }
}
