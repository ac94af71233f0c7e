/*
 * Carries a renderer error code and message for an IStellarResult, with both values freely
 * readable and settable.
 */
using Daldarix.Common.Base.Exceptions;

public class StellarErrorResult2 : IStellarResult
{
    private RendererErrorCodeEnum _errorCode;
    public virtual RendererErrorCodeEnum ErrorCode { get => _errorCode; set => _errorCode = value; }
    private string _errorMsg;
    public virtual string ErrorMsg { get => _errorMsg; set => _errorMsg = value; }
}
