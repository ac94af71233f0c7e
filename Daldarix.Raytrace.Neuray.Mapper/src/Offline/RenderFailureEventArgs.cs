namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    using System;
    using Daldarix.Common.Base.Exceptions;

    /// <summary>
    /// Event data raised when a render fails, pairing an error code with a readable message.
    /// </summary>
    public class RenderFailureEventArgs : EventArgs
    {
        //---properties

        /// <summary>
        ///  Error Code of the render failure to help to define failure severity
        /// </summary>
        public RendererErrorCodeEnum ErrorCode { get; set; }

        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
