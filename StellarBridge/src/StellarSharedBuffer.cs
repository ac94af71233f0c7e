/*
 * Wraps a native shared buffer: Lock and Unlock forward to Module1.mrj and mrk, and the base class
 * releases the block with hqs followed by delete. Disposal through Dispose() passes once through
 * the _disposed guard, while Dispose(false) calls ReleaseUnmanaged directly; both paths skip the
 * native calls when the pointer is null.
 */
using System;

public class StellarSharedBuffer : SharedBufferHandleBase
{
    private bool _isGpuBufferValid;

    public unsafe void Lock()
    {
        Module1.mrj(_unmanaged);
        System.GC.KeepAlive(this);
    }

    public unsafe void Unlock()
    {
        Module1.mrk(_unmanaged);
        System.GC.KeepAlive(this);
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public bool IsGPUBufferValid()
    {
        // Returns the cached field without making a native call.
        return _isGpuBufferValid;
    }
};

public abstract class SharedBufferHandleBase : System.IDisposable
{
    protected unsafe StellarSharedBufferUnman* _unmanaged;

    public bool _disposed;

    private void DisposeOnce()
    {
        if (!_disposed)
        {
            ReleaseUnmanaged();
            _disposed = true;
        }
    }

    private unsafe void ReleaseUnmanaged()
    {
        StellarSharedBufferUnman* unmanaged = _unmanaged;
        // hqs runs before delete so the buffer is torn down while its memory is still allocated; a
        // null pointer skips both calls.
        if (unmanaged != null)
        {
            Module1.hqs(unmanaged);
            Module1.delete((void*)(unmanaged), 80ul);
        }

        System.GC.KeepAlive(this);
    }

    public SharedBufferHandleBase()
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
