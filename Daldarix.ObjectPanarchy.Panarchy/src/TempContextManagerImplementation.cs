/*
 * A context manager that, once disposed, tells the ContextManagerContainer that installed it to
 * stop using it as the thread's default.
 */
using System;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    public class TempContextManagerImplementation : ContextManagerImplementation, ITemporaryContextManager
    {
        private ContextManagerContainer owner;

        public TempContextManagerImplementation(IRootContext rootContext) : base(rootContext)
        {}

        public void SetContextManagerContainer(ContextManagerContainer owner)
        {
            this.owner = owner;
        }

        #region IDisposable Members

        /// <summary>
        /// Makes Dispose do its work once; later calls do nothing.
        /// </summary>
        private bool _disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // owner stays null unless SetContextManagerContainer was called, and in that
                    // case no container is told.
                    owner?.ContextDisposed(this);
                }

                _disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
