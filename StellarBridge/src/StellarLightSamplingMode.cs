/// <summary>
/// Light sampling strategy: Equal is zero and Proportional is one.
/// </summary>
public enum StellarLightSamplingMode
{
    Equal = 0,
    Proportional
}
