using System.Reflection;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Log of the rendering library.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class RendererLogger
    {
    }
}
