/*
 * Names the selectable post-processing effects; the EnumConverter attribute lets values convert to
 * and from their names as text.
 */
using Daldarix.Common.Base.Types.MetaData;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Framework
{
    [TypeConverter(typeof(EnumConverter))]
    [Obfuscation(Exclude = true)]
    public enum PostProcessingType
    {
        /// <summary>
        /// None is the default value, 0, so an uninitialized field selects no effect.
        /// </summary>
        None,
        HDR,
        Bloom,
        WhiteBalance,
        WhiteBalanceBackgroundMasked,
        EdgeDetect,
        [Label("Line Drawing")]
        LineDrawing,
        Clown,
        HalfTone,
        AlphaOut,
        SimpleGaussian,
        MirroredHorizontal,
        MirroredVertical,
        Mirrored2X2,
        Side_by_Side
    };
}
