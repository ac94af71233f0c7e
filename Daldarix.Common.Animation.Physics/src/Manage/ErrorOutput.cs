using Daldarix.Common.Base.Diagnostics;
using PhysX;

namespace Daldarix.Common.Animation.Physics.Manage
{
    /// <summary>
    /// Writes the errors PhysX reports to the log.
    /// </summary>
    public class ErrorOutput : ErrorCallback
    {
        private static readonly ILog Log = LogManager.GetLogger();

        public override void ReportError(ErrorCode errorCode, string message, string file, int lineNumber)
        {
            Log.ErrorFormat("PhysX {0}: {1} ({2}, line {3})", errorCode, message, file, lineNumber);
        }
    }
}
