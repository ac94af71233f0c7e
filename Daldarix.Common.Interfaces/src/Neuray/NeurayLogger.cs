using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    /// <summary>
    /// Log of the neuray library.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class NeurayLogger
    {
    }
}
