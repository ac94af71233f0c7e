/// <summary>
/// Distance versus depth choice, with Distance as the zero value.
/// </summary>
public enum StellarDistanceMode
{
    Distance = 0,
    Depth
}
