/*
 * Pairs a usage code with a usage index, held as two public int fields.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    [Obfuscation(Exclude = true)]
    public struct Semantic
    {
        public int Usage;
        public int UsageIndex;
    }
}
