/*
 * An IPersistentNotificationHandle whose Close does nothing and whose Dispose only sets a flag. It
 * can be used wherever a handle is required but nothing needs closing.
 */
using System;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.Common.Interfaces.System
{
    public class IrrelevantPersistentNotificationHandle : IPersistentNotificationHandle
    {
        #region IDisposable implementation

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        #endregion IDisposable implementation

        public void Close()
        {
        }
    }
}
