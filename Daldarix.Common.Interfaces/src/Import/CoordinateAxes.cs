/*
 * Names the X, Y and Z coordinate axes, with implicit values 0, 1 and 2. Each member gives
 * EnumLocalizedConverter a resource key through its Description attribute.
 */
namespace Daldarix.Common.Interfaces.Import
{
    using global::System.ComponentModel;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter))]
    public enum CoordinateAxes
    {
        [Description("EnumResources.EnumResource.CoordinateAxes_X_Axis")]
        X_Axis,
        [Description("EnumResources.EnumResource.CoordinateAxes_Y_Axis")]
        Y_Axis,
        [Description("EnumResources.EnumResource.CoordinateAxes_Z_Axis")]
        Z_Axis
    }
}
