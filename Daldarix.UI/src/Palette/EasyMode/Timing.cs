using System;

namespace Daldarix.UI.Palette.EasyMode
{
    /// <summary>
    /// Timings shared by the floating palettes and the presentation toolbar.
    /// </summary>
    public static class Timing
    {
        /// <summary>
        /// How long after the mouse leaves a palette it starts to fade.
        /// </summary>
        public static TimeSpan FadeDelay { get; } = TimeSpan.FromSeconds(2);
    }
}
