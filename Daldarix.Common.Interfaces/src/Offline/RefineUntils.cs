/*
 * Ways to decide when refinement stops. The enum is serializable and displayed through
 * EnumLocalizedConverter.
 */
using Daldarix.Common.Base.TypeConverters;
using System;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Offline
{
    [Serializable, Obfuscation(Exclude = true), TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RefineUntils
    {
        [Description("EnumResources.EnumResource.RefineUntils_TimeLimit")]
        TimeLimit,
        [Description("EnumResources.EnumResource.RefineUntils_FrameCount")]
        FrameCount,
        /// <summary>
        /// Browsable(false) hides QualityLevel from property grids and other UI that honor
        /// BrowsableAttribute, but it stays a valid value.
        /// </summary>
        [Description("EnumResources.EnumResource.RefineUntils_QualityLevel"), Browsable(false)]
        QualityLevel
    }
}
