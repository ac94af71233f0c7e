using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// The three different ways in which a user can manage renderer behngior.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RefineUntils
    {
        /// <summary>
        /// Stops refining once the time limit is reached.
        /// </summary>
        [Description("EnumResources.EnumResource.RefineUntils_TimeLimit")]
        TimeLimit,

        /// <summary>
        /// Stops refining after a set number of frames.
        /// </summary>
        [Description("EnumResources.EnumResource.RefineUntils_FrameCount")]
        FrameCount,

        /// <summary>
        /// Hidden from selection lists while still convertible from stored values.
        /// </summary>
        [Browsable(false), Description("EnumResources.EnumResource.RefineUntils_QualityLevel")]
        QualityLevel
    }
}
