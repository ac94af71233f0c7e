/*
 * Quality settings: the rendering method, a RefineUntils termination criterion next to
 * RenderMilliseconds and FrameCount, the render passes to output, and the denoiser flag.
 */
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    public interface IRenderOutputQualitySettings : IRenderOutputSubSettings
    {
        RenderingMethodEnum RenderingMethod { get; set; }

        RefineUntils TerminationCriterion { get; set; }

        long RenderMilliseconds { get; set; }

        uint FrameCount { get; set; }

        RenderLayers RenderPassesOptions { get; set; }

        bool DenoiserEnabled { get; set; }
    }
}
