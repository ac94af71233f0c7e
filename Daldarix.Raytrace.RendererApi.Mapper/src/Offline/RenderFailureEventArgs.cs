using Daldarix.Common.Base.Exceptions;

namespace Daldarix.Raytrace.RendererApi.Mapper.Offline
{
    /// <summary>
    /// Holds failure information after a render has failed to render
    /// </summary>
    public class RenderFailureEventArgs : System.EventArgs
    {
        /// <summary>
        /// Connection loss and early exits use ERC_CONNECTION_TO_EXTERNAL_LOST or
        /// ERC_NO_LICENSES_AVAILABLE.
        /// </summary>
        public RendererErrorCodeEnum ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
