/*
 * Owns a native emission block through a pointer and frees it with Module1.delete. Public Dispose
 * routes to Dispose(true), whose once-only path checks and then sets _disposed; Dispose(false)
 * frees the block without reading or updating that flag.
 */
using System;

public abstract class EmissionHandleBase : System.IDisposable
{
    protected unsafe StellarEmissionUnman* _unmanaged;

    public bool _disposed;

    private unsafe void DisposeOnce()
    {
        if (!_disposed)
        {
            Module1.delete((void*)(_unmanaged), 8ul);
            System.GC.KeepAlive(this);
            _disposed = true;
        }
    }

    private unsafe void ReleaseUnmanaged()
    {
        Module1.delete((void*)(_unmanaged), 8ul);
        System.GC.KeepAlive(this);
    }

    public EmissionHandleBase()
    {
        _disposed = false;
    }

    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            DisposeOnce();
            return;
        }

        ReleaseUnmanaged();
    }

    public void Dispose()
    {
        Dispose(true);
        // Finalization is suppressed only after the native block has been released.
        System.GC.SuppressFinalize(this);
        System.GC.KeepAlive(this);
    }
};
