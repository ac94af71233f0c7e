using System.Reflection;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Driver warning reported by the renderer when it starts.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class RendererApiDriverWarningDetails
    {
    }
}
