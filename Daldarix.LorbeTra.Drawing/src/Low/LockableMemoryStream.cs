using System.IO;

namespace Daldarix.LorbeTra.Drawing.Low
{
    /// <summary>
    /// This memory stream derivative has a lock variable, which
    /// is used for assets to ensure that they are not removed in the
    /// middle of one process accessing them.
    /// </summary>
    public class LockableMemoryStream : MemoryStream
    {
        #region Private Fields

        private readonly object _lock = new object();
        private bool _locked;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The flag is advisory; it does not block reads, writes or disposal of the stream itself.
        /// </summary>
        public bool IsLocked()
        {
            lock (this._lock)
            {
                return this._locked;
            }
        }

        /// <summary>
        /// Callers must clear the flag themselves; nothing here resets it.
        /// </summary>
        public void SetLock(bool value)
        {
            lock (this._lock)
            {
                this._locked = value;
            }
        }

        #endregion
    }
}
