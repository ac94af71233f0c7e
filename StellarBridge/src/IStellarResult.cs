/*
 * Read-only pair of a renderer error code and its message text.
 */
using Daldarix.Common.Base.Exceptions;

public interface IStellarResult
{
    RendererErrorCodeEnum ErrorCode { get; }
    string ErrorMsg { get; }
}
