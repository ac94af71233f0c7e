/*
 * Kinds of output a render target can hold, from Ldr (0) and Hdr through ShadowMattePainter (7).
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true)]
    public enum RenderTargetType
    {
        Ldr,
        Hdr,
        Label,
        Alpha,
        Depth,
        Normal,
        BackgroundOnly,
        ShadowMattePainter
    }
}
