/*
 * Three render device choices: CPU, GPU or hybrid. Each member's Description is a resource key
 * path, and EnumLocalizedConverter is attached as the enum's type converter.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Interfaces.Raytrace
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RenderDeviceMode
    {
        [Description("CommonResources.CommonResource.C_CPU")]
        CPUOnly,
        
        [Description("CommonResources.CommonResource.C_GPU")]
        GPUOnly,

        [Description("EnumResources.EnumResource.RenderDeviceMode_Hybrid")]
        Hybrid,
    
    }
}
