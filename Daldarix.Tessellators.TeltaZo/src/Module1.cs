/*
 * Handles the module's load and unload bookkeeping and provides small per-type helpers for native
 * objects. Loading runs through InitializeLanguageSupport. It stores a failure message in a
 * GCHandle held in the support slot and raises lx in a step that cannot be cut short. On any
 * exception it undoes that through CleanupAfterFailedLoad before reporting the stored message.
 * OnDomainUnload and FinalizeModule run the exit callbacks on the way out, and a lock object
 * counted through AddLockRef and RemoveLockRef guards the 256-byte at-exit tables. The Delete
 * helpers run a teardown call and free memory only when bit 0 of flags is set. Each IsAFamily
 * check matches its own type code and otherwise defers to a parent type's check.
 */
#pragma warning disable 109

using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Resources;
using System.Threading;

internal unsafe partial class Module1
{
    internal static bool IsDllMainReasonSet()
    {
        // uint.MaxValue marks the reason as unset, so any other value, including 0, counts as set.
        return __native_dllmain_reason != uint.MaxValue;
    }

    internal static bool IsNativeProcessAttach()
    {
        return __native_dllmain_reason == 1u;
    }

    internal static bool IsNativeProcessDetach()
    {
        return __native_dllmain_reason == 0u;
    }

    internal static bool IsVcclritReasonSet()
    {
        return __native_vcclrit_reason != uint.MaxValue;
    }

    /// <summary>
    /// Returns true when the reason is unset, when the vcclrit reason is set, or when the DllMain
    /// reason is neither 1 nor 0. For example, reason 2 with vcclrit at uint.MaxValue gives true,
    /// while reason 1 with vcclrit at uint.MaxValue gives false.
    /// </summary>
    internal static bool NeedResetStaticNativeState()
    {
        if (!IsDllMainReasonSet())
            return true;

        if (IsVcclritReasonSet())
            return true;

        return !IsNativeProcessAttach() && !IsNativeProcessDetach();
    }

    internal static int InitializeModule(void* cookie)
    {
        // The result is always 0; the KeepAlive call only boxes a constant and does not affect it.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    internal static bool RequiresProcessRestart()
    {
        // && binds tighter than ||, so this reads (etw() && !lt) || (etx() && !lw && startup state
        // uninitialized). With etw() false and etx() true, it returns true only when lw is false
        // and the startup state is still uninitialized.
        return etw() && !lt || etx() && !lw && __native_startup_state == __enative_startup_state.__uninitialized;
    }

    internal static bool IsModuleAlreadyInitialized()
    {
        return lv;
    }

    internal static void ResetInitialized()
    {
        lr = 0;
    }

    internal static void ResetUninitializing()
    {
        lp = 0;
    }

    internal static void ResetDynamicConstructorAttempted()
    {
        lg = false;
    }

    /// <summary>
    /// Each Reset method returns a single field to its starting value (0, false or NotStarted) and
    /// touches nothing else, so callers choose which pieces to reset.
    /// </summary>
    internal static void ResetVtableProgress()
    {
        le = e.Progress.State.NotStarted;
    }

    internal static void ResetNativeProgress()
    {
        lm = e.Progress.State.NotStarted;
    }

    internal static void ResetProcessProgress()
    {
        lu = e.Progress.State.NotStarted;
    }

    internal static void ResetAppDomainProgress()
    {
        lj = e.Progress.State.NotStarted;
    }

    internal static void InitializeDefaultAppDomain(e.LanguageSupport* supportData)
    {
        // The message is stored first, so if eua throws, the text GetHandleMessage reads back from
        // this slot names the default appdomain step.
        SetHandleMessage((NativeHandleSlot*)supportData, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        eua();
    }

    [DebuggerStepThrough]
    internal static void RegisterUnloadEvents(e.LanguageSupport* supportData)
    {
        // As above, the slot's message is replaced before the handler is passed to ikq, so a
        // failure there reports the unload-registration text.
        SetHandleMessage((NativeHandleSlot*)supportData, "The C++ module failed to load during registration for the unload events.\n");
        ikq(new EventHandler(OnDomainUnload));
    }

    internal static void CallAppExitCallback()
    {
        _app_exit_callback();
    }

    internal static int FinalizeModule(void* cookie)
    {
        // The exit callback runs before any of the flags below are cleared.
        _exit_callback();
        lt = false;

        // mf guards _cexit, and clearing it in the same branch makes a repeated FinalizeModule
        // skip both _cexit and the startup-state reset.
        if (mf)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            mf = false;
        }

        lw = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void OnDomainUnload(object source, EventArgs arguments)
    {
        // The body runs only when lr is nonzero, and Interlocked.Exchange lets through only the
        // first caller that swaps lp from 0 to 1, so later unload events do nothing.
        if (lr != 0 && Interlocked.Exchange(ref lp, 1) == 0)
        {
            // The decrement comes before the callback, and eur runs only for the caller that
            // brought lx to zero: for example, from 1 to 0 but not from 2 to 1.
            bool lastOutOfContext = Interlocked.Decrement(ref lx) == 0;
            _app_exit_callback();

            if (lastOutOfContext)
                eur();
        }
    }

    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void CleanupAfterFailedLoad(e.LanguageSupport* supportData, Exception innerException)
    {
        try
        {
            // Undoes the lx increment made by InitializeLanguageSupport, with the same order as
            // the unload path: decrement, app exit callback, then eur on zero.
            bool lastOutOfContext = Interlocked.Decrement(ref lx) == 0;
            CallAppExitCallback();

            if (lastOutOfContext)
                eur();
        }
        catch (Exception innerSupportEx)
        {
            // A failure during cleanup goes to ikp together with the load exception that led here;
            // the catch-all form below passes null because a non-Exception throw gives no object.
            ikp(innerException, innerSupportEx);
        }
        catch
        {
            ikp(innerException, null);
        }
    }

    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void InitializeLanguageSupport(e.LanguageSupport* supportData)
    {
        // Records whether the increment happened, so the catch blocks undo it only when it did.
        bool loadLockIncremented = false;
        RuntimeHelpers.PrepareConstrainedRegions();

        try
        {
            // This generic text stays in the handle unless a later step such as
            // InitializeDefaultAppDomain replaces it with a more specific one.
            SetHandleMessage((NativeHandleSlot*)supportData, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();

            try
            {
            }
            finally
            {
                // The increment and the flag sit in the finally of an empty try so they cannot be
                // split by an interruption, which keeps loadLockIncremented and lx in step.
                Interlocked.Increment(ref lx);
                loadLockIncremented = true;
            }

            euo(supportData);
        }
        catch (Exception supportException)
        {
            // Cleanup runs before ikn reports the failure with whatever message the slot's handle
            // currently holds.
            if (loadLockIncremented)
                CleanupAfterFailedLoad(supportData, supportException);

            ikn(GetHandleMessage((NativeHandleSlot*)supportData), supportException);
        }
        catch
        {
            if (loadLockIncremented)
                CleanupAfterFailedLoad(supportData, null);

            ikn(GetHandleMessage((NativeHandleSlot*)supportData), (Exception)null);
        }
    }

    internal static e.LanguageSupport* ConstructLanguageSupport(e.LanguageSupport* supportData)
    {
        // The slot must be allocated here before SetHandleMessage or GetHandleMessage use it, and
        // released once through DestroyLanguageSupport.
        AllocateHandle((NativeHandleSlot*)supportData);
        return supportData;
    }

    internal static void DestroyLanguageSupport(e.LanguageSupport* supportData)
    {
        FreeHandle((NativeHandleSlot*)supportData);
    }

    [DebuggerStepThrough]
    internal static NativeHandleSlot* AllocateHandle(NativeHandleSlot* slot)
    {
        // The handle starts with a null target, and its IntPtr form is written into the first
        // pointer-sized field of the slot.
        IntPtr handle = (IntPtr)GCHandle.Alloc(null);
        *(IntPtr*)slot = handle;
        return slot;
    }

    [DebuggerStepThrough]
    internal static void FreeHandle(NativeHandleSlot* slot)
    {
        // After Free the slot is zeroed, so a second FreeHandle fails when converting IntPtr.Zero
        // back to a GCHandle instead of freeing a stale handle.
        GCHandle handle = (GCHandle)(*(IntPtr*)slot);
        handle.Free();
        *(IntPtr*)slot = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static NativeHandleSlot* SetHandleMessage(NativeHandleSlot* slot, string message)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)slot);
        // Replacing the target keeps only the latest message, and the string stays reachable while
        // the handle is allocated.
        handle.Target = message;
        return slot;
    }

    internal static string GetHandleMessage(NativeHandleSlot* slot)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)slot);
        // Returns null when no message was set since AllocateHandle.
        return (string)handle.Target;
    }

    [SpecialName]
    internal static std._Container_base_aux* ContainerBaseAuxAssign(std._Container_base_aux* cba, std._Container_base_aux* other)
    {
        // Nothing is copied from other; the assignment only yields the target pointer.
        return cba;
    }

    internal static void _AtModuleExit_m(delegate*<void> pf)
    {
        // Any nonzero result from registering pf ends the process through abort instead of
        // returning an error.
        if (_atexit_m_appdomain(pf) != 0)
            abort();
    }

    internal static void _Fac_tidy_m()
    {
        std._Fac_node* node;
        // Lock id 0 is taken in a finally so that locked becomes true only after ikx returns, and
        // the outer finally releases the lock only in that case.
        int lockId = 0;
        bool locked = false;
        RuntimeHelpers.PrepareConstrainedRegions();

        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();

            try
            {
            }
            finally
            {
                ikx(lockId);
                locked = true;
            }

            // Each node's first pointer-sized field links to the next node. po is advanced before
            // ReleaseFacetNode because flag 1 deletes the node, so the link must be read first;
            // the loop ends when po is null.
            while (po != null)
            {
                node = po;
                po = *(std._Fac_node**)po;
                ReleaseFacetNode(node, 1u);
            }
        }
        finally
        {
            if (locked)
                iky(lockId);
        }
    }

    internal static void* ReleaseFacetNode(std._Fac_node* node, uint flags)
    {
        // evu always runs, and bit 0 of flags decides whether the node is also deleted. The
        // pointer is returned either way, so a caller must not use it after a delete.
        evu(node);

        if ((flags & 1u) != 0u)
            delete(node);

        return node;
    }

    [SpecialName]
    internal static NativeCopyable* NativeCopyableAssign(NativeCopyable* target, NativeCopyable* source)
    {
        // As with ContainerBaseAuxAssign, nothing is copied from source.
        return target;
    }

    [DebuggerStepThrough]
    internal static ValueType GetLockHandle()
    {
        // A nonzero sf is turned back into the GCHandle it encodes and returned boxed as a
        // ValueType; otherwise the result is null.
        if (sf != null)
        {
            IntPtr handle = new IntPtr(sf);
            return GCHandle.FromIntPtr(handle);
        }

        return null;
    }

    [DebuggerStepThrough]
    internal static void SetLockObject(object value)
    {
        // sf is cleared before ewb stores the new object, so GetLockHandle returns null after this
        // call.
        sf = null;
        ewb(value);
    }

    [DebuggerStepThrough]
    internal static bool IsLockInitialized()
    {
        return ewc() != null;
    }

    [DebuggerStepThrough]
    internal static void AddLockRef()
    {
        // The first reference creates a fresh lock object and sets se to 0, so the increment below
        // leaves it at 1; later calls only increment.
        if (!IsLockInitialized())
        {
            object lockObject = new object();
            sf = null;
            ewb(lockObject);
            se = 0;
        }

        se = se + 1;
    }

    [DebuggerStepThrough]
    internal static void RemoveLockRef()
    {
        // ewd runs only on the call that brings se from 1 to 0.
        se = se - 1;

        if (se == 0)
            ewd();
    }

    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        // This requires the lock to exist, because Monitor.Enter throws ArgumentNullException if
        // ewc returns null; TryEnterLock checks first instead.
        Monitor.Enter(ewc());
    }

    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(ewc());
    }

    [DebuggerStepThrough]
    internal static bool TryEnterLock()
    {
        bool entered = false;

        // Enters only when the lock object exists and reports whether it did, so a caller should
        // exit only after a true result.
        if (IsLockInitialized())
        {
            Monitor.Enter(ewc());
            entered = true;
        }

        return entered;
    }

    [DebuggerStepThrough]
    internal static bool TryExitLock()
    {
        bool exited = false;

        if (IsLockInitialized())
        {
            Monitor.Exit(ewc());
            exited = true;
        }

        return exited;
    }

    [DebuggerStepThrough]
    internal static bool AddLockRefAndCheck()
    {
        // The reference count is raised before the check, whatever the check returns.
        AddLockRef();
        return IsLockInitialized();
    }

    [DebuggerStepThrough]
    internal static void RemoveLockRefAtExit()
    {
        // Follows the same counting rule as RemoveLockRef: ewd runs when se reaches 0.
        se = se - 1;

        if (se == 0)
            ewd();
    }

    [DebuggerStepThrough]
    internal static int _initatexit_m()
    {
        int result = 0;

        if (AddLockRefAndCheck())
        {
            // 256 bytes hold 32 entries of 8 bytes. The table address is stored through
            // _encode_pointer, and sc and sd both start at that encoded value.
            IntPtr table = Marshal.AllocHGlobal(256);
            sc = (delegate*<void>*)_encode_pointer(table.ToPointer());
            sd = sc;
            sb = 32ul;
            result = 1;
        }

        // 0 means the lock check failed and no table was allocated.
        return result;
    }

    [DebuggerStepThrough]
    internal static int _initatexit_app_domain()
    {
        if (AddLockRefAndCheck())
        {
            IntPtr table = Marshal.AllocHGlobal(256);
            // Begin and end start equal, so the list starts with no entries and 32 eight-byte
            // slots in its 256 bytes.
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(table.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32ul;
        }

        // Unlike _initatexit_m, this returns 1 even when the lock check fails and nothing is
        // allocated.
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // Gives the module that defines e.ThisModule, which is the module whose tokens
        // ResolveMethodPointer resolves.
        return typeof(e.ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    internal static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        ModuleHandle module = GetThisModuleHandle();
        // The incoming pointer value is used as a metadata token, and the cast through nint to int
        // keeps only its low 32 bits. The result is the entry point from GetFunctionPointer.
        RuntimeMethodHandle method = module.ResolveMethodHandle((int)(nint)methodToken);
        IntPtr pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }

    internal static void iwos_ErrorMessage(int error_number, sbyte* file_name, int line_number, ushort* error_message)
    {
        // line_number is converted to uint without a check, so -1 arrives as 4294967295;
        // error_message is passed as the same address typed as sbyte*.
        iwos_ErrorMessage(error_number, file_name, (uint)line_number, (sbyte*)error_message);
    }

    internal static double iwos_Fabs(double value)
    {
        // NaN fails the < 0 test and is returned as is.
        return value < 0d ? -value : value;
    }

    internal static void* DeleteIwObject(IwObject* that, uint flags)
    {
        // Runs ewq, then frees the memory only when bit 0 of flags is set. Every Delete helper
        // below has this two-step shape with its own teardown call.
        ewq(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static void FreeRaw(void* ptr, IwContext* context)
    {
        // context is not used; the second argument to iwos_Free is computed by ilu from the
        // pointer itself.
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static void ReleaseRaw(void* ptr, IwContext* context)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static void OnParentChanged(IwObject* that)
    {
    }

    internal static void NotifyObject(IwObject* that, IwNotifyOperation eNotifyOperation, void* pData1, void* pData2)
    {
    }

    internal static int IwObjectGetIwType(IwObject* that)
    {
        // Each GetIwType returns a fixed code for its type, and the matching IsAFamily accepts
        // that code or else asks its parent type.
        return 11001;
    }

    internal static int IwObjectIsAFamily(IwObject* that, int type)
    {
        // Every IsAFamily chain in this file ends here, where any code other than its own gives 0.
        return type == 11001 ? 1 : 0;
    }

    internal static void SetDefaultCacheSizes(IwContext* context)
    {
        ext(context, 1000u, 200u, 200u, 200u);
    }

    internal static void* DeleteIwContext(IwContext* context, uint flags)
    {
        // ilh always runs; ilj runs only when bit 0 of flags is set.
        ilh(context);

        if ((flags & 1u) != 0u)
            ilj(context);

        return context;
    }

    internal static IwContextLock* ContextLockConstruct(IwContextLock* pLock, IwContext* rContext)
    {
        *(IwContext**)pLock = rContext;
        // The context pointer is kept in the lock's first field, and eya receives the value read
        // back from there. ContextLockUnlock reads the same field, so it must not change while the
        // lock object lives.
        eya(pLock, *(IwContext**)pLock);
        return pLock;
    }

    internal static void ContextLockDestruct(IwContextLock* pLock)
    {
        // Destruction only runs the unlock step, so each constructed lock object reaches exs once
        // when it is destructed.
        ContextLockUnlock(pLock);
    }

    internal static void ContextLockUnlock(IwContextLock* pLock)
    {
        exs(*(IwContext**)pLock);
    }

    internal static IwVector2d* Vector2dConstruct(IwVector2d* that)
    {
        return that;
    }

    internal static void Vector2dDestruct(IwVector2d* that)
    {
    }

    internal static double Vector2dLength(IwVector2d* that)
    {
        // The length is the square root of the value eye computes for the vector; Vector3dLength
        // does the same with eyx.
        return iwos_Sqrt(eye(that));
    }

    internal static IwVector3d* Vector3dConstruct(IwVector3d* that)
    {
        return that;
    }

    internal static void Vector3dDestruct(IwVector3d* that)
    {
    }

    internal static double Vector3dLength(IwVector3d* that)
    {
        return iwos_Sqrt(eyx(that));
    }

    internal static int Vector3dCross(IwVector3d* that, IwVector3d* other)
    {
        // Always returns 0 without reading either vector.
        return 0;
    }

    internal static void DdConstruct(DdCollection* that)
    {
        // Each collection constructor calls its own initializer with 0, null and 0 after the
        // pointer.
        fko(that, 0u, null, 0u);
    }

    internal static void* DdDelete(DdCollection* that, uint flags)
    {
        // flp runs first, and the memory is freed only when bit 0 of flags is set.
        flp(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static void DeConstruct(DeCollection* that)
    {
        flr(that, 0u, null, 0u);
    }

    internal static void* DeDelete(DeCollection* that, uint flags)
    {
        fms(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static void DfConstruct(DfCollection* that)
    {
        fmu(that, 0u, null, 0u);
    }

    internal static void* DfDelete(DfCollection* that, uint flags)
    {
        fnv(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static void DgConstruct(DgCollection* that)
    {
        fnx(that, 0u, null, 0u);
    }

    internal static void* DgDelete(DgCollection* that, uint flags)
    {
        foz(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static void DhConstruct(DhCollection* that)
    {
        fpb(that, 0u, null, 0u);
    }

    internal static void* DhDelete(DhCollection* that, uint flags)
    {
        fqc(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static void DiConstruct(DiCollection* that)
    {
        fqe(that, 0u, null, 0u);
    }

    internal static void* DiDelete(DiCollection* that, uint flags)
    {
        frf(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static void DjConstruct(DjCollection* that)
    {
        frh(that, 0u, null, 0u);
    }

    internal static void* DjDelete(DjCollection* that, uint flags)
    {
        fsi(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static void* MemPoolGetPool(IwMemPool* that)
    {
        // Reads the first pointer-sized field of the pool object.
        return *(void**)that;
    }

    internal static double Extent3dDistance(IwExtent3d* that, IwExtent3d* crOther)
    {
        // The distance is the square root of what fbl returns for the two extents; the next method
        // does the same with fbm.
        return iwos_Sqrt(fbl(that, crOther));
    }

    internal static double Extent3dDistanceWithinControlPoints(IwExtent3d* that, IwExtent3d* crOther)
    {
        return iwos_Sqrt(fbm(that, crOther));
    }

    internal static int AObjectGetIwType(IwAObject* that)
    {
        return 12060;
    }

    internal static int AObjectIsAFamily(IwAObject* that, int type)
    {
        // Example: AObjectIsAFamily(x, 11001) misses 12060, falls through to IwObjectIsAFamily,
        // and returns 1.
        if (12060 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static void* DeleteAObject(IwAObject* that, uint flags)
    {
        ilw(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static int TopologyGetIwType(IwTopology* that)
    {
        return 16001;
    }

    internal static int TopologyIsAFamily(IwTopology* that, int type)
    {
        // A topology matches 16001, then 12060, then 11001; any other code returns 0.
        if (16001 == type)
            return 1;
        else
            return AObjectIsAFamily((IwAObject*)that, type);
    }

    internal static void* DeleteTopology(IwTopology* that, uint flags)
    {
        ing(that);

        // The free step goes through TopologyFree rather than FreeRaw.
        if ((flags & 1u) != 0u)
            TopologyFree(that);

        return that;
    }

    internal static void TopologyFree(void* ptr)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static void TopologyFree(void* ptr, IwObject* owner)
    {
        // owner is not used; this overload frees exactly as the one-argument form does.
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static void TopologySetWritable(IwTopology* that, uint mask, int bBool)
    {
        // A nonzero bBool sends the mask to fcr, and zero sends it to fcs.
        if (bBool != 0)
            fcr(that, mask);
        else
            fcs(that, mask);
    }

    internal static int OwningTopologyGetIwType(IwOwningTopology* that)
    {
        return 16010;
    }

    internal static int OwningTopologyIsAFamily(IwOwningTopology* that, int type)
    {
        // An owning topology matches 16010 and then every code in the topology chain.
        if (16010 == type)
            return 1;
        else
            return TopologyIsAFamily((IwTopology*)that, type);
    }

    internal static void* DeleteOwningTopology(IwOwningTopology* that, uint flags)
    {
        fdg(that);

        if ((flags & 1u) != 0u)
            TopologyFree(that);

        return that;
    }

    internal static void DlConstruct(DlCollection* that)
    {
        fso(that, 0u, null, 0u);
    }

    internal static void* DlDelete(DlCollection* that, uint flags)
    {
        ftp(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static IwDisplayParameters* DisplayParametersConstruct(IwDisplayParameters* that)
    {
        *(int*)that = 0;
        return that;
    }

    internal static int SAGObjectGetIwType(IwSAGObject* that)
    {
        return 16050;
    }

    internal static int SAGObjectIsAFamily(IwSAGObject* that, int type)
    {
        if (16050 == type)
            return 1;
        else
            return AObjectIsAFamily((IwAObject*)that, type);
    }

    internal static void* DeleteSAGObject(IwSAGObject* that, uint flags)
    {
        ilq(that);

        if ((flags & 1u) != 0u)
            TopologyFree(that);

        return that;
    }

    internal static IwExtent1d* Extent1dConstruct(IwExtent1d* that)
    {
        // fel initializes the extent, and Extent1dGetMin later reads the first double stored in
        // it.
        fel(that);
        return that;
    }

    internal static void Extent1dDestruct(IwExtent1d* that)
    {
    }

    internal static double Extent1dGetMin(IwExtent1d* that)
    {
        return *(double*)that;
    }

    internal static IwPeriodicExtent1d* PeriodicExtent1dConstruct(IwPeriodicExtent1d* that)
    {
        return that;
    }

    internal static void PeriodicExtent1dDestruct(IwPeriodicExtent1d* that)
    {
    }

    /// <summary>
    /// The minimum is read as the first double in the object, in the same way as for IwExtent1d.
    /// </summary>
    internal static double PeriodicExtent1dGetMin(IwPeriodicExtent1d* that)
    {
        return *(double*)that;
    }

    internal static void SolutionDestruct(IwSolution* that)
    {
    }

    internal static int SolutionArrayGetIwType(IwSolutionArray* that)
    {
        return 12020;
    }

    internal static int SolutionArrayIsAFamily(IwSolutionArray* that, int type)
    {
        if (12020 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static void* DeleteSolutionArray(IwSolutionArray* that, uint flags)
    {
        fgh(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static void SolutionArrayReset(IwSolutionArray* that)
    {
        ilk(that, 0u);
    }

    /// <summary>
    /// This returns 0 without using its argument, as do IsLinear, Transform and CheckTolerance;
    /// GetOuterSubEntity and IsValid return 1, and Print returns 1001.
    /// </summary>
    internal static int CurveEvaluateCurvature(IwCurve* that)
    {
        return 0;
    }

    internal static int CurveGetOuterSubEntity(IwCurve* that)
    {
        return 1;
    }

    internal static int CurveIsLinear(IwCurve* that, uint lNumberOfSamplePoints, double dTol, IwVector3d* rLinePoint, IwVector3d* rLineVector)
    {
        return 0;
    }

    internal static int CurvePrint(IwCurve* that, sbyte* buffer, int length)
    {
        return 1001;
    }

    internal static int CurveGetIwType(IwCurve* that)
    {
        return 14001;
    }

    internal static int CurveIsAFamily(IwCurve* that, int type)
    {
        // Example: CurveIsAFamily(x, 12060) misses 14001, and AObjectIsAFamily then returns 1.
        if (14001 == type)
            return 1;
        else
            return AObjectIsAFamily((IwAObject*)that, type);
    }

    internal static void* DeleteCurve(IwCurve* that, uint flags)
    {
        fha(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static void DmConstruct(DmCollection* that)
    {
        ftr(that, 0u, null, 0u);
    }

    internal static void* DmDelete(DmCollection* that, uint flags)
    {
        fus(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static int CurveGetSegments(IwCurve* that, DfCollection* rSegments)
    {
        // fna is applied to the caller's collection before 1000 is returned; nothing is read from
        // the curve.
        fna(rSegments);
        return 1000;
    }

    internal static int CurveTransform(IwCurve* that)
    {
        return 0;
    }

    internal static uint CurveGetMaxEvaluationOrder(IwCurve* that)
    {
        // Together with CurveGetMinEvaluationOrder, this fixes the evaluation order range at 2 to
        // 3.
        return 3u;
    }

    internal static uint CurveGetMinEvaluationOrder(IwCurve* that)
    {
        return 2u;
    }

    internal static int CurveCheckTolerance(IwCurve* that, double d3DTolerance)
    {
        return 0;
    }

    internal static int CurveIsValid(IwCurve* that, IwValidityCheckType eChecks, IwValidityCheckType* reCheckFailed)
    {
        return 1;
    }

    internal static int CurveIntersectWithEllipse(IwCurve* that, IwExtent1d* crInterval, IwEllipse* crOtherCurve, IwExtent1d* crOtherInterval, double dDistanceTolerance, int* rbNeedsMoreIntersections, IwSolutionArray* rSolutions)
    {
        // fgg is applied to rSolutions and the flag is set to 1 whatever the inputs are; the line
        // version does the same.
        fgg(rSolutions);
        *rbNeedsMoreIntersections = 1;
        return 1000;
    }

    internal static int CurveIntersectWithLine(IwCurve* that, IwExtent1d* crInterval, IwLine* crOtherCurve, IwExtent1d* crOtherInterval, double dDistanceTolerance, int* rbNeedsMoreIntersections, IwSolutionArray* rSolutions)
    {
        fgg(rSolutions);
        *rbNeedsMoreIntersections = 1;
        return 1000;
    }

    internal static int CurveCopy(IwCurve* that, IwContext* crContext, IwExtent1d* crInterval, IwCurve** rpNewCurve)
    {
        *rpNewCurve = null;
        return 1000;
    }

    internal static int CurveSolve(IwCurve* that, IwExtent1d* crInterval, IwSolverOperationType eSolverOperation, IwVector3d* crTestPoint, IwVector3d* cpOptInteriorPointingVector, double dDistanceTolerance, double* cpdOptTargetDistance, IwSolutionRequestedType eSolutionRequested, IwSolutionArray* rSolutions)
    {
        // Returns 1001 without touching rSolutions.
        return 1001;
    }

    internal static int BSplineCurveIncreaseDegree(IwBSplineCurve* that, uint lNewDegree)
    {
        // ilp's result is passed back unchanged.
        return ilp(that, lNewDegree);
    }

    internal static int BSplineCurveGetIwType(IwBSplineCurve* that)
    {
        return 14033;
    }

    internal static int BSplineCurveIsAFamily(IwBSplineCurve* that, int type)
    {
        // Example: BSplineCurveIsAFamily(x, 12060) is not 14033, CurveIsAFamily finds it is not
        // 14001, and AObjectIsAFamily matches it and returns 1. Code 16001 returns 0 because the
        // topology codes are not in this chain.
        if (14033 == type)
            return 1;
        else
            return CurveIsAFamily((IwCurve*)that, type);
    }

    internal static void BSplineCurveShrink(IwBSplineCurve* that)
    {
        // Passes 3 to ilo.
        ilo(that, 3u);
    }

    internal static void DnConstruct(DnCollection* that)
    {
        fuu(that, 0u, null, 0u);
    }

    internal static void* DnDelete(DnCollection* that, uint flags)
    {
        fvv(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static IwPointClassType PointClassGet(IwPointClass* that)
    {
        // The point class is stored in the first field, and Get and Set read and write it
        // directly.
        return *(IwPointClassType*)that;
    }

    internal static void PointClassSet(IwPointClass* that, IwPointClassType ePointClass)
    {
        *(IwPointClassType*)that = ePointClass;
    }

    internal static void BrepFree(void* ptr)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static void BrepFree(void* ptr, IwContext* context)
    {
        // context is not used; both BrepFree overloads free in the same way.
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static int BrepGetIwType(IwBrep* that)
    {
        return 16011;
    }

    internal static int BrepIsAFamily(IwBrep* that, int type)
    {
        // A brep matches 16011, then 16050, 12060 and 11001.
        if (16011 == type)
            return 1;
        else
            return SAGObjectIsAFamily((IwSAGObject*)that, type);
    }

    internal static void DpConstruct(DpCollection* that)
    {
        fvx(that, 0u, null, 0u);
    }

    internal static void* DpDelete(DpCollection* that, uint flags)
    {
        fwy(that);

        if ((flags & 1u) != 0u)
            FreeRaw(that);

        return that;
    }

    internal static uint DdAddElement(DdCollection* that, uint pNewElement)
    {
        return flc(that, pNewElement);
    }

    internal static int DdGetIwType(DdCollection* that)
    {
        // Every collection type here reports 12040, so IsAFamily cannot tell one collection type
        // from another; each falls back to the IwObject check.
        return 12040;
    }

    internal static int DdIsAFamily(DdCollection* that, int type)
    {
        if (12040 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static uint DeAddElement(DeCollection* that, int pNewElement)
    {
        return fmf(that, pNewElement);
    }

    internal static int DeGetIwType(DeCollection* that)
    {
        return 12040;
    }

    internal static int DeIsAFamily(DeCollection* that, int type)
    {
        if (12040 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static uint DfAddElement(DfCollection* that, double pNewElement)
    {
        return fni(that, pNewElement);
    }

    internal static int DfGetIwType(DfCollection* that)
    {
        return 12040;
    }

    internal static int DfIsAFamily(DfCollection* that, int type)
    {
        if (12040 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static uint DgAddElement(DgCollection* that, double* pNewElement)
    {
        return fol(that, pNewElement);
    }

    internal static int DgGetIwType(DgCollection* that)
    {
        return 12040;
    }

    internal static int DgIsAFamily(DgCollection* that, int type)
    {
        if (12040 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static uint DhAddElement(DhCollection* that, sbyte pNewElement)
    {
        return fpp(that, pNewElement);
    }

    internal static int DhGetIwType(DhCollection* that)
    {
        return 12040;
    }

    internal static int DhIsAFamily(DhCollection* that, int type)
    {
        if (12040 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static int DiGetIwType(DiCollection* that)
    {
        return 12040;
    }

    internal static int DiIsAFamily(DiCollection* that, int type)
    {
        if (12040 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static uint DjAddElement(DjCollection* that, int pNewElement)
    {
        return frv(that, pNewElement);
    }

    internal static int DjGetIwType(DjCollection* that)
    {
        return 12040;
    }

    internal static int DjIsAFamily(DjCollection* that, int type)
    {
        if (12040 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static uint DlAddElement(DlCollection* that, IwAssembly* pNewElement)
    {
        return ftc(that, pNewElement);
    }

    internal static int DlGetIwType(DlCollection* that)
    {
        return 12040;
    }

    internal static int DlIsAFamily(DlCollection* that, int type)
    {
        if (12040 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static uint DmAddElement(DmCollection* that, IwCurve* pNewElement)
    {
        return fuf(that, pNewElement);
    }

    internal static int DmGetIwType(DmCollection* that)
    {
        return 12040;
    }

    internal static int DmIsAFamily(DmCollection* that, int type)
    {
        if (12040 == type)
            return 1;
        else
            return IwObjectIsAFamily((IwObject*)that, type);
    }

    internal static uint DnAddElement(DnCollection* that, IwBSplineCurve* pNewElement)
    {
        // fvi's result is returned as is, like every AddElement helper above.
        return fvi(that, pNewElement);
    }
}
