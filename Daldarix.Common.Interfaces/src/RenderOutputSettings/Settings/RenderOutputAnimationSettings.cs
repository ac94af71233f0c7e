/*
 * Holds the animation part of a render job's settings: by default a video over a time range, with
 * start and end times both zero until set.
 */
using System;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.RenderOutputSettings.Settings
{
    public class RenderOutputAnimationSettings : IRenderOutputAnimationSettings
    {
        public RenderOutputAnimationType AnimationType { get; set; } = RenderOutputAnimationType.Video;
        public RenderOutputAnimationRange AnimationRange { get; set; } = RenderOutputAnimationRange.TimeRange;
        public TimeSpan AnimationStartTime { get; set; }
        public TimeSpan AnimationEndTime { get; set; }
    }
}
