/*
 * Names the General, Texture and TextureMapping tabs for a material.
 */
using System.Reflection;
using System.ComponentModel;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum MaterialTabTabItem
    {
        General,
        Texture,
        TextureMapping
    }
}
