/*
 * Drives the load and unload of the module's runtime support. InitializeLanguageSupport stores a
 * failure message in a helper GCHandle, counts this load in ayw and runs bxv; on failure it undoes
 * the count and throws a ModuleLoadException carrying the stored message. DomainUnloadCallback,
 * registered through RegisterModuleUninitializerHook, runs the exit callbacks and calls bxy once
 * the ayw count reaches zero. The helper object must go through Construct, then Initialize, then
 * Destruct, because each step reads or writes the GCHandle kept in the first pointer slot of self.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Only reason values above 1 count as safe, so 0 and 1 return false.
        return __scrt_native_dllmain_reason > 1u;
    }

    [SecuritySafeCritical]
    internal static unsafe int DoNothingCallback(void* cookie)
    {
        // Has the cookie-callback shape (void* in, int out). It ignores the cookie and always
        // returns 0.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        // True when bxd() holds and ayv is not yet set, or when bxe() holds, azb is not set and
        // native startup is still uninitialized.
        return bxd() && !ayv
            || bxe() && !azb && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_domain_termination_mode()
    {
        return ayt;
    }

    internal static void ResetInitialized()
    {
        initialized = 0;
    }

    internal static void ResetUninitialized()
    {
        uninitialized = 0;
    }

    internal static void ResetStartupFlag()
    {
        startupFlag = false;
    }

    internal static void ResetStartupProgress()
    {
        startupProgress = b.Progress.NotStarted;
    }

    internal static void ResetNativeProgress()
    {
        nativeProgress = b.Progress.NotStarted;
    }

    internal static void ResetProcessProgress()
    {
        processProgress = b.Progress.NotStarted;
    }

    internal static void ResetDomainProgress()
    {
        domainProgress = b.Progress.NotStarted;
    }

    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultAppDomain(b.LanguageSupport* self)
    {
        // The stored failure text is replaced first, so a throw from bxh() reports the
        // default-appdomain message.
        InitializeHelperObject((rq*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        bxh();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void RegisterModuleUninitializerHook(b.LanguageSupport* self)
    {
        InitializeHelperObject((rq*)self, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(DomainUnloadCallback));
    }

    [SecurityCritical]
    internal static void Callback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int DomainExitCallback(void* cookie)
    {
        // Runs the exit callbacks, then undoes native startup only if ayy records that it was
        // done. Clearing ayy makes a second call skip _cexit.
        _exit_callback();
        ayv = false;
        if (ayy)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            ayy = false;
        }

        azb = false;
        return 0;
    }

    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void DomainUnloadCallback(object sender, EventArgs e)
    {
        // Exchange flips uninitialized from 0 to 1 and returns the old value, so teardown runs at
        // most once even if the event fires again. Nothing runs if initialized is still 0. For
        // example, with ayw at 2, the first teardown drops it to 1 and skips bxy; the teardown
        // that reaches 0 calls bxy.
        if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
        {
            bool lastReference = Interlocked.Decrement(ref ayw) == 0;
            Callback();
            if (lastReference)
            {
                bxy();
            }
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void HandleNestedException(b.LanguageSupport* self, Exception innerException)
    {
        // Repeats the unload teardown after a failed load. Any error raised here is wrapped
        // together with the original exception, which may be null.
        try
        {
            var lastReference = Interlocked.Decrement(ref ayw) == 0;
            Callback();
            if (lastReference)
            {
                bxy();
            }
        }
        catch (Exception nestedException)
        {
            InvokeAsNested(innerException, nestedException);
        }
        catch
        {
            InvokeAsNested(innerException, null);
        }
    }

    [SecurityCritical]
    internal static unsafe b.LanguageSupport* ConstructLanguageSupport(b.LanguageSupport* self)
    {
        AllocateHelperObject((rq*)self);
        return self;
    }

    [SecurityCritical]
    internal static unsafe void DestructLanguageSupport(b.LanguageSupport* self)
    {
        UninitializeHelperObject((rq*)self);
    }

    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void InitializeLanguageSupport(b.LanguageSupport* self)
    {
        var incremented = false;
        // The increment sits in the finally of an empty try inside a constrained region, so a
        // thread abort cannot fall between the increment and setting incremented. As a result, the
        // catch blocks undo the count exactly when it was taken.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            InitializeHelperObject((rq*)self, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref ayw);
                incremented = true;
            }

            bxv(self);
        }
        catch (Exception exception)
        {
            // The thrown message is whatever InitializeHelperObject stored last, so it names the
            // stage that set it most recently.
            if (incremented)
            {
                HandleNestedException(self, exception);
            }

            ThrowModuleLoadException(GetExceptionMessage((rq*)self), exception);
        }
        catch
        {
            if (incremented)
            {
                HandleNestedException(self, null);
            }

            ThrowModuleLoadException(GetExceptionMessage((rq*)self), null);
        }
    }

    [SecuritySafeCritical]
    internal static unsafe string GetExceptionMessage(rq* self)
    {
        // The first pointer-sized slot of self holds a GCHandle whose Target is the current
        // message, so AllocateHelperObject must have run first.
        var intPtr = new IntPtr(*(void**)self);
        var handle = (GCHandle)intPtr;
        return (string)handle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe rq* InitializeHelperObject(rq* self, string message)
    {
        IntPtr intPtr = new IntPtr(*(void**)self);
        GCHandle handle = (GCHandle)intPtr;
        handle.Target = message;
        return self;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void UninitializeHelperObject(rq* self)
    {
        var intPtr = new IntPtr(*(void**)self);
        var handle = (GCHandle)intPtr;
        // The handle is freed and the slot is set to null, so the released handle value is not
        // read again.
        handle.Free();
        *(void**)self = null;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe rq* AllocateHelperObject(rq* self)
    {
        // Allocates a normal handle with a null target. InitializeHelperObject later sets that
        // target to a message string.
        var ptr = ((IntPtr)GCHandle.Alloc(null)).ToPointer();
        *(void**)self = ptr;
        return self;
    }

    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
    {
        // Widens count to ulong and forwards the call to the ulong overload.
        __ehvec_dtor(ptr, size, (ulong)count, destructor);
    }
}
