using System;
using Daldarix.Common.Base.Exceptions;

namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// Raised when a renderer has finished a frame, or has stopped trying to.
    /// </summary>
    public class FrameReadyEventArgs : EventArgs
    {
        public RenderResult Result { get; }

        /// <summary>
        /// Null unless the frame failed with an error.
        /// </summary>
        public RendererException Exception { get; }

        /// <summary>
        /// False for a cancelled or failed frame and for any frame that carries an error.
        /// </summary>
        public bool IsSuccessful =>
            Exception == null
            && Result != RenderResult.Cancelled
            && Result != RenderResult.Error;

        /// <summary>
        /// A renderer reports Complete once it has converged, so further iterations leave the
        /// image as it is.
        /// </summary>
        public bool ImageUnchanged => Result == RenderResult.Complete;

        public FrameReadyEventArgs(RenderResult result)
        {
            Result = result;
        }

        /// <summary>
        /// A frame that ended with an error has the result Error.
        /// </summary>
        public FrameReadyEventArgs(RendererException exception)
        {
            Result = RenderResult.Error;
            Exception = exception;
        }

        /// <summary>
        /// Copies another frame's outcome, so it can be passed on with a new sender.
        /// </summary>
        public FrameReadyEventArgs(FrameReadyEventArgs other)
        {
            Result = other.Result;
            Exception = other.Exception;
        }
    }
}
