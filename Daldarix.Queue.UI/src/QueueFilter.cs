/*
 * Lists three queue filter choices: all, only remote and only local. Each choice carries a
 * Description key and is converted through EnumLocalizedConverter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Queue.UI {
    [System.Reflection.Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum QueueFilter {
        /// <summary>
        /// The Description text is a resource key path, not display text.
        /// </summary>
        [Description("EnumResources.EnumResource.QueueFilter_All")]
        All,
        [Description("EnumResources.EnumResource.QueueFilter_OnlyRemote")]
        OnlyRemote,
        [Description("EnumResources.EnumResource.QueueFilter_OnlyLocal")]
        OnlyLocal
    }
}
