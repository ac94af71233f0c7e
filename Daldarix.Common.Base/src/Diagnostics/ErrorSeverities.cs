/*
 * Ranks errors as Minor, Major or Fatal, valued 0, 1 and 2 in order.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Daldarix.Common.Base.Diagnostics
{
    [Obfuscation(Exclude = true)]
    public enum ErrorSeverities
    {
        Minor,
        Major,
        Fatal
    }
}
