/*
 * Names the General and Transform tabs; converted with the plain EnumConverter.
 */
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum CutPlaneTabTabItem
    {
        General,
        Transform
    }
}
