// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): receives the errors the engine reports.
using System;

namespace PhysX
{
    public abstract class ErrorCallback : IDisposable
    {
        public abstract void ReportError(ErrorCode errorCode, string message, string file, int lineNumber);

        public virtual void Dispose()
        {
        }
    }
}
