/*
 * Tells whether a camera field of view is vertical or horizontal.
 */
namespace Daldarix.Common.Interfaces.Raytrace
{
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    public enum CameraFov { Vertical, Horizontal }
}
