// Stand-in for the CAD host's interop types: the physically based values of a render material.
namespace SolidWorks.Interop.sldworks
{
  public interface DSPBRMaterial
  {
    int Albedo { get; }
    double Metallic { get; }
    double Roughness { get; }
    double Anisotropy { get; }
    double AnisotropyRotation { get; }
    double Transparency { get; }
    double CutoutOpacity { get; }
    double FlipFlop { get; }
    double IndexOfRefraction { get; }
    double Specular { get; }
    int SpecularTintColor { get; }
    double SheenRoughness { get; }
    int SheenColor { get; }
    double SubsurfaceAnisotropy { get; }
    int EmissionColor { get; }
    double EmissionValue { get; }
    int EmissionEnergyNormalization { get; }
    int EmissionMode { get; }
    double Clearcoat { get; }
    double ClearcoatRoughness { get; }
    int FlipFlopColor { get; }
    int ThinWalled { get; }
    double AttenuationDistance { get; }
    int AttenuationColor { get; }
    int SubsurfaceColor { get; }
    double Translucency { get; }
    int TranslucencyColor { get; }
    double AbbeNumber { get; }
    string SubType { get; }
    double RealViewToDSPBRTextureScale { get; }
    int FlakeColor { get; }
    double FlakeCoverage { get; }
    double FlakeRoughness { get; }
    double FlakeSize { get; }
    double ThinFilm { get; }
    double ThinFilmThickness { get; }
    double ThinFilmIOR { get; }
    string AlbedoTexture { get; }
    string NormalTexture { get; }
    string RoughnessTexture { get; }
    string CutoutOpacityTexture { get; }
    string ClearcoatNormalTexture { get; }
    string FlakeTexture { get; }
    string DisplacementTexture { get; }
    string ThinFilmThicknessTexture { get; }
  }
}
