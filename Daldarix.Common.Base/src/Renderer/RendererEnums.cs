/*
 * Renderer enums: a lifecycle status for a render, and the unit choices for resolution, for the
 * physical result size and for output size.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// Values are implicit: Idle 0, Finished 1, Rendering 2, Error 3, Starting 4, Cancelling 5. The
    /// two transitional states sit at the end, so the first four keep their numbers.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum RendererStatus
    {
        Idle,
        Finished,
        Rendering,
        Error,
        /// <summary>
        /// A render was asked for and has not begun yet.
        /// </summary>
        Starting,
        /// <summary>
        /// A cancel was asked for and the render has not stopped yet.
        /// </summary>
        Cancelling
    }

    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum ResolutionUnits
    {
        [Description("EnumResources.EnumResource.Resolution_PixelPerInch")]
        PixelsPerInch,

        [Description("EnumResources.EnumResource.Resolution_PixelPerCm")]
        PixelsPerCm
    }

    /// <summary>
    /// ResultUnits has no Pixels member, so ResultUnits.Inch is 0 while SizeUnits.Inch is 1. Map
    /// between the two enums by name, not by casting the number.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum ResultUnits
    {
        [Description("EnumResources.EnumResource.ResolutionResults_Inches")]
        Inch,

        [Description("EnumResources.EnumResource.ResolutionResults_Cm")]
        Cm,

        [Description("EnumResources.EnumResource.ResolutionResults_Mm")]
        Mm
    }

    /// <summary>
    /// Pixels comes first at 0, followed by the physical units Inch 1, Cm 2 and Mm 3.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum SizeUnits
    {
        [Description("EnumResources.EnumResource.SizeResolution_Pixels")]
        Pixels,

        [Description("EnumResources.EnumResource.SizeResolution_Inches")]
        Inch,

        [Description("EnumResources.EnumResource.SizeResolution_Cm")]
        Cm,

        [Description("EnumResources.EnumResource.SizeResolution_Mm")]
        Mm
    }
}
