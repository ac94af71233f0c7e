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

        /// <summary>
        /// The ray-traced display modes of the neuray viewport (042): the renderer delivers frames
        /// itself, frames are queued one after another up to the sample count, or they are queued once
        /// the scene has stopped changing; and drawing without the renderer.
        /// </summary>
        Interactive,
        ProgressiveSamples,
        FastIterations,
        SoftwareDrawing,
    }
}
