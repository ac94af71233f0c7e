/*
 * Kinds of node in a model tree. None comes last at 11, not 0, so a default-initialized value
 * reads as Pattern.
 */
using System.Reflection;
using System.ComponentModel;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum ModelTreeType
    {
        Pattern,
        Model,
        Part,
        Group,
        Material,
        Camera,
        Background,
        Backplate,
        Sunlight,
        CutPlane,
        Light,
        None
    }
}
