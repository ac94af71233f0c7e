/*
 * Severity levels for renderer messages, declared in rising order, Debug 0 to Error 3, so numeric
 * comparison ranks severity. Each Description is the resource key for the level's display name.
 */
using System.ComponentModel;
using System.Reflection;

using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Renderer
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum MessageLevel
    {
        [Description("EnumResources.EnumResource.MessageLevel_Debug")]
        Debug,

        [Description("EnumResources.EnumResource.MessageLevel_Info")]
        Info,

        [Description("EnumResources.EnumResource.MessageLevel_Warn")]
        Warn,

        [Description("EnumResources.EnumResource.MessageLevel_Error")]
        Error
    }
}
