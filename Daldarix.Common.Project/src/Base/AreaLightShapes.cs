/*
 * Area light shapes for display; each member except Sphere has a Description holding a resource
 * key, for use with the localizing type converter.
 */
using System.ComponentModel;
namespace Daldarix.Common.Project.Base
{
    [System.Reflection.Obfuscation(Exclude = true)]
    [TypeConverter(typeof(Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter))]
    public enum AreaLightShapes
    {
        [Description("EnumResources.EnumResource.LightTypes_Point")]
        Point,
        [Description("EnumResources.EnumResource.LightTypes_AreaRectangle")]
        Rectangle,
        [Description("EnumResources.EnumResource.LightTypes_AreaDisc")]
        Disc,
        [Description("EnumResources.EnumResource.LightTypes_AreaCylinder")]
        Cylinder,
        [Description("EnumResources.EnumResource.LightTypes_AreaNone")]
        None,
        /// <summary>
        /// Sphere has no Description attribute, unlike the other members.
        /// </summary>
        Sphere,
    }

}
