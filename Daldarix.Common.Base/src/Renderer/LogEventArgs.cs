using System;

namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// A log line written by a renderer or a cluster, with its severity.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public MessageLevel Level { get; }

        public string Message { get; }

        public LogEventArgs(MessageLevel level, string message)
        {
            Level = level;
            Message = message;
        }
    }
}
