/*
 * Uses the same disposal scheme as the other handle bases, here for a native mesh pointer. Release
 * takes two native calls: Module1.mnp on the pointer viewed as a Mesh, then Module1.delete with
 * the same pointer and a fixed size argument.
 */
using System;
using Stellar;

public abstract class StellarMeshHandleBase : IDisposable
{
    protected unsafe StellarMeshUnman* _unmanaged;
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
        StellarMeshUnman* unmanaged = _unmanaged;
        if (unmanaged != null)
        {
            Module1.mnp((Mesh*)unmanaged);
            Module1.delete((void*)unmanaged, 40UL);
        }
        // Keeps this object reachable until the native calls above return, so the collector cannot
        // finalize it while its pointer is still in use.
        GC.KeepAlive(this);
    }

    public StellarMeshHandleBase()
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
