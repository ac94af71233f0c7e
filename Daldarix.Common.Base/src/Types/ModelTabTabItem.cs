/*
 * Names the General, Transform, TextureMapping, Advanced and Physics tabs for a model.
 */
using System.Reflection;
using System.ComponentModel;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum ModelTabTabItem
    {
        General,
        Transform,
        TextureMapping,
        Advanced,
        Physics
    }
}
