/*
 * Lists the blend operations, with fixed values 1 to 5. default(BlendOperation) is 0, which names
 * no member.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    [Obfuscation(Exclude = true)]
    public enum BlendOperation
    {
        Add = 1,
        Max = 5,
        Min = 4,
        RevSubtract = 3,
        Subtract = 2
    }
}
