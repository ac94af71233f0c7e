/*
 * Owns one native ground pointer for a derived class and releases it through the dispose pattern.
 * Dispose() runs Dispose(true), which frees the pointer once, marks the handle disposed and then
 * suppresses finalization. Dispose(false) frees the pointer without checking or setting the flag.
 */
using System;
using Stellar;

public abstract class StellarGroundHandleBase : IDisposable
{
    protected unsafe StellarGroundUnman* _unmanaged;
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
        StellarGroundUnman* unmanaged = _unmanaged;
        if (unmanaged != null)
        {
            // Reached only for a non-null pointer, so a handle whose subclass never assigned one
            // releases nothing.
            Module1.jhg(unmanaged, 1u);
        }
        GC.KeepAlive(this);
    }

    public StellarGroundHandleBase()
    {
        _disposed = false;
    }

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
