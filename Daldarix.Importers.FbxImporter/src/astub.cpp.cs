internal partial class Module1 {
    /// <summary>
    /// FixedAddressValueType keeps this static at one address for as long as the domain lives, so
    /// native code may hold a pointer to it. ResetVtablesInitialization puts it back to
    /// default(d.Progress.State).
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static d.Progress.State vtablesInitialization;

    /// <summary>
    /// Only ResetIsDefaultDomain writes it here, setting it back to false.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool isDefaultDomain;

    /// <summary>
    /// ResetPerAppDomainInitialization returns this to default(d.Progress.State). That is the zero
    /// value of the type.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static d.Progress.State perAppDomainInitialization;

    /// <summary>
    /// ResetNativeInitialization returns this to default(d.Progress.State). Like the other progress
    /// fields, it has a fixed address that native code can point at.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static d.Progress.State nativeInitialization;

    /// <summary>
    /// Once-only guard for DomainUnload, which swaps 1 in atomically and proceeds only when the old
    /// value was 0. ResetUninitialized stores 0 again, so the next unload can run its cleanup.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int isUninitialized;

    /// <summary>
    /// DomainUnload does nothing while this is 0. ResetInitialized sets it back to 0.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int isInitialized;

    /// <summary>
    /// ResetPerProcessInitialization returns this to default(d.Progress.State).
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static d.Progress.State perProcessInitialization;

    /// <summary>
    /// _initatexit_app_domain sets this to 32, the number of 8-byte entries that fit in its
    /// 256-byte buffer (256 / 8 = 32).
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Holds the buffer address from _initatexit_app_domain only after it has passed through
    /// _encode_pointer. It is not a raw address and must not be used as one directly.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Starts equal to __onexitbegin_app_domain, so right after setup no entry lies between the
    /// two.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// AddLockReference raises this by one and ReleaseLockReference lowers it, calling ov on the
    /// step to zero. AddLockReference restarts it at 0 whenever IsLockInitialized is false.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int lockReferenceCount;

    /// <summary>
    /// GetLockHandle reads this as the IntPtr form of a GCHandle, and null means no handle.
    /// AddLockReference clears it before handing a new lock object to ot.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* lockHandle;

    /// <summary>
    /// Has no managed body: MethodImplOptions.Unmanaged marks the implementation as native code.
    /// PreserveSig passes the native return value back unchanged, without HRESULT translation.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// Declared Cdecl with SetLastError = true, so Marshal.GetLastWin32Error right after a call
    /// returns the error code that call left. The other DllImport declarations below use the same
    /// settings.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void _amsg_exit(int p0);

    /// <summary>
    /// Sets up the C runtime's stack-buffer security cookie. It takes no arguments and returns
    /// nothing.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    /// <summary>
    /// p0 is the pause length in milliseconds. A value of 0 gives up the rest of the current time
    /// slice without a real pause.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void up(string p0, System.Exception p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void up(string p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void uq();

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void ur(System.Exception p0, System.Exception p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void us(System.EventHandler p0);

    /// <summary>
    /// Runs the C runtime's exit-time cleanup without ending the process. UninitializeDefaultDomain
    /// calls it only while ep is set.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void _cexit();

    /// <summary>
    /// Ends the process abnormally and does not return to the caller.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void terminate();

    /// <summary>
    /// _initatexit_m and _initatexit_app_domain store their buffer addresses only after passing
    /// them through this call. The fields therefore never hold the plain address of the buffer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encode_pointer(void* p0);

    /// <summary>
    /// Reverses _encode_pointer. A value read back from an encoded field has to pass through this
    /// before it can be used as an address.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _decode_pointer(void* p0);

    /// <summary>
    /// Gives the encoded form of a null pointer. An encoded field that holds no address compares
    /// equal to this value, not to a plain null.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encoded_null();

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void uu(std.v* p0);

    /// <summary>
    /// The @ prefix lets the C# keyword new serve as the method name. p0 is a 64-bit byte count.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(ulong p0);

    /// <summary>
    /// DestroyString calls this on the string pointer itself, but only when bit 0 of its flags
    /// argument is set.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void uv(void* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* uw(std.exception* p0, std.exception* p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ux(std.exception* p0);

    /// <summary>
    /// Ends the process with p0 as the exit code after running the C runtime's exit handlers.
    /// Unlike _cexit it never returns.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void exit(int p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int _purecall();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxScene* uy(fbxsdk_2011_3.KFbxSdkManager* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxIO.EError uz(fbxsdk_2011_3.KFbxIO* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* va(fbxsdk_2011_3.KFbxIO* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxExporter* vb(fbxsdk_2011_3.KFbxSdkManager* p0, sbyte* p1);

    /// <summary>
    /// UnmanagedType.U1 marshals each bool here, both the return value and the parameter, as a
    /// single byte to match a one-byte native bool. The default four-byte marshaling would not line
    /// up with such a value.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool vc(fbxsdk_2011_3.KFbxExporter* p0, fbxsdk_2011_3.KFbxDocument* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxDataType* vd(fbxsdk_2011_3.KFbxDataType* p0, fbxsdk_2011_3.KFbxDataType* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ve(fbxsdk_2011_3.KFbxDataType* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.EFbxType vf(fbxsdk_2011_3.KFbxDataType* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxIOSettings* vg(fbxsdk_2011_3.KFbxSdkManager* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void vh(fbxsdk_2011_3.KFbxIOSettings* p0, sbyte* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void vi(fbxsdk_2011_3.KFbxIOSettings* p0, sbyte* p1, fbxsdk_2011_3.KString* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void vj(void* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KString* vk(fbxsdk_2011_3.KString* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void vl(sbyte* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.fbxBlob* vm(fbxsdk_2011_3.fbxBlob* p0, fbxsdk_2011_3.fbxBlob* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void vn(fbxsdk_2011_3.KFbxLayerElement* p0, fbxsdk_2011_3.KFbxLayerContainer* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool vo(fbxsdk_2011_3.KFbxLayerElement* p0, fbxsdk_2011_3.KFbxStream* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool vp(fbxsdk_2011_3.KFbxLayerElement* p0, fbxsdk_2011_3.KFbxStream* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* vq(ulong p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxImporter* vr(fbxsdk_2011_3.KFbxSdkManager* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void vs(fbxsdk_2011_3.KFbxImporter* p0, int* p1, int* p2, int* p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool vt(fbxsdk_2011_3.KFbxImporter* p0, fbxsdk_2011_3.KFbxDocument* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int vu(fbxsdk_2011_3.KFbxImporter* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int vv(fbxsdk_2011_3.KFbxImporter* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxTakeInfo* vw(fbxsdk_2011_3.KFbxImporter* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KString* vx(fbxsdk_2011_3.KFbxImporter* p0, fbxsdk_2011_3.KString* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool vy(fbxsdk_2011_3.KFbxImporter* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool vz(fbxsdk_2011_3.KFbxImporter* p0, fbxsdk_2011_3.KFbxAxisSystem* p1, fbxsdk_2011_3.KFbxSystemUnit* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxSdkManager* wa();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void wb(int* p0, int* p1, int* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxIOPluginRegistry* wc(fbxsdk_2011_3.KFbxSdkManager* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool wd(fbxsdk_2011_3.KFbxSdkManager* p0, sbyte* p1, sbyte* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KString* we(fbxsdk_2011_3.KString* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KString* we(fbxsdk_2011_3.KString* p0, fbxsdk_2011_3.KString* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void wf(fbxsdk_2011_3.KString* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* wg(fbxsdk_2011_3.KString* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* wh(fbxsdk_2011_3.KString* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wi(fbxsdk_2011_3.KString* p0, sbyte* p1, ulong p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxLayerElementArray* wj(fbxsdk_2011_3.KFbxLayerElementArray* p0, fbxsdk_2011_3.EFbxType p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void wk(fbxsdk_2011_3.KFbxLayerElementArray* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool wl(fbxsdk_2011_3.KFbxLayerElementArray* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void wm(fbxsdk_2011_3.KFbxLayerElementArray* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* wn(fbxsdk_2011_3.KFbxLayerElementArray* p0, fbxsdk_2011_3.KFbxLayerElementArray.ELockMode p1, fbxsdk_2011_3.EFbxType p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void py(fbxsdk_2011_3.KFbxLayerElementArray* p0, void** p1, fbxsdk_2011_3.EFbxType p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe ulong wo(fbxsdk_2011_3.KFbxLayerElementArray* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wp(fbxsdk_2011_3.KFbxLayerElementArray* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void wq(fbxsdk_2011_3.KFbxLayerElementArray* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void wr(fbxsdk_2011_3.KFbxLayerElementArray* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ws(fbxsdk_2011_3.KFbxLayerElementArray* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void wt(fbxsdk_2011_3.KFbxLayerElementArray* p0, int p1, void* p2, fbxsdk_2011_3.EFbxType p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool wu(fbxsdk_2011_3.KFbxLayerElementArray* p0, int p1, void** p2, fbxsdk_2011_3.EFbxType p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* wv(fbxsdk_2011_3.KFbxLayerElementArray* p0, int p1, fbxsdk_2011_3.EFbxType p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ww(fbxsdk_2011_3.KFbxLayerElementArray* p0, fbxsdk_2011_3.EFbxType p1, void** p2, ulong* p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool wx(fbxsdk_2011_3.KFbxIOPluginRegistry* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wy(fbxsdk_2011_3.KFbxIOPluginRegistry* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* wz(fbxsdk_2011_3.KFbxIOPluginRegistry* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int xa(fbxsdk_2011_3.KFbxIOPluginRegistry* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* xb(sbyte* p0, ulong p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe double xc(fbxsdk_2011_3.KTime* p0);

    /// <summary>
    /// Copies p2 bytes from p1 to p0 and returns p0. Overlapping ranges are handled correctly,
    /// which InsertAt depends on when it shifts items one slot up within the same block.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

    /// <summary>
    /// Runtime support for a checked cast between native class types. It returns null when the
    /// object is not of the requested type, so each result needs a null test before use.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxXMatrix* xd(fbxsdk_2011_3.KFbxXMatrix* p0, fbxsdk_2011_3.KFbxXMatrix* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void xe(fbxsdk_2011_3.KFbxXMatrix* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector4* xf(fbxsdk_2011_3.KFbxXMatrix* p0, fbxsdk_2011_3.KFbxVector4* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxXMatrix* xg(fbxsdk_2011_3.KFbxXMatrix* p0, fbxsdk_2011_3.KFbxXMatrix* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxXMatrix* xh(fbxsdk_2011_3.KFbxXMatrix* p0, fbxsdk_2011_3.KFbxXMatrix* p1, fbxsdk_2011_3.KFbxXMatrix* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxXMatrix* xi(fbxsdk_2011_3.KFbxXMatrix* p0, fbxsdk_2011_3.KFbxXMatrix* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxNode* xj(fbxsdk_2011_3.KFbxScene* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxAnimEvaluator* xk(fbxsdk_2011_3.KFbxScene* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* xl(fbxsdk_2011_3.KFbxTexture* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe double xm(fbxsdk_2011_3.KFbxTexture* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe double xn(fbxsdk_2011_3.KFbxTexture* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe double xo(fbxsdk_2011_3.KFbxTexture* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe double xp(fbxsdk_2011_3.KFbxTexture* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* xq(fbxsdk_2011_3.KFbxObject* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxScene* xr(fbxsdk_2011_3.KFbxObject* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int xs(fbxsdk_2011_3.KFbxLayerContainer* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxLayer* xt(fbxsdk_2011_3.KFbxLayerContainer* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void xu(fbxsdk_2011_3.KFbxPropertyHandle* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxPropertyHandle* xv(fbxsdk_2011_3.KFbxPropertyHandle* p0, fbxsdk_2011_3.KFbxPropertyHandle* p1, sbyte* p2, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int* xw(fbxsdk_2011_3.KFbxMesh* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxNode* xx(fbxsdk_2011_3.KFbxNode* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int xy(fbxsdk_2011_3.KFbxNode* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxNode* xz(fbxsdk_2011_3.KFbxNode* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxNode* ya(fbxsdk_2011_3.KFbxNode* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxNodeAttribute* yb(fbxsdk_2011_3.KFbxNode* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void yc(fbxsdk_2011_3.KFbxNode* p0, fbxsdk_2011_3.KFbxNode.EPivotSet p1, fbxsdk_2011_3.KFbxNode.EPivotState p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int yd(fbxsdk_2011_3.KFbxNode* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxSurfaceMaterial* ye(fbxsdk_2011_3.KFbxNode* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector2* yf(fbxsdk_2011_3.KFbxVector2* p0, fbxsdk_2011_3.KFbxVector2* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector2* yf(fbxsdk_2011_3.KFbxVector2* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void yg(fbxsdk_2011_3.KFbxVector2* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe double yh(fbxsdk_2011_3.KFbxVector2* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxMaterialConverter* yi(fbxsdk_2011_3.KFbxMaterialConverter* p0, fbxsdk_2011_3.KFbxSdkManager* p1, fbxsdk_2011_3.KFbxSurfaceMaterial* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void yj(fbxsdk_2011_3.KFbxMaterialConverter* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool yk(fbxsdk_2011_3.KFbxMaterialConverter* p0, fbxsdk_2011_3.KFbxScene* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.br* yl(fbxsdk_2011_3.KFbxSurfacePhong* p0, fbxsdk_2011_3.br* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.bs* ym(fbxsdk_2011_3.KFbxSurfacePhong* p0, fbxsdk_2011_3.bs* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.br* yn(fbxsdk_2011_3.KFbxSurfacePhong* p0, fbxsdk_2011_3.br* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxAxisSystem* yo(fbxsdk_2011_3.KFbxAxisSystem* p0, fbxsdk_2011_3.KFbxAxisSystem.ePreDefinedAxisSystem p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxAxisSystem* yo(fbxsdk_2011_3.KFbxAxisSystem* p0, fbxsdk_2011_3.KFbxAxisSystem.eUpVector p1, fbxsdk_2011_3.KFbxAxisSystem.eFrontVector p2, fbxsdk_2011_3.KFbxAxisSystem.eCoorSystem p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void yp(fbxsdk_2011_3.KFbxAxisSystem* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void yq(fbxsdk_2011_3.KFbxAxisSystem* p0, fbxsdk_2011_3.KFbxScene* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void yr(fbxsdk_2011_3.KFbxAnimEvaluator* p0, fbxsdk_2011_3.KFbxAnimStack* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxXMatrix* ys(fbxsdk_2011_3.KFbxAnimEvaluator* p0, fbxsdk_2011_3.KFbxNode* p1, fbxsdk_2011_3.KTime p2, fbxsdk_2011_3.KFbxNode.EPivotSet p3, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p4, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p5);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* yt(fbxsdk_2011_3.kFbxClassId* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool yu(fbxsdk_2011_3.kFbxClassId* p0, fbxsdk_2011_3.kFbxClassId p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxSystemUnit* yv(fbxsdk_2011_3.KFbxSystemUnit* p0, double p1, double p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void yw(fbxsdk_2011_3.KFbxSystemUnit* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void yx(fbxsdk_2011_3.KFbxSystemUnit* p0, fbxsdk_2011_3.KFbxScene* p1, fbxsdk_2011_3.KFbxSystemUnit.KFbxUnitConversionOptions* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxProperty* yy(fbxsdk_2011_3.KFbxProperty* p0, fbxsdk_2011_3.KFbxPropertyHandle* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxProperty* yy(fbxsdk_2011_3.KFbxProperty* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void yz(fbxsdk_2011_3.KFbxProperty* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxObject* za(fbxsdk_2011_3.KFbxProperty* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxProperty* zb(fbxsdk_2011_3.KFbxProperty* p0, fbxsdk_2011_3.KFbxProperty* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool zc(fbxsdk_2011_3.KFbxProperty* p0, void* p1, fbxsdk_2011_3.EFbxType p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxAnimCurveNode* zd(fbxsdk_2011_3.KFbxProperty* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p1, sbyte* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ze(fbxsdk_2011_3.KFbxProperty* p0, fbxsdk_2011_3.kFbxClassId* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxObject* zf(fbxsdk_2011_3.KFbxProperty* p0, fbxsdk_2011_3.kFbxClassId* p1, int p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxObject* zg(fbxsdk_2011_3.KFbxProperty* p0, fbxsdk_2011_3.kFbxClassId* p1, sbyte* p2, int p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxNode* zh(fbxsdk_2011_3.KFbxNodeAttribute* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void zi(fbxsdk_2011_3.KTime* p0, double p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.br* zj(fbxsdk_2011_3.KFbxSurfaceLambert* p0, fbxsdk_2011_3.br* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.br* zk(fbxsdk_2011_3.KFbxSurfaceLambert* p0, fbxsdk_2011_3.br* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.br* zl(fbxsdk_2011_3.KFbxSurfaceLambert* p0, fbxsdk_2011_3.br* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.bs* zm(fbxsdk_2011_3.KFbxSurfaceLambert* p0, fbxsdk_2011_3.bs* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector4* zn(fbxsdk_2011_3.KFbxVector4* p0, fbxsdk_2011_3.bi* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector4* zn(fbxsdk_2011_3.KFbxVector4* p0, double p1, double p2, double p3, double p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector4* zn(fbxsdk_2011_3.KFbxVector4* p0, fbxsdk_2011_3.KFbxVector4* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector4* zn(fbxsdk_2011_3.KFbxVector4* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void zo(fbxsdk_2011_3.KFbxVector4* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector4* zp(fbxsdk_2011_3.KFbxVector4* p0, fbxsdk_2011_3.bi* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector4* zp(fbxsdk_2011_3.KFbxVector4* p0, fbxsdk_2011_3.KFbxVector4* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe double* zq(fbxsdk_2011_3.KFbxVector4* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe double zr(fbxsdk_2011_3.KFbxVector4* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector4* zs(fbxsdk_2011_3.KFbxVector4* p0, fbxsdk_2011_3.KFbxVector4* p1, fbxsdk_2011_3.KFbxVector4* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxVector4* zt(fbxsdk_2011_3.KFbxVector4* p0, fbxsdk_2011_3.KFbxVector4* p1, double p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void zu(fbxsdk_2011_3.KFbxVector4* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool zv(fbxsdk_2011_3.KFbxAnimCurveNode* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int zw(fbxsdk_2011_3.KFbxAnimCurveNode* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxAnimCurve* zx(fbxsdk_2011_3.KFbxAnimCurveNode* p0, uint p1, uint p2, sbyte* p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxLayerElementNormal* zy(fbxsdk_2011_3.KFbxLayer* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxLayerElementMaterial* zz(fbxsdk_2011_3.KFbxLayer* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxLayerElementPolygonGroup* aaa(fbxsdk_2011_3.KFbxLayer* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxLayerElementUV* aab(fbxsdk_2011_3.KFbxLayer* p0, fbxsdk_2011_3.KFbxLayerElement.ELayerElementType p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxLayerElementTexture* aac(fbxsdk_2011_3.KFbxLayer* p0, fbxsdk_2011_3.KFbxLayerElement.ELayerElementType p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int aad(fbxsdk_2011_3.KFbxScene* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxPose* aae(fbxsdk_2011_3.KFbxScene* p0, int p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxGlobalSettings* aaf(fbxsdk_2011_3.KFbxScene* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxCache* aag(fbxsdk_2011_3.KFbxVertexCacheDeformer* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void aah(fbxsdk_2011_3.KFbxVertexCacheDeformer* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool aai(fbxsdk_2011_3.KFbxVertexCacheDeformer* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxGeometry* aaj(fbxsdk_2011_3.KFbxNode* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxMesh* aak(fbxsdk_2011_3.KFbxNode* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxNurb* aal(fbxsdk_2011_3.KFbxNode* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxPatch* aam(fbxsdk_2011_3.KFbxNode* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KTime.ETimeMode aan(fbxsdk_2011_3.KFbxGlobalSettings* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int aao(fbxsdk_2011_3.KFbxGeometry* p0, fbxsdk_2011_3.KFbxDeformer.EDeformerType p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxDeformer* aap(fbxsdk_2011_3.KFbxGeometry* p0, int p1, fbxsdk_2011_3.KFbxDeformer.EDeformerType p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxGeometryConverter* aaq(fbxsdk_2011_3.KFbxGeometryConverter* p0, fbxsdk_2011_3.KFbxSdkManager* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void aar(fbxsdk_2011_3.KFbxGeometryConverter* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool aas(fbxsdk_2011_3.KFbxGeometryConverter* p0, fbxsdk_2011_3.KFbxNode* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool aat(fbxsdk_2011_3.KFbxProperty* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern double aau(fbxsdk_2011_3.KTime.ETimeMode p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* aav(fbxsdk_2011_3.KError* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KFbxCache.EFileFormat aaw(fbxsdk_2011_3.KFbxCache* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool aax(fbxsdk_2011_3.KFbxCache* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool aay(fbxsdk_2011_3.KFbxCache* p0, double p1, uint p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe fbxsdk_2011_3.KError* aaz(fbxsdk_2011_3.KFbxCache* p0);

    /// <summary>
    /// Returns 0 on success. The _iobuf pointer must not be used after this call, whatever the
    /// result.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fclose(_iobuf* p0);

    /// <summary>
    /// On failure returns null and leaves the old block valid and still owned by the caller. On
    /// success only the returned pointer may be used.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* realloc(void* p0, ulong p1);

    /// <summary>
    /// Returns the count of whole items of p1 bytes each that were written. A result below p2 means
    /// an error occurred.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe ulong fwrite(void* p0, ulong p1, ulong p2, _iobuf* p3);

    /// <summary>
    /// Returns the count of whole items actually read. A short count means end of file or an error,
    /// and feof tells the two apart.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe ulong fread(void* p0, ulong p1, ulong p2, _iobuf* p3);

    /// <summary>
    /// p0 and p1 are null-terminated byte strings. The result is null when the file cannot be
    /// opened, so it must be tested before fread, fwrite or fclose.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);

    /// <summary>
    /// Returns null when the memory cannot be obtained. A size of zero may give either null or a
    /// distinct pointer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* malloc(ulong p0);

    /// <summary>
    /// Passing null does nothing. Each block from malloc or realloc must be freed exactly once.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* p0);

    /// <summary>
    /// Returns zero when the first p2 bytes are equal. Otherwise the sign shows which block holds
    /// the smaller first differing byte, comparing the bytes as unsigned.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int memcmp(void* p0, void* p1, ulong p2);

    /// <summary>
    /// Becomes non-zero only after a read has tried to go past the end, not when the position
    /// merely reaches it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int feof(_iobuf* p0);

    /// <summary>
    /// Unlike memmove, the result is undefined when source and destination overlap, so shifts
    /// within one block must use memmove.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memcpy(void* p0, void* p1, ulong p2);

    /// <summary>
    /// Decides from two reason fields, where uint.MaxValue means that field holds no reason. If
    /// __native_dllmain_reason is MaxValue the answer is true. Otherwise any
    /// __native_vcclrit_reason other than MaxValue gives true. If neither test returns, the answer
    /// depends only on the value of __native_dllmain_reason.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsOutsideLoaderLock() {
        if (__native_dllmain_reason == uint.MaxValue) {
            return true;
        }

        if (__native_vcclrit_reason != uint.MaxValue) {
            return true;
        }

        // With both earlier tests passed through, only the reasons 0 and 1 give false. For
        // example, a reason of 2 returns true and a reason of 1 returns false.
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    /// <summary>
    /// Ignores cookie and always returns 0. Boxing int.MaxValue and passing it to GC.KeepAlive
    /// changes no state that outlives the call.
    /// </summary>
    internal static unsafe int NoOpCallback(void* cookie) {
        System.GC.KeepAlive((object)int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True in two cases. Either nl() holds while ei is false, or nm() holds while el is false and
    /// __native_startup_state is still __uninitialized. The &amp;&amp; and || short-circuit, so
    /// nm() is not called when the first case already applies.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool NeedsInitialization() {
        return (nl() && !ei) || (nm() && !el && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    /// <summary>
    /// With isInitialized at 0, DomainUnload skips all of its cleanup until the flag becomes
    /// non-zero again.
    /// </summary>
    internal static void ResetInitialized() {
        isInitialized = 0;
    }

    /// <summary>
    /// Re-arms DomainUnload's once-only guard. After this, the next DomainUnload call made while
    /// isInitialized is non-zero runs its cleanup again.
    /// </summary>
    internal static void ResetUninitialized() {
        isUninitialized = 0;
    }

    /// <summary>
    /// Puts isDefaultDomain back to false.
    /// </summary>
    internal static void ResetIsDefaultDomain() {
        isDefaultDomain = false;
    }

    /// <summary>
    /// Stores default(d.Progress.State), the zero value of that type, into vtablesInitialization.
    /// </summary>
    internal static void ResetVtablesInitialization() {
        vtablesInitialization = default(d.Progress.State);
    }

    /// <summary>
    /// Stores the zero value of d.Progress.State into nativeInitialization.
    /// </summary>
    internal static void ResetNativeInitialization() {
        nativeInitialization = default(d.Progress.State);
    }

    /// <summary>
    /// Stores the zero value of d.Progress.State into perProcessInitialization.
    /// </summary>
    internal static void ResetPerProcessInitialization() {
        perProcessInitialization = default(d.Progress.State);
    }

    /// <summary>
    /// Stores the zero value of d.Progress.State into perAppDomainInitialization.
    /// </summary>
    internal static void ResetPerAppDomainInitialization() {
        perAppDomainInitialization = default(d.Progress.State);
    }

    /// <summary>
    /// Records its failure text in support before calling no(). If no() throws, a later GetMessage
    /// on the same storage returns this text rather than an earlier one. support must already hold
    /// a handle from ConstructLanguageSupport, or SetMessage cannot rebuild it.
    /// </summary>
    internal static unsafe void InitializeDefaultAppDomain(d.LanguageSupport* support) {
        SetMessage((f*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        no();
    }

    /// <summary>
    /// Sets its own failure text first, so a throw from us is reported with it. It then passes
    /// DomainUnload to us wrapped in an EventHandler, which DomainUnload's (object, EventArgs)
    /// signature allows.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void InitializeUninitializer(d.LanguageSupport* support) {
        SetMessage((f*)support, "The C++ module failed to load during registration for the unload events.\n");
        us(new System.EventHandler(DomainUnload));
    }

    /// <summary>
    /// Runs _app_exit_callback. Cleanup reaches it through here, while DomainUnload calls
    /// _app_exit_callback directly.
    /// </summary>
    internal static void UninitializeAppDomain() {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback and clears ei, then clears el at the end. The C runtime teardown in
    /// between is conditional on ep. cookie is not read, and the result is always 0.
    /// </summary>
    internal static unsafe int UninitializeDefaultDomain(void* cookie) {
        _exit_callback();
        ei = false;
        // _cexit and the reset of __native_startup_state to __uninitialized happen only while ep
        // is set. ep is cleared right afterwards, so a second call skips both.
        if (ep) {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            ep = false;
        }
        // el is cleared whether or not ep was set. Together with the reset above, this lets
        // NeedsInitialization report true again for its second case.
        el = false;
        return 0;
    }

    /// <summary>
    /// PrePrepareMethod has the method prepared ahead of time. The ReliabilityContract declares
    /// that it succeeds without corrupting state, so it can run during unload without further
    /// preparation.
    /// </summary>
    [System.Runtime.ConstrainedExecution.PrePrepareMethod]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static void DomainUnload(object source, System.EventArgs arguments) {
        // Interlocked.Exchange returns the previous value. Of two unload calls racing here, only
        // the one that sees 0 goes on; later ones find 1 and return at once. Nothing happens at
        // all while isInitialized is 0.
        if (isInitialized != 0 && System.Threading.Interlocked.Exchange(ref isUninitialized, 1) == 0) {
            // em is lowered atomically, and only the call that brings it to zero runs of(). For
            // example, with em at 2 this call leaves 1 and skips of(); a call that takes em from 1
            // to 0 runs it.
            bool lastDomain = System.Threading.Interlocked.Decrement(ref em) == 0;
            _app_exit_callback();
            if (lastDomain) {
                of();
            }
        }
    }

    /// <summary>
    /// Undoes the em increment of a failed Initialize, running the app-domain exit callback and, on
    /// the last decrement, of(). It is called only after the increment is known to have happened.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static unsafe void Cleanup(d.LanguageSupport* support, System.Exception innerException) {
        try {
            bool lastDomain = System.Threading.Interlocked.Decrement(ref em) == 0;
            UninitializeAppDomain();
            if (lastDomain) {
                of();
            }
        } catch (System.Exception exception) {
            // An exception thrown while undoing is not allowed to escape from here. ur receives
            // both innerException, the failure that started the cleanup, and this new exception.
            ur(innerException, exception);
        }
    }

    /// <summary>
    /// Sets a generic failure message, raises em, then runs oc(support). On any exception it undoes
    /// the count through Cleanup if needed and hands the latest message and the exception to up.
    /// support must already have a message handle.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void Initialize(d.LanguageSupport* support) {
        // Tracks whether em was actually raised. Cleanup must run once for each increment and
        // never without one.
        bool countIncremented = false;
        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try {
            SetMessage((f*)support, "The C++ module failed to load.\n");
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            // The increment sits in the finally of an empty try inside a constrained region. A
            // thread abort does not interrupt such a finally block, so em and countIncremented
            // always change together.
            try {
            } finally {
                System.Threading.Interlocked.Increment(ref em);
                countIncremented = true;
            }
            // oc runs only after the count is taken. If it throws, the catch below sees
            // countIncremented as true and calls Cleanup.
            oc(support);
        } catch (System.Exception exception) {
            if (countIncremented) {
                Cleanup(support, exception);
            }
            // GetMessage returns the text set most recently on support. That is the generic text
            // above unless a later step set its own text before the exception.
            up(GetMessage((f*)support), exception);
        }
    }

    /// <summary>
    /// Must run before any SetMessage or GetMessage on support. It writes a new GCHandle, whose
    /// target is null, into the first eight bytes, and returns the same pointer it was given.
    /// </summary>
    internal static unsafe d.LanguageSupport* ConstructLanguageSupport(d.LanguageSupport* support) {
        AllocateMessageHandle((f*)support);
        return support;
    }

    /// <summary>
    /// Releases the message handle. Afterwards the storage holds 0 and must not be passed to
    /// SetMessage or GetMessage again.
    /// </summary>
    internal static unsafe void DestructLanguageSupport(d.LanguageSupport* support) {
        FreeMessageHandle((f*)support);
    }

    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe f* AllocateMessageHandle(f* storage) {
        // A normal, unpinned handle with a null target. The handle keeps whatever object is later
        // set as its target reachable until FreeMessageHandle runs. Calling this twice without
        // freeing in between overwrites the first handle value, which can then never be freed.
        System.IntPtr handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)null);
        *(long*)storage = (long)handle;
        return storage;
    }

    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeMessageHandle(f* storage) {
        // Rebuilds the GCHandle from the 64-bit value that AllocateMessageHandle stored at the
        // start of storage.
        System.IntPtr pointer = new System.IntPtr(*(long*)storage);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        // After Free, the stored value is set to zero. Converting a zero IntPtr back to a GCHandle
        // throws InvalidOperationException, so any later Set or GetMessage on this storage fails
        // loudly.
        handle.Free();
        *(long*)storage = 0L;
    }

    /// <summary>
    /// Replaces the handle's target with t, and the previous message is no longer reachable through
    /// the handle. A null t is accepted, and GetMessage then returns null. Returns storage so calls
    /// can be chained.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe f* SetMessage(f* storage, string t) {
        System.IntPtr pointer = new System.IntPtr(*(long*)storage);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Target = (object)t;
        return storage;
    }

    /// <summary>
    /// Returns null when no message has been set yet, because the handle starts with a null target.
    /// Only strings are ever stored by SetMessage, so the cast succeeds for every value it can
    /// leave.
    /// </summary>
    internal static unsafe string GetMessage(f* storage) {
        System.IntPtr pointer = new System.IntPtr(*(long*)storage);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (string)handle.Target;
    }

    /// <summary>
    /// Rebuilds the GCHandle from lockHandle and returns it boxed as a ValueType. When lockHandle
    /// is null the result is null instead.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe System.ValueType GetLockHandle() {
        if (lockHandle != null) {
            System.IntPtr pointer = new System.IntPtr(lockHandle);
            return (System.ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(pointer);
        }

        return null;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsLockInitialized() {
        // Depends only on the result of ou(). It does not read lockHandle or lockReferenceCount
        // itself.
        return ou() != null;
    }

    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void AddLockReference() {
        // When no lock is present, a new object is created, lockHandle is cleared and the object
        // is handed to ot, and the count restarts at 0. In every case the count then goes up by
        // one. For example, the first call gives 1 and a second call gives 2.
        if (!IsLockInitialized()) {
            object lockObject = new object();
            lockHandle = null;
            ot(lockObject);
            lockReferenceCount = 0;
        }

        lockReferenceCount = lockReferenceCount + 1;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool InitializeLock() {
        // The reference is added before the check. A false result therefore still leaves
        // lockReferenceCount one higher than before.
        AddLockReference();
        return IsLockInitialized();
    }

    /// <summary>
    /// Each call must match an earlier AddLockReference, and ov runs only on the exact step to
    /// zero. For example, starting from 2, the first release leaves 1 and the second calls ov.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static void ReleaseLockReference() {
        lockReferenceCount = lockReferenceCount - 1;
        if (lockReferenceCount == 0) {
            ov();
        }
    }

    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe int _initatexit_m() {
        // Stays 0 unless InitializeLock reports a lock. In that case nothing is allocated and ex,
        // ey and ew keep their values, although the lock reference count has still been raised.
        int result = 0;
        if (InitializeLock()) {
            // AllocHGlobal throws OutOfMemoryException instead of returning zero when memory runs
            // out. 256 bytes hold 32 entries of 8 bytes each, which is why ew is set to 32.
            System.IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            ex = (delegate*<void>*)_encode_pointer(buffer.ToPointer());
            // ey starts equal to ex, and both hold the encoded form of the buffer address. This
            // mirrors the begin, end and size setup that _initatexit_app_domain does for its own
            // fields.
            ey = ex;
            ew = 32ul;
            result = 1;
        }

        return result;
    }

    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain() {
        // Performs the same setup for the three app-domain fields. Unlike _initatexit_m it returns
        // 1 even when InitializeLock fails, and in that case the fields keep their previous
        // values.
        if (InitializeLock()) {
            System.IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(buffer.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32ul;
        }

        return 1;
    }

    [System.Diagnostics.DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle() {
        // Finds this module through the type d.ThisModule, so each call returns the handle of the
        // module that defines that type.
        return typeof(d.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The incoming pointer value is not an address. It is cast to int and resolved as a method
    /// metadata token within this module, and the method's native entry point comes back as a
    /// function pointer.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodToken(delegate*<void*> methodToken) {
        System.ModuleHandle module = GetThisModuleHandle();
        // Only the low 32 bits survive the cast, so a value of 0x1_0000_0005 resolves token 5.
        // ResolveMethodHandle throws when the token does not name a method in this module.
        System.RuntimeMethodHandle method = module.ResolveMethodHandle((int)(nint)methodToken);
        System.IntPtr pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }

    /// <summary>
    /// Writes pTime into the first eight bytes of time and returns the same pointer. The time
    /// helpers below all read and write that single 64-bit value.
    /// </summary>
    internal static unsafe fbxsdk_2011_3.KTime* InitializeTime(fbxsdk_2011_3.KTime* time, long pTime) {
        *(long*)time = pTime;
        return time;
    }

    /// <summary>
    /// No copy is made: the span pointer itself is returned as a KTime pointer. The start time is
    /// therefore the span's first 64-bit value, and writing through the result changes the span.
    /// </summary>
    internal static unsafe fbxsdk_2011_3.KTime* GetSpanStart(fbxsdk_2011_3.KTimeSpan* span) {
        fbxsdk_2011_3.KTime* start = (fbxsdk_2011_3.KTime*)span;
        return start;
    }

    /// <summary>
    /// The tag is chosen only from the static pointer type, and pItem is never read, so a null
    /// pointer works too. The int overload gives eINTEGER1.
    /// </summary>
    internal static unsafe fbxsdk_2011_3.EFbxType FbxTypeOf(int* pItem) {
        fbxsdk_2011_3.EFbxType type = fbxsdk_2011_3.EFbxType.eINTEGER1;
        return type;
    }

    /// <summary>
    /// Forwards to the bo overload at the same address. That overload reads the block pointer
    /// stored in the array's first field and clears it.
    /// </summary>
    internal static unsafe void Destroy(fbxsdk_2011_3.bn* array) {
        Destroy((fbxsdk_2011_3.bo*)array);
    }

    internal static unsafe fbxsdk_2011_3.KString** GetItemPointer(fbxsdk_2011_3.bn* array, int pIndex) {
        // Items are 8 bytes each and start after the 8-byte header, at pIndex * 8 + 8 from the
        // block start; index 3 gives byte 32. The result points into the block, so it is stale
        // once the block is cleared or reallocated. pIndex must stay between 0 and the count.
        fbxsdk_2011_3.KString** item = (fbxsdk_2011_3.KString**)(*(sbyte**)array + (pIndex * 8L + GetHeaderSize((fbxsdk_2011_3.bo*)array)));
        return item;
    }

    internal static unsafe int GetItemCount(fbxsdk_2011_3.bo* array) {
        // Forwards to GetCount, so an array with no block reports 0.
        int count = GetCount(array);
        return count;
    }

    internal static unsafe void Clear(fbxsdk_2011_3.bo* array) {
        // A zero block pointer means nothing is allocated, and the call does nothing. Otherwise
        // the block goes to vl and the pointer is zeroed, so GetCount then reports 0 and a second
        // Clear is harmless.
        if (*(long*)array != 0L) {
            vl(*(sbyte**)array);
            *(long*)array = 0L;
        }
    }

    /// <summary>
    /// Forwards to the cc overload at the same address, which resets the block pointer.
    /// </summary>
    internal static unsafe void Destroy(fbxsdk_2011_3.ca* array) {
        Destroy((fbxsdk_2011_3.cc*)array);
    }

    internal static unsafe void Clear(fbxsdk_2011_3.cc* array) {
        // Same reset as the bo overload, applied through the cc view of the array.
        if (*(long*)array != 0L) {
            vl(*(sbyte**)array);
            *(long*)array = 0L;
        }
    }

    /// <summary>
    /// Destroying only clears the block. The memory holding the array itself is not released here.
    /// </summary>
    internal static unsafe void Destroy(fbxsdk_2011_3.bo* array) {
        Clear(array);
    }

    internal static unsafe int GetHeaderSize(fbxsdk_2011_3.bo* array) {
        // The header takes 8 bytes before the first item, and its first four bytes hold the count
        // that GetCount reads. Every GetHeaderSize overload in this class returns 8.
        int size = 8;
        return size;
    }

    internal static unsafe int GetCount(fbxsdk_2011_3.bo* array) {
        int count;
        // Without a block the count is 0 and no memory is read. Otherwise it is the int at the
        // start of the header, so an array just cleared reports 0.
        if (GetHeader(array) != null) {
            count = *(int*)GetHeader(array);
        } else {
            count = 0;
        }

        return count;
    }

    /// <summary>
    /// Forwards to Clear for the cc view, which frees and zeroes the block pointer.
    /// </summary>
    internal static unsafe void Destroy(fbxsdk_2011_3.cc* array) {
        Clear(array);
    }

    internal static unsafe fbxsdk_2011_3.bo.KHeader* GetHeader(fbxsdk_2011_3.bo* array) {
        // The array's first field is the pointer to its block, and the header sits at the start of
        // that block. The header pointer and the block pointer are therefore the same address.
        fbxsdk_2011_3.bo.KHeader* header = *(fbxsdk_2011_3.bo.KHeader**)array;
        return header;
    }

    /// <summary>
    /// Null is accepted and ignored. Otherwise the contents are torn down with flags 0, so
    /// DestroyString does not call delete, and the KString's own memory then goes to vj exactly
    /// once.
    /// </summary>
    internal static unsafe void DeleteString(fbxsdk_2011_3.KString* p) {
        if (p != null) {
            DestroyString(p, 0u);
            vj((void*)p);
        }
    }

    internal static unsafe void* DestroyString(fbxsdk_2011_3.KString* value, uint flags) {
        // wf always runs first. delete also runs only when bit 0 of flags is set: flags 1 or 3
        // delete, while flags 0 or 2 do not. The pointer is returned either way, even when it no
        // longer refers to live memory.
        wf(value);
        if ((flags & 1u) != 0u) {
            delete((void*)value);
        }

        void* result = (void*)value;
        return result;
    }

    /// <summary>
    /// Retypes the array as a KFbxLayerElementArray and passes it to wk. The cd, bz, ce and cf
    /// overloads below do exactly the same for their own types.
    /// </summary>
    internal static unsafe void Destroy(fbxsdk_2011_3.bm* array) {
        wk((fbxsdk_2011_3.KFbxLayerElementArray*)array);
    }

    internal static unsafe void Destroy(fbxsdk_2011_3.cd* array) {
        wk((fbxsdk_2011_3.KFbxLayerElementArray*)array);
    }

    internal static unsafe void Destroy(fbxsdk_2011_3.bz* array) {
        wk((fbxsdk_2011_3.KFbxLayerElementArray*)array);
    }

    internal static unsafe void Destroy(fbxsdk_2011_3.ce* array) {
        wk((fbxsdk_2011_3.KFbxLayerElementArray*)array);
    }

    internal static unsafe void Destroy(fbxsdk_2011_3.cf* array) {
        wk((fbxsdk_2011_3.KFbxLayerElementArray*)array);
    }

    /// <summary>
    /// Pointer-to-pointer items get the eREFERENCE tag, as does the KFbxSurfaceMaterial** overload
    /// further down. As with every FbxTypeOf overload, pItem itself is never read.
    /// </summary>
    internal static unsafe fbxsdk_2011_3.EFbxType FbxTypeOf(fbxsdk_2011_3.KFbxLayerElementArray** pItem) {
        fbxsdk_2011_3.EFbxType type = fbxsdk_2011_3.EFbxType.eREFERENCE;
        return type;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsTimeLessOrEqual(fbxsdk_2011_3.KTime* time, fbxsdk_2011_3.KTime* pTime) {
        // Compares the two raw 64-bit values as signed longs, so negative times sort before zero.
        // For example, -5 <= 0 is true, and equal values also give true.
        bool result = *(long*)time <= *(long*)pTime;
        return result;
    }

    internal static unsafe fbxsdk_2011_3.KTime* AddTime(fbxsdk_2011_3.KTime* time, fbxsdk_2011_3.KTime* pTime) {
        *(long*)time = *(long*)time + *(long*)pTime;
        fbxsdk_2011_3.KTime* result = time;
        return result;
    }

    internal static unsafe fbxsdk_2011_3.EFbxType FbxTypeOf(double* pItem) {
        // Tags a single double as eDOUBLE1. The SetPropertyValue overload for double* takes its
        // tag from here.
        fbxsdk_2011_3.EFbxType type = fbxsdk_2011_3.EFbxType.eDOUBLE1;
        return type;
    }

    internal static unsafe fbxsdk_2011_3.EFbxType FbxTypeOf(fbxsdk_2011_3.bi* pItem) {
        // The bi, bj and bk overloads tag their items as eDOUBLE3, eDOUBLE2 and eDOUBLE4
        // respectively. SetPropertyValue for bi takes its tag from this overload.
        fbxsdk_2011_3.EFbxType type = fbxsdk_2011_3.EFbxType.eDOUBLE3;
        return type;
    }

    internal static unsafe fbxsdk_2011_3.EFbxType FbxTypeOf(fbxsdk_2011_3.bj* pItem) {
        fbxsdk_2011_3.EFbxType type = fbxsdk_2011_3.EFbxType.eDOUBLE2;
        return type;
    }

    internal static unsafe fbxsdk_2011_3.EFbxType FbxTypeOf(fbxsdk_2011_3.bk* pItem) {
        fbxsdk_2011_3.EFbxType type = fbxsdk_2011_3.EFbxType.eDOUBLE4;
        return type;
    }

    internal static unsafe fbxsdk_2011_3.EFbxType FbxTypeOf(fbxsdk_2011_3.KFbxCamera.ECameraProjectionType* pItem) {
        // An ECameraProjectionType item is tagged eENUM, and that tag goes to zc from the matching
        // SetPropertyValue overload.
        fbxsdk_2011_3.EFbxType type = fbxsdk_2011_3.EFbxType.eENUM;
        return type;
    }

    internal static unsafe void Destroy(fbxsdk_2011_3.bi* value) {
    }

    internal static unsafe int* GetItemPointer(fbxsdk_2011_3.bp* array, int pIndex) {
        // Items are 4 bytes each after the 8-byte header taken from the bq view. Index 5 therefore
        // sits at 5 * 4 + 8 = 28 bytes into the block.
        int* item = (int*)(*(sbyte**)array + (pIndex * 4L + GetHeaderSize((fbxsdk_2011_3.bq*)array)));
        return item;
    }

    internal static unsafe void Destroy(fbxsdk_2011_3.br* property) {
        // Retypes the value as a KFbxProperty and passes it to yz. The bs overload below does the
        // same.
        yz((fbxsdk_2011_3.KFbxProperty*)property);
    }

    internal static unsafe void Destroy(fbxsdk_2011_3.bs* property) {
        yz((fbxsdk_2011_3.KFbxProperty*)property);
    }

    internal static unsafe fbxsdk_2011_3.KFbxMesh.KFbxPolygon* GetItemPointer(fbxsdk_2011_3.ck* array, int pIndex) {
        // Polygon records take 12 bytes each after the 8-byte header, so index 2 starts at 2 * 12
        // + 8 = 32. The header size comes from the cl view of the same array.
        fbxsdk_2011_3.KFbxMesh.KFbxPolygon* item = (fbxsdk_2011_3.KFbxMesh.KFbxPolygon*)(*(sbyte**)array + (pIndex * 12L + GetHeaderSize((fbxsdk_2011_3.cl*)array)));
        return item;
    }

    internal static unsafe int GetItemCount(fbxsdk_2011_3.cl* array) {
        // Forwards to the cl GetCount, which gives 0 when no block exists.
        int count = GetCount(array);
        return count;
    }

    internal static unsafe int GetHeaderSize(fbxsdk_2011_3.bq* array) {
        // Fixed at 8 bytes, the same as every other header size here.
        int size = 8;
        return size;
    }

    internal static unsafe int GetHeaderSize(fbxsdk_2011_3.cl* array) {
        int size = 8;
        return size;
    }

    internal static unsafe int GetCount(fbxsdk_2011_3.cl* array) {
        int count;
        // Reads the int at the header start, or reports 0 when the block pointer is zero.
        if (GetHeader(array) != null) {
            count = *(int*)GetHeader(array);
        } else {
            count = 0;
        }

        return count;
    }

    internal static unsafe fbxsdk_2011_3.cl.KHeader* GetHeader(fbxsdk_2011_3.cl* array) {
        // The header is the block pointer read straight from the array's first field.
        fbxsdk_2011_3.cl.KHeader* header = *(fbxsdk_2011_3.cl.KHeader**)array;
        return header;
    }

    internal static unsafe fbxsdk_2011_3.KFbxAnimStack* FindAnimStack(fbxsdk_2011_3.KFbxCollection* collection, fbxsdk_2011_3.KFbxAnimStack* pfbxType, sbyte* pName) {
        // The collection is retyped as a KFbxObject. pfbxType and pName are passed through to tg
        // unchanged, together with 0, and tg's result is returned as is.
        fbxsdk_2011_3.KFbxAnimStack* stack = tg((fbxsdk_2011_3.KFbxObject*)collection, pfbxType, pName, 0);
        return stack;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SetPropertyValue(fbxsdk_2011_3.KFbxProperty* pProperty, fbxsdk_2011_3.bi* pValue) {
        // The type tag comes from the static type of pValue through FbxTypeOf. The pointer type
        // the caller chooses therefore decides the tag zc receives, here eDOUBLE3.
        bool result = zc(pProperty, (void*)pValue, FbxTypeOf(pValue));
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SetPropertyValue(fbxsdk_2011_3.KFbxProperty* pProperty, double* pValue) {
        // Same path with a double*, so zc receives eDOUBLE1 together with the address of that one
        // double.
        bool result = zc(pProperty, (void*)pValue, FbxTypeOf(pValue));
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SetPropertyValue(fbxsdk_2011_3.KFbxProperty* pProperty, fbxsdk_2011_3.KFbxCamera.ECameraProjectionType* pValue) {
        // Same path with a projection enum, so zc receives eENUM.
        bool result = zc(pProperty, (void*)pValue, FbxTypeOf(pValue));
        return result;
    }

    internal static unsafe fbxsdk_2011_3.EFbxType FbxTypeOf(fbxsdk_2011_3.KFbxSurfaceMaterial** pItem) {
        // Tags a pointer-to-material item as eREFERENCE. pItem is not read.
        fbxsdk_2011_3.EFbxType type = fbxsdk_2011_3.EFbxType.eREFERENCE;
        return type;
    }

    internal static unsafe void ConvertNurbsAndPatch(fbxsdk_2011_3.KFbxSdkManager* pSdkManager, fbxsdk_2011_3.KFbxScene* pScene) {
        // Starts ConvertNurbsAndPatchRecursive at the node that xj returns for the scene, passing
        // the manager through unchanged.
        ConvertNurbsAndPatchRecursive(pSdkManager, xj(pScene));
    }

    internal static unsafe void FillCameraArray(fbxsdk_2011_3.KFbxScene* pScene, fbxsdk_2011_3.ch* pCameraArray) {
        // Clears the array first, so calling it twice gives the same contents rather than doubling
        // them. It then walks from the node that xj returns for the scene.
        Clear((fbxsdk_2011_3.ci*)pCameraArray);
        FillCameraArrayRecursive(xj(pScene), pCameraArray);
    }

    internal static unsafe void FillPoseArray(fbxsdk_2011_3.KFbxScene* pScene, fbxsdk_2011_3.dh* pPoseArray) {
        // Appends without clearing, so earlier entries stay and a second call adds every pose
        // again. aae is called once per index, from 0 up to one less than what aad returned. A
        // result of 0 or less adds nothing.
        int poseCount = aad(pScene);
        for (int i = 0; i < poseCount; i++) {
            Add(pPoseArray, aae(pScene, i));
        }
    }

    internal static unsafe void LoadSupportedTextures(fbxsdk_2011_3.KFbxScene* pScene, fbxsdk_2011_3.di* pTextureArray) {
        // Clears the texture array before the recursive walk from the scene's xj node, so old
        // entries never mix with new ones.
        Clear((fbxsdk_2011_3.dj*)pTextureArray);
        LoadSupportedTexturesRecursive(xj(pScene), pTextureArray);
    }

    internal static unsafe void LoadTexture(fbxsdk_2011_3.KFbxTexture* pTexture, fbxsdk_2011_3.di* pTextureArray) {
    }

    internal static unsafe int Add(fbxsdk_2011_3.ch* array, fbxsdk_2011_3.KFbxNode* pItem) {
        // Always appends: the insert index given to tn is the current count. For example, an array
        // holding 3 items is asked to insert at index 3. The index tn reports is returned.
        int index = tn(array, GetCount((fbxsdk_2011_3.ci*)array), pItem);
        return index;
    }

    internal static unsafe void Clear(fbxsdk_2011_3.ci* array) {
        // Frees the block through vl and zeroes the pointer, after which the ci GetCount reports
        // 0.
        if (*(long*)array != 0L) {
            vl(*(sbyte**)array);
            *(long*)array = 0L;
        }
    }

    internal static unsafe int Add(fbxsdk_2011_3.dh* array, fbxsdk_2011_3.KFbxPose* pItem) {
        // Appends through tq at the current count read via the dk view, mirroring the ch overload.
        int index = tq(array, GetCount((fbxsdk_2011_3.dk*)array), pItem);
        return index;
    }

    internal static unsafe void Clear(fbxsdk_2011_3.dj* array) {
        // Same reset as the ci overload, applied through the dj view.
        if (*(long*)array != 0L) {
            vl(*(sbyte**)array);
            *(long*)array = 0L;
        }
    }

    internal static unsafe int GetHeaderSize(fbxsdk_2011_3.ci* array) {
        // 8 bytes of header come before the first item of a ci array.
        int size = 8;
        return size;
    }

    internal static unsafe int GetCount(fbxsdk_2011_3.ci* array) {
        int count;
        // A zero block pointer gives 0. Otherwise the count is the int at the header start.
        if (GetHeader(array) != null) {
            count = *(int*)GetHeader(array);
        } else {
            count = 0;
        }

        return count;
    }

    internal static unsafe int GetCount(fbxsdk_2011_3.dk* array) {
        int count;
        // Same rule for the dk view: a zero block pointer gives 0, otherwise the count is the int
        // at the header start.
        if (GetHeader(array) != null) {
            count = *(int*)GetHeader(array);
        } else {
            count = 0;
        }

        return count;
    }

    /// <summary>
    /// Inserts one item of tw(array) bytes at pIndex and returns the index used, or -1 when growing
    /// fails. The capacity read from ty counts groups of four slots, so count is compared with
    /// capacity * 4. Every item pointer taken earlier is stale after this call, because the block
    /// may move.
    /// </summary>
    internal static unsafe int InsertAt(fbxsdk_2011_3.ci* array, int pIndex, void* pItem) {
        int count = GetCount(array);
        int capacity = ty(array);
        // An index past the end is pulled back to the count, which turns the insert into an
        // append. For example, inserting at 10 into 3 items uses index 3.
        if (pIndex > count) {
            pIndex = GetCount(array);
        }

        // Grows when every slot is taken. A capacity of 0 becomes 1 and any other doubles. With
        // count 4 and capacity 1, the capacity becomes 2 and the block is resized to 2 * 4 * tw
        // bytes plus the 8-byte header.
        if (count >= capacity * 4) {
            capacity = capacity == 0 ? 1 : capacity * 2;
            sbyte* reallocated = xb(*(sbyte**)array, (ulong)(capacity * 4 * tw(array)) + (ulong)GetHeaderSize(array));
            // When xb returns null the stored block pointer is not overwritten, and -1 is returned
            // before the count or the capacity changes.
            if (reallocated == null) {
                return -1;
            }

            *(sbyte**)array = reallocated;
        }

        if (pIndex < count) {
            // Shifts the tail up by one item before the new one is written. memmove is needed
            // because source and destination overlap. With count 5 and pIndex 2, three items (tw *
            // 3 bytes) move from slot 2 to slot 3.
            memmove(*(sbyte**)array + ((pIndex + 1) * tw(array) + GetHeaderSize(array)), *(sbyte**)array + (pIndex * tw(array) + GetHeaderSize(array)), (ulong)(tw(array) * (count - pIndex)));
        }

        // The new item's bytes are copied from pItem into the freed slot, so the caller keeps
        // ownership of pItem.
        memmove(*(sbyte**)array + (pIndex * tw(array) + GetHeaderSize(array)), pItem, (ulong)tw(array));
        // The count is raised only after the data is in place, and tz is then given the possibly
        // grown capacity.
        SetCount(array, count + 1);
        tz(array, capacity);
        return pIndex;
    }

    internal static unsafe fbxsdk_2011_3.ci.KHeader* GetHeader(fbxsdk_2011_3.ci* array) {
        fbxsdk_2011_3.ci.KHeader* header = *(fbxsdk_2011_3.ci.KHeader**)array;
        return header;
    }

    /// <summary>
    /// Same steps as the ci overload, with ud, ua and ue used in place of ty, tw and tz.
    /// </summary>
    internal static unsafe int InsertAt(fbxsdk_2011_3.dk* array, int pIndex, void* pItem) {
        int count = GetCount(array);
        int capacity = ud(array);
        if (pIndex > count) {
            pIndex = GetCount(array);
        }

        // With count 8 and capacity 2, 8 >= 8 triggers growth to capacity 4, which is 16 slots of
        // ua bytes plus the 8-byte header.
        if (count >= capacity * 4) {
            capacity = capacity == 0 ? 1 : capacity * 2;
            sbyte* reallocated = xb(*(sbyte**)array, (ulong)(capacity * 4 * ua(array)) + (ulong)GetHeaderSize(array));
            // A null result leaves the array as it was and reports -1.
            if (reallocated == null) {
                return -1;
            }

            *(sbyte**)array = reallocated;
        }

        // Moves the items from pIndex onward one slot up, so that no existing item is overwritten.
        if (pIndex < count) {
            memmove(*(sbyte**)array + ((pIndex + 1) * ua(array) + GetHeaderSize(array)), *(sbyte**)array + (pIndex * ua(array) + GetHeaderSize(array)), (ulong)(ua(array) * (count - pIndex)));
        }

        memmove(*(sbyte**)array + (pIndex * ua(array) + GetHeaderSize(array)), pItem, (ulong)ua(array));
        SetCount(array, count + 1);
        ue(array, capacity);
        return pIndex;
    }

    internal static unsafe fbxsdk_2011_3.dk.KHeader* GetHeader(fbxsdk_2011_3.dk* array) {
        // The header pointer is the block pointer stored first in the array.
        fbxsdk_2011_3.dk.KHeader* header = *(fbxsdk_2011_3.dk.KHeader**)array;
        return header;
    }

    internal static unsafe void SetCount(fbxsdk_2011_3.ci* array, int pArrayCount) {
        // Without a block there is no header to hold the count, so nothing is written.
        if (GetHeaderForWrite(array) != null) {
            *(int*)GetHeaderForWrite(array) = pArrayCount;
        }
    }

    internal static unsafe int GetHeaderSize(fbxsdk_2011_3.dk* array) {
        // dk arrays also reserve 8 header bytes before their items.
        int size = 8;
        return size;
    }

    internal static unsafe void SetCount(fbxsdk_2011_3.dk* array, int pArrayCount) {
        // Same guard for the dk view: no block means the count stays unwritten.
        if (GetHeaderForWrite(array) != null) {
            *(int*)GetHeaderForWrite(array) = pArrayCount;
        }
    }

    internal static unsafe fbxsdk_2011_3.ci.KHeader* GetHeaderForWrite(fbxsdk_2011_3.ci* array) {
        // Returns the same address GetHeader gives, and SetCount writes the count through it.
        fbxsdk_2011_3.ci.KHeader* header = *(fbxsdk_2011_3.ci.KHeader**)array;
        return header;
    }

    internal static unsafe int GetHeaderSize(fbxsdk_2011_3.dl* array) {
        // Fixed header size of 8 bytes for the dl view.
        int size = 8;
        return size;
    }

    internal static unsafe fbxsdk_2011_3.dk.KHeader* GetHeaderForWrite(fbxsdk_2011_3.dk* array) {
        // Returns the same block address as the dk GetHeader, and SetCount writes the count
        // through it.
        fbxsdk_2011_3.dk.KHeader* header = *(fbxsdk_2011_3.dk.KHeader**)array;
        return header;
    }

    internal static unsafe int GetHeaderSize(fbxsdk_2011_3.dm* array) {
        // Fixed header size of 8 bytes for the dm view.
        int size = 8;
        return size;
    }

    internal static unsafe int GetConnectedNodeCount(fbxsdk_2011_3.KFbxObject* pObject, fbxsdk_2011_3.KFbxNode* VC6Dummy) {
        int count;
        // A null object yields 0 without calling rp. Otherwise the count is whatever rp returns
        // for pObject and ni. VC6Dummy is not read.
        if (pObject != null) {
            count = rp(pObject, ni);
        } else {
            count = 0;
        }

        return count;
    }

    internal static unsafe tga_result tga_desaturate_rec_601_1(tga_image* img) {
        // Weights 2989, 5866 and 1145 over a divisor of 10000 match the well-known Rec. 601 luma
        // coefficients 0.2989, 0.5866 and 0.1145. They sum exactly to the divisor: 2989 + 5866 +
        // 1145 = 10000.
        tga_result result = tga_desaturate(img, 2989, 5866, 1145, 10000);
        return result;
    }

    internal static unsafe tga_result tga_desaturate_rec_709(tga_image* img) {
        // Weights 2126, 7152 and 722 over 10000 match the well-known Rec. 709 luma coefficients
        // 0.2126, 0.7152 and 0.0722. Again 2126 + 7152 + 722 = 10000.
        tga_result result = tga_desaturate(img, 2126, 7152, 722, 10000);
        return result;
    }

    internal static unsafe tga_result tga_desaturate_itu(tga_image* img) {
        // Weights 2220, 7067 and 713 over 10000, which also sum to the divisor exactly: 2220 +
        // 7067 + 713 = 10000.
        tga_result result = tga_desaturate(img, 2220, 7067, 713, 10000);
        return result;
    }

    internal static unsafe tga_result tga_desaturate_avg(tga_image* img) {
        // Equal weights of 1 over a divisor of 3 give each input one third. Here too the weights
        // add up to the divisor.
        tga_result result = tga_desaturate(img, 1, 1, 1, 3);
        return result;
    }
}
