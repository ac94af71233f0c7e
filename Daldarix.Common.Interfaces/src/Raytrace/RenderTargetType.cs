/*
 * Ldr and Hdr color, label, alpha and depth render targets.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Raytrace
{
    [Obfuscation(Exclude = true)]
    public enum RenderTargetType
    {
        Ldr,
        Hdr,
        Label,
        Alpha,
        Depth,
    }
}
