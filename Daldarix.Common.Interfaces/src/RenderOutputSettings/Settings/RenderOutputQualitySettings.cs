/*
 * Holds the quality part of a render job's settings: the rendering method, the termination
 * criterion, a millisecond value of 60000 (one minute), a frame count of 100, extra render layers
 * and the denoiser switch.
 */
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.RenderOutputSettings.Settings
{
    public class RenderOutputQualitySettings : IRenderOutputQualitySettings
    {
        public RenderingMethodEnum RenderingMethod { get; set; } = RenderingMethodEnum.Accurate;
        public RefineUntils TerminationCriterion { get; set; } = RefineUntils.FrameCount;
        public long RenderMilliseconds { get; set; } = 60000;
        public uint FrameCount { get; set; } = 100;
        public RenderLayers RenderPassesOptions { get; set; } = RenderLayers.None;
        public bool DenoiserEnabled { get; set; }
    }
}
