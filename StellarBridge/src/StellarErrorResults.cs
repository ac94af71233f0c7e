/*
 * Two result types that each carry a renderer error code and a message behind the shared result
 * interface. Both have the same shape and hold no logic, so callers set the two values themselves
 * and read them back unchanged.
 */
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.DataModel;
using Daldarix.LocalizationResources;
using Stellar;
using System.Runtime.Remoting.Messaging;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Daldarix.Common.Base;

public class StellarErrorResult : IStellarResult
{
    //Indicates the success or failure of the render
    private RendererErrorCodeEnum _errorCode;
    /// <summary>
    /// Stays null until ErrorMsg is assigned; nothing here supplies a default message.
    /// </summary>
    private string _errorMsg;

    public virtual RendererErrorCodeEnum ErrorCode
    {
        get { return _errorCode; }
        set { _errorCode = value; }
    }

    public virtual string ErrorMsg
    {
        get { return _errorMsg; }
        set { _errorMsg = value; }
    }
}

public class StellarFailureResult : IStellarResult
{
    //Indicates the success or failure of the render
    private RendererErrorCodeEnum _errorCode;
    private string _errorMsg;

    public virtual RendererErrorCodeEnum ErrorCode
    {
        get { return _errorCode; }
        set { _errorCode = value; }
    }

    public virtual string ErrorMsg
    {
        get { return _errorMsg; }
        set { _errorMsg = value; }
    }
}
