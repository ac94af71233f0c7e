/*
 * Forwards native C-string messages to one shared logger named "Stellar", converting each sbyte
 * pointer to a managed string before logging it at debug, error or info level.
 */
using Daldarix.Common.Base.Diagnostics;

public class StellarLogger
{
    public static ILog GetLogger()
    {
        return logger;
    }

    public static unsafe void LogDebug(sbyte* sz)
    {
        logger.Debug(new string(sz));
    }

    public static unsafe void LogError(sbyte* sz)
    {
        logger.Error(new string(sz));
    }

    public static unsafe void LogInfo(sbyte* sz)
    {
        logger.Info(new string(sz));
    }

    private static readonly ILog logger = LogManager.GetLogger("Stellar");
};
