/*
 * Keeps a reference-counted lock object and sets up the encoded exit-callback lists. LockJumpTable
 * creates a lock object through EncodeJumpTargetPtr when bym() yields null, then counts nested
 * calls, and UnlockJumpTable runs byn() when the count returns to zero. Each _initatexit method
 * first takes a lock reference and, only if one is available, allocates a 256-byte table whose
 * begin and end pointers start equal. ThreadSafeLock and ThreadSafeUnlock enter and exit the
 * monitor of the object bym() returns, so they must be paired on the same thread.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ValueType DecodeJumpTargetPtr()
    {
        // lockHandle holds a raw GCHandle value. A null handle gives a null result, and a non-null
        // one returns the GCHandle boxed as a ValueType.
        if (lockHandle != null)
        {
            var intPtr = new IntPtr(lockHandle);
            return GCHandle.FromIntPtr(intPtr);
        }

        return null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void EncodeJumpTargetPtr(object value)
    {
        lockHandle = null;
        byl(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool SafeToUseJumpTablePtr()
    {
        return bym() != null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void LockJumpTable()
    {
        // A lock object is created here when none exists, and the count restarts so the increment
        // below leaves it at 1. For example, two Lock calls followed by two Unlock calls give
        // counts 1, 2, 1, 0, and byn() runs only on the last Unlock.
        if (SafeToUseJumpTablePtr() == false)
        {
            EncodeJumpTargetPtr(new object());
            lockCount = 0;
        }

        lockCount++;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void UnlockJumpTable()
    {
        --lockCount;
        if (lockCount == 0)
        {
            byn();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ThreadSafeLock()
    {
        Monitor.Enter(bym());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ThreadSafeUnlock()
    {
        Monitor.Exit(bym());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ThreadSafeLockIfSafeToUse()
    {
        var result = false;

        if (SafeToUseJumpTablePtr())
        {
            ThreadSafeLock();
            result = true;
        }

        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ThreadSafeUnlockIfSafeToUse()
    {
        var result = false;

        if (SafeToUseJumpTablePtr())
        {
            ThreadSafeUnlock();
            result = true;
        }

        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AllocJumpTableIfSafeToUse()
    {
        // A counted reference is taken even when the result is false. FreeJumpTableIfSafeToUse
        // gives it back through UnlockJumpTable.
        LockJumpTable();
        return SafeToUseJumpTablePtr();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeJumpTableIfSafeToUse()
    {
        UnlockJumpTable();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        var result = 0;

        if (AllocJumpTableIfSafeToUse() == true)
        {
            // With 8-byte function pointers, 256 bytes hold 32 entries, which matches the size of
            // 32 set below. The list pointer is stored in encoded form, so readers must pass it
            // through DecodePointer before use. End starts equal to begin, so the list starts
            // empty.
            var exitList = Marshal.AllocHGlobal(256);

            bbc = (delegate*<void>*)EncodePointer(exitList.ToPointer());
            bbg = bbc;
            bbd = 32UL;
            result = 1;
        }

        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        // Unlike _initatexit_m, this method returns 1 whether or not the table was allocated.
        if (AllocJumpTableIfSafeToUse() == true)
        {
            var exitList = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(exitList.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32UL;
        }

        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetCurrentModuleHandle()
    {
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = GetCurrentModuleHandle();
        // The pointer argument carries a metadata token, not an address. Its low 32 bits are
        // resolved against the module that defines b.ThisModule, and the resolved method's native
        // entry point is returned.
        RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
        IntPtr functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
