/*
 * Four result types with the same shape. Each implements the shared result interface with a
 * renderer error code and a message, kept in private fields behind virtual properties that a
 * subclass may override. None of them set or check values. The code and message are whatever the
 * caller last assigned; until then the message is null and the code is the enum's zero value.
 */
using Daldarix.Common.Base.Exceptions;
using Daldarix.LocalizationResources;
using Stellar;
using System.ComponentModel.Design.Serialization;

public class StellarStatusResult : IStellarResult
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

/// <summary>
/// Has the same members as StellarStatusResult; only the type name tells them apart.
/// </summary>
public class StellarOutcomeResult : IStellarResult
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

public class StellarRejectResult : IStellarResult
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

/// <summary>
/// Identical in members to the three classes above.
/// </summary>
public class StellarDiagnosticResult : IStellarResult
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
