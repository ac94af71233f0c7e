using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Represents the triangle visibilities that can be used by graphics engine
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum Visibility
    {
        /// <summary> Visible from the counter clockwise side </summary>
        [Description("EnumResources.EnumResource.Visibility_Counter_Clockwise")] CounterClockwise = 2,

        /// <summary> Visible from the clockwise side </summary>
        [Description("EnumResources.EnumResource.Visibility_Clockwise")] Clockwise = 3,

        /// <summary> Visible from either side </summary>
        [Description("EnumResources.EnumResource.Visibility_All")] All = 1
    }
}
