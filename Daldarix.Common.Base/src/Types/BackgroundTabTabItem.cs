/*
 * Names the General, Sunlight and Advanced tabs. It uses the plain EnumConverter, so no localized
 * labels.
 */
using System.Reflection;
using System.ComponentModel;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum BackgroundTabTabItem
    {
        General,
        Sunlight,
        Advanced
    }
}
