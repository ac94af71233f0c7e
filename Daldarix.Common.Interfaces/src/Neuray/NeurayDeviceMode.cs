/*
 * Device choices for rendering, from CPUOnly to ProRender, displayed through
 * EnumLocalizedConverter.
 */
using Daldarix.Common.Base.TypeConverters;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true), TypeConverter(typeof(EnumLocalizedConverter))]
    public enum NeurayDeviceMode
    {
        [Description("EnumResources.EnumResource.NeurayDeviceMode_CPUOnly")]
        CPUOnly,
        [Description("EnumResources.EnumResource.NeurayDeviceMode_GPUOnly")]
        GPUOnly,
        [Description("EnumResources.EnumResource.NeurayDeviceMode_Hybrid")]
        Hybrid,
        /// <summary>
        /// Stellar has no Description, unlike the other members. Values stay implicit, so Stellar
        /// is 3 and ProRender is 4.
        /// </summary>
        Stellar,
        [Description("EnumResources.EnumResource.NeurayDeviceMode_ProRender")]
        ProRender
    }
}
