/*
 * Chooses how a greyscale value is taken: alpha, average, luminance or maximum.
 */
namespace Daldarix.Common.Interfaces.Raytrace
{
    public enum GreyscaleSource
    {
        Alpha,
        Average,
        Luminance,
        Maximum
    }
}
