/*
 * Defines the three rotation axes X, Y and Z, each tagged with a resource key in its Description
 * that the attached enum type converter can use for display text.
 */
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;
using System.ComponentModel;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    [TypeConverter(typeof(EnumLocalizedConverter))]
    [Obfuscation(Exclude = true)]
    public enum AxisOfRotations
    {
        [Description("EnumResources.EnumResource.AxisOfRotations_X")] X,
        [Description("EnumResources.EnumResource.AxisOfRotations_Y")] Y,
        [Description("EnumResources.EnumResource.AxisOfRotations_Z")] Z
    }
}
