/*
 * Defines two handle bases that each own one native block, plus thin subclasses that expose that
 * block as typed pointers. Both bases follow the same shape: Dispose() calls Dispose(true), which
 * frees the block through Module1.delete once, guarded by _disposed, and then suppresses
 * finalization. Dispose(false) frees the block through ReleaseUnmanaged without reading or setting
 * the flag. The subclasses only cast the stored pointer, so callers must not use a returned
 * pointer after Dispose.
 */
using System;

public abstract class Int2HandleBase : System.IDisposable
{
    protected unsafe StellarInt2Unman* _unmanaged;

    public bool _disposed;

    private unsafe void DisposeOnce()
    {
        // Checking _disposed before delete means repeated Dispose() calls free the block only
        // once; the flag is set only after the native call returns.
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

    public Int2HandleBase()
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

public abstract class Float2HandleBase : System.IDisposable
{
    protected unsafe StellarFloat2Unman* _unmanaged;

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

    public Float2HandleBase()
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

//
// Int2
//
public class StellarInt2 : Int2HandleBase
{
    public unsafe Stellar.ff* GetUnmanaged()
    {
        return (Stellar.ff*)(_unmanaged);
    }
};

//
// Float2
//
public class StellarFloat2 : Float2HandleBase
{
    /// <summary>
    /// Same cast pattern as StellarInt2, here to the Float2 native type.
    /// </summary>
    public unsafe Stellar.FgHandle* GetUnmanaged()
    {
        return (Stellar.FgHandle*)(_unmanaged);
    }
};
