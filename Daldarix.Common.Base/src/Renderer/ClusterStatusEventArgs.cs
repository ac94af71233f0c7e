using System;
using Daldarix.Common.Base.Exceptions;

namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// Raised when the connection to a render cluster changes; Result is the error code that
    /// caused the change.
    /// </summary>
    public class ClusterStatusEventArgs : EventArgs
    {
        public RendererErrorCodeEnum Result { get; }

        public ClusterStatusEventArgs(RendererErrorCodeEnum result)
        {
            Result = result;
        }
    }
}
