using System;
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// How finely a surface is tessellated: a quality between 0 and 1, or advanced tolerances that
    /// replace it. Quality 0 gives a distance tolerance of 0.5, 0.5 about 0.0316 and 1 about 0.002.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TessellationSettings
    {
        /// <summary>
        /// The tolerances a tessellator works to.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public class AdvancedTessellationSettings
        {
            public double DistTolerance { get; set; }
            public double NormalAngleTolerance { get; set; }
            public double MaxEdgeLength { get; set; }
        }

        private AdvancedTessellationSettings advancedSettings;

        public TessellationSettings(float tessellationQuality)
        {
            TessellationQuality = tessellationQuality;
        }

        public float TessellationQuality { get; set; }

        public void UseAdvancedSettings(AdvancedTessellationSettings settings)
        {
            advancedSettings = settings;
        }

        public void ClearAdvancedSettings()
        {
            advancedSettings = null;
        }

        /// <summary>
        /// The advanced tolerances in use, else those the quality gives.
        /// </summary>
        public AdvancedTessellationSettings GetAdvancedSettings()
        {
            return advancedSettings ?? CalcAdvancedFromTq(TessellationQuality);
        }

        /// <summary>
        /// Only the distance follows the quality; angle and edge length are left unbounded (0).
        /// </summary>
        public static AdvancedTessellationSettings CalcAdvancedFromTq(float tessellationQuality)
        {
            return new AdvancedTessellationSettings
            {
                DistTolerance = 0.5 * Math.Pow(0.1, tessellationQuality * 2.4),
                NormalAngleTolerance = 0,
                MaxEdgeLength = 0
            };
        }

        /// <summary>
        /// The inverse of CalcAdvancedFromTq, from the distance tolerance, clamped to 0..1.
        /// </summary>
        public static float CalcTqFromAdvanced(AdvancedTessellationSettings settings)
        {
            return Math.Min(Math.Max((float)(Math.Log(2 * settings.DistTolerance) / Math.Log(0.1) / 2.4), 0), 1);
        }
    }
}
