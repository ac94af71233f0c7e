using Daldarix.Common.Base.Types;
using System;
using System.Reflection;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// This class is used to manipulate color values in a reasonable way.
    /// </summary>
    public class ImageToneMapper
    {
        /// <summary>
        /// These are the types of gamma correction that are supported by this class.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum GammaCorrectionType
        {
            None,
            /// <summary>
            /// Going from 2.2 to 1.0 linearises standard-gamma colours. HdrToStandard does the
            /// inverse.
            /// </summary>
            StandardToHdr,
            HdrToStandard,
        }

        private readonly GammaCorrector gammaCorrector;

        public ImageToneMapper(GammaCorrectionType correctionType)
        {
            switch (correctionType)
            {
                case GammaCorrectionType.None:
                    // With no corrector, AdjustColor only clamps.
                    this.gammaCorrector = null;
                    break;
                case GammaCorrectionType.StandardToHdr:
                    this.gammaCorrector = new GammaCorrector(2.2, 1.0);
                    break;
                case GammaCorrectionType.HdrToStandard:
                    this.gammaCorrector = new GammaCorrector(1.0, 2.2);
                    break;
            }
        }

        /// <summary>
        /// Adjust the color provided.  This may be gamma correction, or any other
        /// pluggable value changes.  All RGBA values will be between [0,1].
        /// </summary>
        /// <param name="colorIn">The color value before adjustment.</param>
        /// <returns>The new color value.</returns>
        public Color4F AdjustColor(Color4F colorIn)
        {
            // Copy the input as more constrained values.
            var colorOut = new Color4F(colorIn.R, colorIn.G, colorIn.B, colorIn.A);

            // Process according to specific instance rules.
            if (this.gammaCorrector != null)
            {
                colorOut = this.gammaCorrector.CorrectColor(colorOut);
            }

            // Final all around processing, which in this case simply clamps values
            // to [0,1].  This enusures all of the output from this class are within
            // this range.
            ConstrainColorToZeroToOneValues(ref colorOut);

            return colorOut;
        }

        /// <summary>
        /// The clamp always runs after correction, so every output channel, alpha included, lies in
        /// [0,1] even for HDR input above 1.
        /// </summary>
        private static void ConstrainColorToZeroToOneValues(ref Color4F color)
        {
            color.R = Math.Min(Math.Max(color.R, 0.0f), 1.0f);
            color.G = Math.Min(Math.Max(color.G, 0.0f), 1.0f);
            color.B = Math.Min(Math.Max(color.B, 0.0f), 1.0f);
            color.A = Math.Min(Math.Max(color.A, 0.0f), 1.0f);
        }
    }
}
