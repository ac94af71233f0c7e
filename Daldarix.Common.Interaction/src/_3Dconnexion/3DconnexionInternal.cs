using System;
using System.Runtime.InteropServices;
using System.Text;

namespace _3Dconnexion
{
    /// <summary>
    ///  Provides a generic wrapper for pinning objects in memory
    /// </summary>
    /// <typeparam name="T">Type to be pinned</typeparam>
    public class PinnedObject<T> : IDisposable
    {
        /// <summary>
        /// A handle to the object
        /// </summary>
        GCHandle handle;

        /// <summary>
        /// The object pinned in memory
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is pinned.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is pinned; otherwise, <c>false</c>.
        /// </value>
        public bool IsPinned => handle.IsAllocated;

        /// <summary>
        /// Pins this instance.
        /// </summary>
        /// <returns></returns>
        public IntPtr PinObject()
        {
            // Once disposed, no new pin may be created, since nothing would release it.
            if (disposedValue)
            {
                throw new ObjectDisposedException(ToString());
            }
            // Only one handle is kept, so pinning again returns the current address. Allocating a
            // second handle would leave the first one pinned with nothing to free it.
            if (!handle.IsAllocated)
            {
                handle = GCHandle.Alloc(Value, GCHandleType.Pinned);
            }
            return handle.AddrOfPinnedObject();
        }

        /// <summary>
        /// Unpins this instance.
        /// </summary>
        /// <returns></returns>
        public IntPtr UnpinObject()
        {
            // Freeing an unallocated handle throws, so this guard lets unpinning be repeated.
            if (handle.IsAllocated)
            {
                handle.Free();
            }
            // Returns zero so callers can clear a stored pointer in one assignment.
            return IntPtr.Zero;
        }

        #region IDisposable Support
        /// <summary>
        /// To detect redundant calls
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Runs on both the dispose and finalizer paths, because a pin left in place keeps
                // the object fixed and uncollectable.
                UnpinObject();
                disposedValue = true;
            }
        }
        // This code added to correctly implement the disposable pattern.
        /// <summary>
        /// Finalizes an instance of the <see cref="PinnedObject{T}"/> class.
        /// </summary>
        ~PinnedObject()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }


    /// <summary>
    /// Provides a wrapper for marshalling by value UTF8 strings into the DLL's 
    /// space
    /// </summary>
    public class UTF8String : PinnedObject<byte[]>, IDisposable
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public new string Value { get; set; }
        /// <summary>
        /// Pins this instance.
        /// </summary>
        /// <returns></returns>
        public new IntPtr PinObject()
        {
            // The trailing zero byte gives the native side a terminated string. A null Value
            // becomes a single zero byte, because concatenating null yields just the terminator.
            base.Value = Encoding.UTF8.GetBytes(Value + "\0");
            return base.PinObject();
        }

        #region IDisposable Support
        /// <summary>
        /// To detect redundant calls
        /// </summary>
        private bool disposedValue = false;
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposedValue)
                return;

            // The flag is set before calling the base, so a repeated Dispose stops here.
            disposedValue = true;
            base.Dispose(disposing);
        }
        #endregion
    };

}
