/*
 * Pixel formats for render-target data, from 8-bit RGB(A) to 32-bit float, depth, vector and
 * integer object-id layouts.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Raytrace
{
    [Obfuscation(Exclude = true)]
    public enum PixelFormats
    {
        Rgb_8,
        Rgba_8,
        Rgb_32F,
        Rgba_32F,
        Scalar_32F,
        Depth_32F,
        Vector3_32F,
        Unit3_32F,
        ObjectId1_32Int,
        Rgba0_8
    }
}
