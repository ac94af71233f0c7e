/*
 * Lists the render modes a cluster can run. Each member carries a dotted resource name in its
 * Description, and the enum is shown through EnumLocalizedConverter.
 */
using Daldarix.Common.Base.TypeConverters;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true), TypeConverter(typeof(EnumLocalizedConverter))]
    public enum ClusterRenderMode
    {
        /// <summary>
        /// Values are explicit, so None stays 0 (the default of the type) and reordering members
        /// keeps each number.
        /// </summary>
        [Description("CommonResources.CommonResource.C_None")]
        None = 0,
        [Description("EnumResources.EnumResource.ClusterRenderMode_Iray")]
        Iray = 1,
        [Description("EnumResources.EnumResource.ClusterRenderMode_Nitro")]
        Nitro = 2,
        [Description("EnumResources.EnumResource.ClusterRenderMode_Irt")]
        Irt = 3,
    }
}
