using System;

namespace Daldarix.Exchange.Exceptions
{
    /// <summary>
    /// A failure in talking to the platform (a connector or web-service call that did
    /// not succeed).
    /// </summary>
    [Serializable]
    public class PowerByException : Exception
    {
        public PowerByException(string message)
            : base(message)
        {
        }
    }
}
