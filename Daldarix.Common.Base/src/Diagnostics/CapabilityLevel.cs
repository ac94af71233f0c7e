/*
 * Grades a capability check as Pass, Attention, Fail or Na, with implicit values 0 to 3, each
 * described by a resource key for the localizing converter.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Diagnostics
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum CapabilityLevel
    {
        [Description("EnumResources.EnumResource.CapabilityLevel_Pass")]
        Pass,

        [Description("EnumResources.EnumResource.CapabilityLevel_Attention")]
        Attention,

        [Description("EnumResources.EnumResource.CapabilityLevel_Fail")]
        Fail,

        [Description("EnumResources.EnumResource.CapabilityLevel_NA")]
        Na
    }
}
