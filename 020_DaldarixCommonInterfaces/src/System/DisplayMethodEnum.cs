using System.Reflection;

namespace Daldarix.Common.Interfaces.System
{
    [Obfuscation(Exclude = true)]
    public enum DisplayMethodEnum
    {
        /// <summary>
        /// Raster is the fast preview, Render is ray tracing, and Hybrid combines the two.
        /// </summary>
        Raster,
        Hybrid,
        Render,
        Disk,
    }
}
