/*
 * Names the General, Mapping, Appearance and Advanced tabs of a decal.
 */
using System.Reflection;
using System.ComponentModel;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum DecalTabTabItem
    {
        General,
        Mapping,
        Appearance,
        Advanced
    }
}
