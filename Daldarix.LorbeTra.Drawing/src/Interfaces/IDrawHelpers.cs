using System.Reflection;
using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// Helper methods used widely through the drawing system at a low level.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDrawHelpers
    {
        /// <summary>
        /// Gets a value indication for a given format and set of render target flags whether it is supported on the current adapter context
        /// </summary>
        /// <param name="format"></param>
        /// <param name="cube"></param>
        /// <returns></returns>
        bool CanRenderTo(Format format, bool cube);
    }
}
