/*
 * Two raytrace canvas kinds, Result and Bsdf_Weight, valued 0 and 1.
 */
namespace Daldarix.Common.Interfaces.Raytrace
{
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    public enum CanvasTypes
    {
        Result,
        Bsdf_Weight
    }
}
