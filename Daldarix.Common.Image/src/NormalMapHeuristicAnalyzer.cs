using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Imaging.Types;
using System;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// This class is used to guess certain characteristics of images.
    /// </summary>
    public class NormalMapHeuristicAnalyzer
    {
        public static bool DoesRequireNormalConversion(Daldarix.Exchange.Imaging.Types.Image assetImage)
        {
            float fSampledMembership = 0.0f;
            // Sampling a fixed 128 texels keeps the cost the same for any image size.
            int sampleCount = 128;
            float fThreshold = 0.2f;

            // build out a random sample set for this heuristic
            // we use a seed function here to ensure that every thread
            // is on the same wavelength for consistency.
            Random rnd = new Random(12345);

            for (var sampleCounter = 0; sampleCounter < sampleCount; ++sampleCounter)
            {
                // NextDouble is below 1, so the index stays below Width and Height and in range.
                var sampleX = (int)(rnd.NextDouble() * assetImage.PrimaryImageBuffer.Width);
                var sampleY = (int)(rnd.NextDouble() * assetImage.PrimaryImageBuffer.Height);

                Color4F texel = PixelAccessor.GetPixel(assetImage.PrimaryImageBuffer, sampleX, sampleY);

                fSampledMembership += CalculateNormalMapHeuristicValue(texel);
            }

            fSampledMembership /= sampleCount;

            // On average the sampled texels must be more than 0.2 away from unit length for the
            // image to be flagged.
            if (fSampledMembership > fThreshold)
            {
                return true;
            }

            return false;
        }

        private static float CalculateNormalMapHeuristicValue(Daldarix.Common.Base.Types.Color4F texel)
        {
            // Convert from TS space [0,1] to [-1,1].
            Float3 v = new Float3((texel.r - 0.5f) * 2.0f, (texel.g - 0.5f) * 2.0f, (texel.b - 0.5f) * 2.0f);

            // This value is the range of discrepancy from a unit vector,
            // where closer to zero is it being more accurate as a normal map.
            return Math.Abs(v.Magnitude() - 1.0f);
        }
    }
}
