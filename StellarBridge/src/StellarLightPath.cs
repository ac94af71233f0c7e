/// <summary>
/// Light path components, numbered implicitly from Beauty 0 to Albedo 9.
/// </summary>
public enum StellarLightPath
{
    Beauty,
    Diffuse,
    Specular,
    Glossy,
    Emissive,
    Reflection,
    Refraction,
    IndirectIllumination,
    DirectLight,
    Albedo
}
