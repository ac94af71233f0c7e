/*
 * Owns a native texture and releases it with mge and then delete when the pointer is non-null.
 * Dispose() goes through Dispose(true) and the _disposed guard, so the release happens once, and
 * then suppresses finalization. Dispose(false) calls ReleaseUnmanaged without checking or setting
 * the flag.
 */
using System;

public abstract class TextureHandleBase : System.IDisposable
{
    protected unsafe StellarTextureUnman* _unmanaged;

    public bool _disposed;

    private void DisposeOnce()
    {
        if (!_disposed)
        {
            ReleaseUnmanaged();
            // The flag is set after the release, so an exception from mge or delete leaves it
            // false.
            _disposed = true;
        }
    }

    private unsafe void ReleaseUnmanaged()
    {
        StellarTextureUnman* unmanaged = _unmanaged;
        if (unmanaged != null)
        {
            Module1.mge((Stellar.Texture*)(unmanaged));
            Module1.delete((void*)(unmanaged), 48ul);
        }

        System.GC.KeepAlive(this);
    }

    public TextureHandleBase()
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
        System.GC.SuppressFinalize(this);
        System.GC.KeepAlive(this);
    }
};
