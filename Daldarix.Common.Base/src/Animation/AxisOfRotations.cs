/*
 * Lists the three rotation axes with fixed values: X is 0, Y is 1 and Z is 2. Each carries a
 * resource key for the localizing converter.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Animation
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum AxisOfRotations
    {
        [Description("EnumResources.EnumResource.AxisOfRotations_X")]
        X = 0,

        [Description("EnumResources.EnumResource.AxisOfRotations_Y")]
        Y = 1,

        [Description("EnumResources.EnumResource.AxisOfRotations_Z")]
        Z = 2
    }
}
