using Daldarix.Common.Base.Exceptions;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Renderer error codes a caller expects and does not treat as a failure.
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// A frame ended by a cancel or stop.
        /// </summary>
        public const RendererErrorCodeEnum Interrupted = RendererErrorCodeEnum.Interrupted;
    }
}
