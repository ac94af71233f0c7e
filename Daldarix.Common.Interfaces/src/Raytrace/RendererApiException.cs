using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Raised by an IRendererApi that cannot be initialized, configured or started.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class RendererApiException : Exception
    {
        public RendererApiException(string message)
            : base(message)
        {
        }

        public RendererApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
