/*
 * Declares one raster rendering call that takes render options and a whenComplete callback.
 */
using System;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.RasterRender
{
    public interface IRasterRenderer
    {
        void DoRasterRendering(RenderingOptionsViewModel renderOptions, Action whenComplete);
    }
}
