using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    /// <summary>
    /// Chooses whether the background shows the environment or a plain color; descriptions are
    /// localized resource keys.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum BackgroundVisibility
    {
        /// <summary>
        /// The background mode if you are using an Environment
        /// </summary>
        [Description("CommonResources.CommonResource.C_Environment")]
        Environment,
        /// <summary>
        /// The background mode if you are using a bkgColor
        /// </summary>
        [Description("CommonResources.CommonResource.C_Color")]
        Color
    }
}
