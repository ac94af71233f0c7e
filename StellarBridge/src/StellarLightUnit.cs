/// <summary>
/// Photometric light units, running from Lumen at 0 to Nit at 3.
/// </summary>
public enum StellarLightUnit
{
    Lumen = 0,
    Candela,
    Lux,
    Nit
}
