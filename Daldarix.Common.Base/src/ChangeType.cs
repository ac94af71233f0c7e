/*
 * Marks a change as not applicable, applied or undone, valued 0 to 2.
 */
using System.Reflection;

namespace Daldarix.Common.Base
{
    [Obfuscation(Exclude = true)]
    public enum ChangeType
    {
        NotApplicable,
        Apply,
        Undo
    };
}
