/*
 * Raises the red, green and blue channels of a Color4F to one power fixed at construction, gammaIn
 * divided by gammaOut, and leaves alpha unraised.
 */
using Daldarix.Common.Base.Types;
using System;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Common.Image
{
    public class GammaCorrector
    {
        private readonly double gammaCorrectionExponent;

        public GammaCorrector(double gammaIn, double gammaOut)
        {
            this.gammaCorrectionExponent = gammaIn / gammaOut;
        }

        public Color4F CorrectColor(Color4F colorIn)
        {
            // An exponent of exactly 1 returns the input as is. Otherwise negative channels, alpha
            // included, become 0; e.g. exponent 2.2 turns r 0.5 into about 0.22.
            if (gammaCorrectionExponent == 1d)
            {
                return colorIn;
            }

            return new Color4F()
            {
                r = colorIn.r < 0 ? 0 : (float)Math.Pow(colorIn.r, gammaCorrectionExponent),
                g = colorIn.g < 0 ? 0 : (float)Math.Pow(colorIn.g, gammaCorrectionExponent),
                b = colorIn.b < 0 ? 0 : (float)Math.Pow(colorIn.b, gammaCorrectionExponent),
                a = colorIn.a < 0 ? 0 : colorIn.a,
            };
        }

    }
}
