/*
 * Names the General, Transform and Advanced tabs for a light.
 */
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum LightTabTabItem
    {
        General,
        Transform,
        Advanced
    }
}
