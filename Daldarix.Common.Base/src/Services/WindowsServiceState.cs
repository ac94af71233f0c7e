/*
 * Two service states, Running and Stopped. Each carries the resource key for its display name.
 */
using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Services
{
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum WindowsServiceState
    {
        [Description("EnumResources.EnumResource.WindowsServiceState_Running")]
        Running,
        [Description("EnumResources.EnumResource.WindowsServiceState_Stopped")]
        Stopped
    }
}
