using System.Reflection;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Warning reported by the renderer when no CPU device can render.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class RendererNoCpuWarningDetails
    {
    }
}
