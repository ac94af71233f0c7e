/// <summary>
/// Material kinds numbered implicitly from Matte at 0; Count, the last member, equals 27, the
/// number of kinds before it, and adding a kind before Count raises it by one.
/// </summary>
public enum StellarMaterialType
{
    Matte = 0,
    Glass,
    ThinGlass,
    Metal,
    MetallicPaint,
    SolidPaint,
    Plastic,
    Textile,
    Generic,
    LinearLightScanner,
    Leather,
    Emissive,
    Display,
    Look2,
    AxFSVBRDF,
    AxFCarPaint2,
    VisuEVisuPBR,
    VisuEVisuPBR2021X,
    VisuEVisuPBR2022X,
    VisuEVisuPBR2025X,
    VisuBasic,
    TransparentGround,
    GraphicAttributeSet,
    GenericBlinn,
    AreaLight,
    SolarLoad,
    Volumetric,
    Count
}
