/*
 * Holds camera postprocessing settings for exposure, white balance, highlight and black shaping,
 * saturation, vignette, bloom and gamma, with defaults set in the constructor. Clone gives a
 * memberwise copy, and Equals compares the settings within a small float tolerance.
 * ForwardProcessColor applies a fixed chain of color steps using only white point, exposure, burn
 * highlights, saturation and crush blacks. It never reads Enabled, Vignette, the bloom values,
 * Brightness or GammaCorrection.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Drawing
{
    /// <summary>
    /// This class holds data regarding to the camera postprocessing options
    /// </summary>
    [Serializable]
    public class CameraPostprocessingData : ICloneable
    {
        /// <summary>
        /// Tolerance for Equals: two float settings that differ by less than 0.00001 count as
        /// equal.
        /// </summary>
        private const float Epsilon = 0.00001f;

        public bool Enabled { get; set; }
        public Color3F WhitePoint { get; set; }
        public float Vignette { get; set; }
        public float CrushBlacks { get; set; }
        public float BurnHighlights { get; set; }
        public float Saturation { get; set; }
        public float Cm2Factor { get; set; }
        public float FilmIso { get; set; }
        public float CameraShutter { get; set; }
        public float FNumber { get; set; }

        // these are for bloom filter
        public bool EnableBloomFilter { get; set; }
        public float BloomIntensity { get; set; }
        public float BloomRadius { get; set; }
        public float BloomThreshold { get; set; }

        // these are gamma controls
        public float Brightness { get; set; }
        public float GammaCorrection { get; set; }

        /// <summary>
        /// With these defaults the highlight, saturation and crush steps of ForwardProcessColor
        /// leave a color unchanged. Burn 1 gives c*(1+c)/(1+c)=c, saturation 1 keeps the channel,
        /// and crush 0 gives p=1, so c*d+c*(1-d)=c. Only white balance and exposure then scale the
        /// color.
        /// </summary>
        public CameraPostprocessingData()
        {
            Enabled = false;
            WhitePoint = Color3F.White;
            Vignette = 0;
            CrushBlacks = 0;
            BurnHighlights = 1;
            Saturation = 1;
            Cm2Factor = 1.0f;
            FilmIso = 100.0f;
            CameraShutter = 1;
            FNumber = 1;
            // these are for bloom filter
            EnableBloomFilter = false;
            BloomIntensity = 1.0f;
            BloomRadius = 0.1f;
            BloomThreshold = 0.9f;
            //gamma controls
            Brightness = 1.0f;
            GammaCorrection = 2.2f;
        }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies every property's backing field into a new instance of the same
        /// runtime type.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion 

        /// <summary>
        /// Requires the exact same runtime type, not just a subclass. Floats match within Epsilon,
        /// flags must be equal, and the white point is compared one channel at a time.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            CameraPostprocessingData data = (CameraPostprocessingData)obj;

            return Math.Abs(data.BurnHighlights - BurnHighlights) < Epsilon &&
                   Math.Abs(data.CameraShutter - CameraShutter) < Epsilon &&
                   Math.Abs(data.Cm2Factor - Cm2Factor) < Epsilon &&
                   Math.Abs(data.CrushBlacks - CrushBlacks) < Epsilon &&
                   data.Enabled == Enabled &&
                   Math.Abs(data.FilmIso - FilmIso) < Epsilon &&
                   Math.Abs(data.FNumber - FNumber) < Epsilon &&
                   Math.Abs(data.Vignette - Vignette) < Epsilon &&
                   Math.Abs(data.Saturation - Saturation) < Epsilon &&
                   Math.Abs(data.WhitePoint.R - WhitePoint.R) < Epsilon &&
                   Math.Abs(data.WhitePoint.G - WhitePoint.G) < Epsilon &&
                   Math.Abs(data.WhitePoint.B - WhitePoint.B) < Epsilon &&
                   data.EnableBloomFilter == EnableBloomFilter &&
                   Math.Abs(data.BloomIntensity - BloomIntensity) < Epsilon &&
                   Math.Abs(data.BloomRadius - BloomRadius) < Epsilon &&
                   Math.Abs(data.BloomThreshold - BloomThreshold) < Epsilon &&
                   Math.Abs(data.Brightness - Brightness) < Epsilon &&
                   Math.Abs(data.GammaCorrection - GammaCorrection) < Epsilon;
        }

        /// <summary>
        /// XORs the hashes of seven of the compared settings. White point, saturation, vignette,
        /// bloom and gamma values do not affect the result.
        /// </summary>
        public override int GetHashCode()
        {
            return BurnHighlights.GetHashCode() ^ CameraShutter.GetHashCode() ^ Cm2Factor.GetHashCode() ^ CrushBlacks.GetHashCode() ^ Enabled.GetHashCode() ^ FilmIso.GetHashCode() ^ FNumber.GetHashCode();
        }

        #region Color processing

        /// <summary>
        /// Scales the color by inverse white point and exposure, compresses highlights, blends
        /// toward luminance for saturation, clamps negatives, then darkens dark colors. The color
        /// is returned and WhitePoint itself is not reassigned.
        /// </summary>
        public Color3F ForwardProcessColor(Color3F color)
        {
            // Inverts each white point channel; a channel of zero or below becomes 1 so there is
            // no division by zero.
            Color3F w = WhitePoint;
            if (w.R > 0.0)
            {
                w.R = 1.0f / w.R;
            }
            else
            {
                w.R = 1.0f;
            }

            if (w.G > 0.0)
            {
                w.G = 1.0f / w.G;
            }
            else
            {
                w.G = 1.0f;
            }

            if (w.B > 0.0)
            {
                w.B = 1.0f / w.B;
            }
            else
            {
                w.B = 1.0f;
            }
            // Divides the inverted white by its CalcLuminance value.
            float L = w.CalcLuminance();
            w.R /= L;
            w.G /= L;
            w.B /= L;

            float cm2_ev;
            float inv_shutter = 1.0f / CameraShutter;
            // Exposure factor is Cm2Factor*0.16981132*ISO/shutter/(15.4*N^2). With defaults (1,
            // 100, 1, 1) this is 16.981132/15.4, about 1.103. An ISO of zero or below uses
            // Cm2Factor alone. A shutter of zero makes inv_shutter infinite, because float
            // division does not throw.
            if (FilmIso > 0.0)
            {
                cm2_ev = Cm2Factor * (0.16981132f) * (FilmIso * (inv_shutter) / (15.4f * FNumber * FNumber));
            }
            else
            {
                cm2_ev = Cm2Factor;
            }
            color.R = color.R * w.R * cm2_ev;
            color.G = color.G * w.G * cm2_ev;
            color.B = color.B * w.B * cm2_ev;

            // Each channel becomes c*(1+c*B)/(1+c). B=1 leaves it unchanged. B=0 compresses it to
            // c/(1+c), so 1 becomes 0.5 and 3 becomes 0.75.
            color.R *= ((1.0f + color.R * BurnHighlights) / (1.0f + color.R));
            color.G *= ((1.0f + color.G * BurnHighlights) / (1.0f + color.G));
            color.B *= ((1.0f + color.B * BurnHighlights) / (1.0f + color.B));

            // Linear blend between the channel and luminance Y. Saturation 0 gives grey Y, and
            // values above 1 extrapolate and can push channels below zero.
            float Y = color.CalcLuminance();
            float one_minus_s = 1.0f - Saturation;
            color.R = color.R * Saturation + Y * (one_minus_s);
            color.G = color.G * Saturation + Y * (one_minus_s);
            color.B = color.B * Saturation + Y * (one_minus_s);

            // Negatives are clamped here because Math.Pow with the fractional exponent below, and
            // the square root of luminance, would return NaN for negative inputs.
            if (color.R < 0.0f)
            {
                color.R = 0.0f;
            }
            if (color.G < 0.0f)
            {
                color.G = 0.0f;
            }
            if (color.B < 0.0f)
            {
                color.B = 0.0f;
            }

            // p = 2*CrushBlacks+1 and d = sqrt(luminance). For example, crush 0.5 gives p=2. A
            // channel of 0.25 with luminance 0.25 gives d=0.5, so 0.25*0.5+0.0625*0.5 = 0.15625.
            // Colors with luminance of 1 or more skip this step.
            float p = CrushBlacks * 2.0f + 1.0f;
            float d = (float)Math.Pow(color.CalcLuminance(), 0.5);
            one_minus_s = 1.0f - d;

            if (d < 1.0)
            {
                color.R = color.R * d + (float)Math.Pow(color.R, p) * (one_minus_s);
                color.G = color.G * d + (float)Math.Pow(color.G, p) * (one_minus_s);
                color.B = color.B * d + (float)Math.Pow(color.B, p) * (one_minus_s);
            }
            return color;
        }

        /// <summary>
        /// Always throws, so callers cannot invert ForwardProcessColor through this method.
        /// </summary>
        public Color3F ReverseProcessColor(Color3F color)
        {
            throw new NotImplementedException("The ForwardProcessColor function is not reversible algebraically.");
        }

        #endregion
    }
}
