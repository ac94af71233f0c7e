using System.Reflection;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// The months of the year, numbered as DateTime.Month numbers them.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum Month
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }
}
