/*
 * Tone mapping parameters for texture image conversion: amplification, hue, saturation and value
 * adjustments, input and output levels, contrast and a per-channel color gain. The constructor
 * sets the defaults. Equality is exact per property, and the hash reads only two of the
 * properties.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Image.TextureImageConversion
{
    public class TextureMappingImageConversionToneMappingData
    {
        public float Amplification { get; set; }
        public float Hue { get; set; }
        public float Saturation { get; set; }
        public float Value { get; set; }

        public float InputBlack { get; set; }
        public float InputGamma { get; set; }
        public float InputWhite { get; set; }
        public float OutputBlack { get; set; }
        public float OutputWhite { get; set; }
        public float ContrastFactor { get; set; }
        public Float3 ColorGain { get; set; }

        /// <summary>
        /// Two freshly constructed instances compare equal under both Equals and TrulyEquals.
        /// </summary>
        public TextureMappingImageConversionToneMappingData()
        {
            Amplification = 1;
            Hue = 0;
            Saturation = 1;
            Value = 0;
            InputBlack = 0;
            InputGamma = 1;
            InputWhite = 1;
            OutputBlack = 0;
            OutputWhite = 1;
            ContrastFactor = 0;
            ColorGain = Float3.One;
        }

        /// <summary>
        /// Uses exact float equality with no tolerance. A null or unrelated object gives false, and
        /// the as cast lets a subclass instance compare equal. ColorGain is compared with the
        /// Float3 == operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as TextureMappingImageConversionToneMappingData;
            if (item == null)
                return false;

            return Amplification == item.Amplification &&
                Hue == item.Hue &&
                Saturation == item.Saturation &&
                Value == item.Value &&
                InputBlack == item.InputBlack &&
                InputGamma == item.InputGamma &&
                InputWhite == item.InputWhite &&
                OutputBlack == item.OutputBlack &&
                OutputWhite == item.OutputWhite &&
                ContrastFactor == item.ContrastFactor &&
                ColorGain == item.ColorGain;
        }

        /// <summary>
        /// Checks the same eleven properties with the same exact comparisons as Equals, returning
        /// at the first mismatch, and gives the same result.
        /// </summary>
        public bool TrulyEquals(object obj)
        {
            TextureMappingImageConversionToneMappingData item =
                obj as TextureMappingImageConversionToneMappingData;
            if (item == null)
            {
                return false;
            }

            if (Amplification != item.Amplification) return false;
            if (Hue != item.Hue) return false;
            if (Saturation != item.Saturation) return false;
            if (Value != item.Value) return false;
            if (InputBlack != item.InputBlack) return false;
            if (InputGamma != item.InputGamma) return false;
            if (InputWhite != item.InputWhite) return false;
            if (OutputBlack != item.OutputBlack) return false;
            if (OutputWhite != item.OutputWhite) return false;
            if (ContrastFactor != item.ContrastFactor) return false;
            return ColorGain == item.ColorGain;
        }

        /// <summary>
        /// XORs only InputBlack and OutputWhite. Objects that are equal under Equals have exactly
        /// equal values for these, so their hashes match.
        /// </summary>
        public override int GetHashCode()
        {
            return InputBlack.GetHashCode() ^ OutputWhite.GetHashCode();
        }
    }
}
