/*
 * Animation part of the render output settings: animation type, range choice, and start and end
 * times as TimeSpan values.
 */
using System;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.Controls;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    public interface IRenderOutputAnimationSettings : IRenderOutputSubSettings
    {
        RenderOutputAnimationType AnimationType { get; set; }

        RenderOutputAnimationRange AnimationRange { get; set; }

        TimeSpan AnimationStartTime { get; set; }

        TimeSpan AnimationEndTime { get; set; }
    }
}
