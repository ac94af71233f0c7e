using System;
using System.Reflection;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;

namespace Daldarix.Raytrace.Neuray.Viewer.Render
{
    /// <summary>
    /// How far an output render refines: until a frame count, a time span or a quality.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class OutputSettings : IOutputSettingsWrite
    {
        public RefineUntils RefineUntil { get; set; }

        public TimeSpan TimeSpan { get; set; }

        public double QualityConstraint { get; set; }

        public int FrameCount { get; set; }
    }
}
