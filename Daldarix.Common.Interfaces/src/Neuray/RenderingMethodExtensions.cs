using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.Interfaces.Neuray
{
    /// <summary>
    /// The renderer an INeurayApi creates for a rendering method.
    /// </summary>
    public static class RenderingMethodExtensions
    {
        /// <summary>
        /// The fast and preview methods render with the interactive renderer ("irt"), the others with the
        /// photoreal one ("iray").
        /// </summary>
        public static string ToRendererName(this RenderingMethodEnum renderingMethod)
        {
            switch (renderingMethod)
            {
                case RenderingMethodEnum.Fast:
                case RenderingMethodEnum.Raster:
                    return "irt";
                default:
                    return "iray";
            }
        }
    }
}
