/*
 * Layout patterns: none, vee, circle, grid or scatter. Each has a resource key for its label. None
 * is 0, so a default-initialized value means no formation.
 */
using System.Reflection;
using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum FormationType
    {
        [Description("CommonResources.CommonResource.C_None")]
        None,
        [Description("EnumResources.EnumResource.FormationType_Vee")]
        Vee,
        [Description("EnumResources.EnumResource.FormationType_Circle")]
        Circle,
        [Description("EnumResources.EnumResource.FormationType_Grid")]
        Grid,
        [Description("EnumResources.EnumResource.FormationType_Scatter")]
        Scatter
    }
}
