/*
 * Holds seven tone-mapping parameters with defaults of 1 for amplification, saturation, gamma and
 * both white points, and 0 for both black points. Equality compares all seven values exactly,
 * while the hash uses only two of them.
 */
namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    public class TextureMappingImageConversionToneMappingData
    {
        #region Properties

        public float Amplification { get; set; }
        public float Saturation { get; set; }
        public float InputBlack { get; set; }
        public float InputGamma { get; set; }
        public float InputWhite { get; set; }
        public float OutputBlack { get; set; }
        public float OutputWhite { get; set; }

        #endregion

        #region Constructors

        public TextureMappingImageConversionToneMappingData()
        {
            Amplification = 1.0f;
            Saturation = 1.0f;
            InputBlack = 0.0f;
            InputGamma = 1.0f;
            InputWhite = 1.0f;
            OutputBlack = 0.0f;
            OutputWhite = 1.0f;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns false for null or for any object that is not this type or a subclass of it.
        /// Floats are compared with ==, so values that differ by any amount make the objects
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as TextureMappingImageConversionToneMappingData;

            if (other == null)
            {
                return false;
            }

            return Amplification == other.Amplification &&
                   Saturation == other.Saturation &&
                   InputBlack == other.InputBlack &&
                   InputGamma == other.InputGamma &&
                   InputWhite == other.InputWhite &&
                   OutputBlack == other.OutputBlack &&
                   OutputWhite == other.OutputWhite;
        }

        /// <summary>
        /// Equal objects share InputBlack and OutputWhite, so their hashes match; objects that
        /// differ only in the other five fields collide.
        /// </summary>
        public override int GetHashCode()
        {
            return InputBlack.GetHashCode() ^ OutputWhite.GetHashCode();
        }

        #endregion
    }

}
