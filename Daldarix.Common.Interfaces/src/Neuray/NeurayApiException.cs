using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    /// <summary>
    /// Raised by an INeurayApi that cannot be initialized, configured or started.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class NeurayApiException : Exception
    {
        public NeurayApiException(string message)
            : base(message)
        {
        }
    }
}
