/*
 * Owns a native shape pointer for derived classes. Dispose() releases it with a single call to
 * Module1.jhh, passing the pointer and 1u. It then marks the handle disposed so that later
 * Dispose() calls skip the release, and suppresses finalization.
 */
using System;
using Stellar;

public abstract class StellarShapeHandleBase : IDisposable
{
    protected unsafe StellarShapeUnman* _unmanaged;
    #region Disposable

    public bool _disposed;

    private void DisposeManaged()
    {
        if (_disposed) return;
        DisposeUnmanaged();
        _disposed = true;
    }

    private unsafe void DisposeUnmanaged()
    {
        StellarShapeUnman* unmanaged = _unmanaged;
        if (unmanaged != null)
        {
            Module1.jhh(unmanaged, 1u);
        }
        GC.KeepAlive(this);
    }

    public StellarShapeHandleBase()
    {
        _disposed = false;
    }

    /// <summary>
    /// disposing is true when called from the public Dispose(). False goes straight to the release
    /// and leaves _disposed untouched.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            DisposeManaged();
        }
        else
        {
            DisposeUnmanaged();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }

    #endregion
}
