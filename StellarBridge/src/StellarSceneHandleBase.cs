/*
 * Owns the native scene pointer used by the scene wrapper and frees it on disposal. Repeated
 * Dispose() calls release it only once, because DisposeManaged checks _disposed and then sets it.
 */
using System;
using Stellar;

public abstract class StellarSceneHandleBase : IDisposable
{
    protected unsafe StellarSceneUnman* _unmanaged;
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
        StellarSceneUnman* unmanaged = _unmanaged;
        if (unmanaged != null)
        {
            Module1.mqf((Scene*)unmanaged);
            Module1.delete((void*)unmanaged, 16UL);
        }
        GC.KeepAlive(this);
    }

    public StellarSceneHandleBase()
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
        // Stops the runtime from finalizing this object later, since its native pointer has
        // already been released above.
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }

    #endregion
}
