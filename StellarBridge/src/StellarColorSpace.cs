/// <summary>
/// Color space choices with implicit values from sRGB 0 to Custom 5.
/// </summary>
public enum StellarColorSpace
{
    sRGB,
    AdobeRGB,
    ProPhotoRGB,
    ColorMatchRGB,
    CIERGB,
    Custom
}
