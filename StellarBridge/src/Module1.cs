/*
 * Declares one partial class holding static state and native entry points for scenes, materials,
 * render graphs, buffers, meshes, textures and typed values. The class has nine static fields
 * pinned with FixedAddressValueType and several hundred extern methods whose bodies are native
 * code. A pinned field keeps one address for the life of the application domain, so a pointer to
 * it handed to native code stays valid between calls. Two declaration forms recur: DllImport with
 * the Cdecl convention and SetLastError, and MethodImpl with Unmanaged and PreserveSig and no
 * import. Many externs take a destination pointer first and return a pointer of the same type.
 * Create, copy, move and destroy entries come in families that share a pointer type, and callers
 * must pair them.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// Status integer kept at one fixed address, so native code given that address reads and writes
	/// the same storage the managed side sees. Like every static it starts at zero, and nothing in
	/// this declaration limits its range.
	/// </summary>
	[FixedAddressValueType]
	internal static int RenderStatus;

	/// <summary>
	/// A j.Progress value whose storage is never moved by the runtime. This matters only once its
	/// address is passed to native code that keeps the pointer.
	/// </summary>
	[FixedAddressValueType]
	internal static j.Progress CurrentProgress;

	/// <summary>
	/// Has its own fixed storage, apart from CurrentProgress. Nothing here links the two, so the
	/// code that writes them decides the order in which they are updated.
	/// </summary>
	[FixedAddressValueType]
	internal static j.Progress PreviousProgress;

	/// <summary>
	/// A 32-bit counter at a fixed address. It starts at zero because statics are zero-initialized,
	/// and int arithmetic on it wraps past 2147483647 unless checked arithmetic is used.
	/// </summary>
	[FixedAddressValueType]
	internal static int RenderStepCount;

	/// <summary>
	/// Starts false because statics are zeroed. A managed bool occupies one byte, so native code
	/// reading it through a pointer must treat it as a single byte, not a four-byte BOOL.
	/// </summary>
	[FixedAddressValueType]
	internal static bool IsRendering;

	/// <summary>
	/// Has its own fixed address, like OverallProgress and the other j.Progress fields, so pointers
	/// to different progress fields never overlap.
	/// </summary>
	[FixedAddressValueType]
	internal static j.Progress StepProgress;

	/// <summary>
	/// Starts as the default j.Progress value and stays at the same address for the application
	/// domain's lifetime.
	/// </summary>
	[FixedAddressValueType]
	internal static j.Progress OverallProgress;

	/// <summary>
	/// Untyped native pointer that is null until something assigns it. The field records no owner,
	/// so the code that stores a pointer here must also decide when it is released.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* NativeHandle;

	/// <summary>
	/// Integer error slot that starts at zero. It is separate from the thread's last error that the
	/// SetLastError imports save, which is read through Marshal.GetLastWin32Error.
	/// </summary>
	[FixedAddressValueType]
	internal static int ErrorCode;

	/// <summary>
	/// Has no DllImport: MethodImplOptions.Unmanaged marks a native body. PreserveSig hands the
	/// result back exactly as produced, with no HRESULT translation. Both arguments and the result
	/// are Spectrum pointers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Spectrum* SpectrumCopy(Stellar.Spectrum* p0, Stellar.Spectrum* p1);

	/// <summary>
	/// Same shape as SpectrumCopy but over UnitSpectrum. A Spectrum pointer cannot be passed here
	/// without an explicit cast.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.UnitSpectrum* UnitSpectrumCopy(Stellar.UnitSpectrum* p0, Stellar.UnitSpectrum* p1);

	/// <summary>
	/// Cdecl means the caller pops the arguments on x86. SetLastError makes the runtime save the
	/// thread's last error right after the call. The RenderGraphImpl pointer followed by a
	/// StepIndex passed by value recurs in every ...StepCreate and ...SourceCreate import.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.FloatSource* FloatSourceCreate(Stellar.FloatSource* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Takes the same arguments as FloatSourceCreate; only the destination and result type differ.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ColorSpaceConversionStep* ColorSpaceConversionStepCreate(Stellar.ColorSpaceConversionStep* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Takes only a BufferReadLock pointer and returns nothing. It accepts the pointer type that
	/// BufferReadLockCreate returns.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void BufferReadLockDestroy(Stellar.BufferReadLock* p0);

	/// <summary>
	/// Accepts the BufferBindings pointer type that BufferBindingsCreate produces and that the
	/// BindSource and BindSink imports take.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void BufferBindingsDestroy(Stellar.BufferBindings* p0);

	/// <summary>
	/// Accepts the Texture pointer type returned by the TextureConstruct overloads,
	/// TextureMoveConstruct, TextureAssign and SceneGetTexture.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void TextureDestroy(Stellar.Texture* p0);

	/// <summary>
	/// The scene comes first, then the SphereSampler destination, then the Texture. The result has
	/// the destination's type, and SetParameter for ip accepts that type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.SphereSampler* SceneCreateSphereSampler(Stellar.Scene* p0, Stellar.SphereSampler* p1, Stellar.Texture* p2);

	/// <summary>
	/// Two-pointer TextureConstruct overload. The four-argument overloads further down take width,
	/// height, format and data instead of a second Texture.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Texture* TextureConstruct(Stellar.Texture* p0, Stellar.Texture* p1);

	/// <summary>
	/// Same parameter types as the two-pointer TextureConstruct, so only the entry name tells the
	/// two forms apart at the call site.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Texture* TextureMoveConstruct(Stellar.Texture* p0, Stellar.Texture* p1);

	/// <summary>
	/// Four floats passed by value after the StellarStepUnman pointer, so no float storage needs to
	/// outlive the call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void StepSetFloat4(StellarStepUnman* p0, float p1, float p2, float p3, float p4);

	/// <summary>
	/// Each of the three EgHandle arguments is a pointer, so the caller must keep each pointed-to
	/// handle valid until the call returns.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void StepSetParameters(StellarStepUnman* p0, Stellar.EgHandle* p1, Stellar.EgHandle* p2, Stellar.EgHandle* p3);

	/// <summary>
	/// Takes no arguments and returns nothing. The C runtime routine of this name reports an
	/// invalid parameter and does not return to its caller.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	/// <summary>
	/// One stlrValue_t pointer in, one out. stlrValueDestroy accepts the same pointer type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrValue_t* stlrValueCopy(stlrValue_t* p0);

	/// <summary>
	/// Takes an untyped object pointer and a _s__ThrowInfo pointer. In the C++ runtime this routine
	/// raises a C++ exception, so control does not come back to the next statement.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	/// <summary>
	/// The size is a 64-bit unsigned byte count. The nothrow_t argument selects the C++ form of
	/// allocation that yields null on failure instead of throwing, so callers must check the
	/// result.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* OperatorNewNoThrow(ulong p0, StdLib.nothrow_t* p1);

	/// <summary>
	/// Mirrors stlrValueCopy for types: one stlrType_t pointer in, one out. stlrTypeDestroy takes
	/// the same pointer type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrType_t* stlrTypeCopy(stlrType_t* p0);

	/// <summary>
	/// Takes a single untyped pointer, the same kind of storage that __ExceptionPtrCopy works on.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrDestroy(void* p0);

	/// <summary>
	/// Sized delete. The ulong must equal the byte count originally requested from OperatorNew for
	/// this block; C++ sized deallocation assumes the two match.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void OperatorDelete(void* p0, ulong p1);

	/// <summary>
	/// Both arguments are __std_exception_data pointers. A record it fills can later be released
	/// with __std_exception_destroy.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	/// <summary>
	/// Takes a raw sbyte pointer with no length argument, so the callee must find the end of the
	/// text by itself.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void WriteMessage(sbyte* p0);

	/// <summary>
	/// Works on two untyped pointers of the same kind that __ExceptionPtrDestroy takes.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

	/// <summary>
	/// Throwing form of allocation. Unlike OperatorNewNoThrow it takes only the byte count, so a
	/// failed C++ operator new raises a native exception instead of returning null.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* OperatorNew(ulong p0);

	/// <summary>
	/// Accepts stlrType_t pointers, the same type that stlrTypeCopy returns.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void stlrTypeDestroy(stlrType_t* p0);

	/// <summary>
	/// Accepts the SharedBuffer pointer type produced by SharedBufferCreate and SharedBufferCopy.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SharedBufferDestroy(Stellar.SharedBuffer* p0);

	/// <summary>
	/// One of seven SceneAdd overloads over SceneImpl. Each takes its handle by value, so the
	/// native side receives a copy, and C# picks the overload by handle type alone.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneAdd(Stellar.SceneImpl* p0, Stellar.FvHandle p1);

	/// <summary>
	/// The handle types are distinct, so passing the wrong kind fails at compile time instead of
	/// reaching native code.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneAdd(Stellar.SceneImpl* p0, Stellar.FwHandle p1);

	/// <summary>
	/// Same by-value handle rule as the other SceneAdd overloads, here for FtHandle.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneAdd(Stellar.SceneImpl* p0, Stellar.FtHandle p1);

	/// <summary>
	/// FlHandle overload; the argument is a copy, so later changes to the caller's variable do not
	/// reach the scene through this call.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneAdd(Stellar.SceneImpl* p0, Stellar.FlHandle p1);

	/// <summary>
	/// FuHandle overload with the same SceneImpl-first order.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneAdd(Stellar.SceneImpl* p0, Stellar.FuHandle p1);

	/// <summary>
	/// FkHandle overload; the last of the contiguous group, with one more SceneAdd overload taking
	/// Stellar.fs declared further down.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneAdd(Stellar.SceneImpl* p0, Stellar.FkHandle p1);

	/// <summary>
	/// SceneRemove mirrors SceneAdd overload for overload, with the same by-value handle argument.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneRemove(Stellar.SceneImpl* p0, Stellar.FvHandle p1);

	/// <summary>
	/// FwHandle removal, matching the FwHandle SceneAdd overload.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneRemove(Stellar.SceneImpl* p0, Stellar.FwHandle p1);

	/// <summary>
	/// FtHandle removal; the handle is copied in, just as in SceneAdd.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneRemove(Stellar.SceneImpl* p0, Stellar.FtHandle p1);

	/// <summary>
	/// FlHandle removal.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneRemove(Stellar.SceneImpl* p0, Stellar.FlHandle p1);

	/// <summary>
	/// FuHandle removal.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneRemove(Stellar.SceneImpl* p0, Stellar.FuHandle p1);

	/// <summary>
	/// FkHandle removal; a Stellar.fs overload appears further down, as it does for SceneAdd.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneRemove(Stellar.SceneImpl* p0, Stellar.FkHandle p1);

	/// <summary>
	/// Eight arguments: a Stellar.kc destination, an sbyte pointer with no length, a ushort whose
	/// range tops out at 65535, then a config pointer, flags passed by value, a FlagsHandle, a
	/// CPUArchitecture and a license config pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.kc* ClusterConnectionCreate(Stellar.kc* p0, sbyte* p1, ushort p2, Stellar.ClusterConfig* p3, Stellar.RendererFlags p4, Stellar.FlagsHandle p5, Stellar.CPUArchitecture p6, Stellar.LicenseConfig* p7);

	/// <summary>
	/// Takes only the destination pointer. DistributedRendererMove, DistributedRendererDestroy and
	/// the DistributedRenderer overload of RenderDriverConstruct accept the same type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DistributedRenderer* DistributedRendererCreate(Stellar.DistributedRenderer* p0);

	/// <summary>
	/// Accepts the pointer type that DistributedRendererCreate and DistributedRendererMove return.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DistributedRendererDestroy(Stellar.DistributedRenderer* p0);

	/// <summary>
	/// Two DistributedRenderer pointers, the target first and the other second, with a result of
	/// the same type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DistributedRenderer* DistributedRendererMove(Stellar.DistributedRenderer* p0, Stellar.DistributedRenderer* p1);

	/// <summary>
	/// Accepts Renderer pointers, the type that RendererGetFlags, RendererRender and
	/// RendererSetThreadCount also take.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RendererDestroy(Stellar.Renderer* p0);

	/// <summary>
	/// Takes the DirectX11Image pointer type that DirectX11ImageCopyConstruct and
	/// DirectX11ImageMoveConstruct return.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DirectX11ImageDestroy(Stellar.DirectX11Image* p0);

	/// <summary>
	/// Accepts the RenderGraph type returned by RenderGraphCreate and used by every
	/// RenderGraphAdd... import.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RenderGraphDestroy(Stellar.RenderGraph* p0);

	/// <summary>
	/// Standard C memmove: copies p2 bytes from p1 to p0 even when the ranges overlap, and returns
	/// p0. For example, moving 16 bytes from offset 0 to offset 4 of one buffer leaves the original
	/// bytes at offsets 4 through 19.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

	/// <summary>
	/// Sized array delete; the ulong must match the allocation. The one-argument overload below
	/// leaves the size out.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void OperatorDeleteArray(void* p0, ulong p1);

	/// <summary>
	/// Unsized array delete, for callers that do not have the original byte count.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void OperatorDeleteArray(void* p0);

	/// <summary>
	/// Releases what a __std_exception_data record holds; the record itself is not freed by this
	/// signature's contract.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

	/// <summary>
	/// Accepts stlrValue_t pointers such as those returned by stlrValueCreate,
	/// stlrValueCreateDefault and stlrValueCopy.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void stlrValueDestroy(stlrValue_t* p0);

	/// <summary>
	/// Same RenderGraphImpl and StepIndex shape as the other step wrappers. The result type is what
	/// BufferBindingsBindSource takes.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.BufferSource* BufferSourceCreate(Stellar.BufferSource* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Sink counterpart of BufferSourceCreate. Its result type is what BufferBindingsBindSink takes
	/// by pointer and RenderDriverSetSink takes by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.BufferSink* BufferSinkCreate(Stellar.BufferSink* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Three pointers: the bindings, the source, and the SharedBuffer to attach. BindSink has the
	/// same shape with a sink in place of the source.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void BufferBindingsBindSource(Stellar.BufferBindings* p0, Stellar.BufferSource* p1, Stellar.SharedBuffer* p2);

	/// <summary>
	/// Attaches a SharedBuffer to a sink in a BufferBindings.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void BufferBindingsBindSink(Stellar.BufferBindings* p0, Stellar.BufferSink* p1, Stellar.SharedBuffer* p2);

	/// <summary>
	/// The two ints after the destination are signed, so a negative value reaches the native side
	/// unchanged.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.BufferBindings* BufferBindingsCreate(Stellar.BufferBindings* p0, int p1, int p2);

	/// <summary>
	/// No arguments; returns an int size from the C++ runtime's exception support.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	/// <summary>
	/// Takes an untyped pointer and returns an int. The C++ runtime uses it during exception
	/// handling, and a nonzero result is read as true.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxDetectRethrow(void* p0);

	/// <summary>
	/// Takes an untyped pointer and the int produced by __CxxRegisterExceptionObject for the same
	/// object.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	/// <summary>
	/// Three untyped pointers and an int, returning an int filter result from the C++ runtime's
	/// exception support.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	/// <summary>
	/// Takes and returns the Stellar.vv type, with no other arguments.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.vv* VvConstruct(Stellar.vv* p0);

	/// <summary>
	/// Two untyped pointers in, an int out. __CxxUnregisterExceptionObject later takes that int
	/// together with the first pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

	/// <summary>
	/// Two Position pointers follow the destination. Both are read through pointers, so they must
	/// stay valid for the duration of the call.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.BoundingBox* BoundingBoxCreate(Stellar.BoundingBox* p0, Stellar.Position* p1, Stellar.Position* p2);

	/// <summary>
	/// Three floats passed by value after the destination. RotationConstruct offers a four-float
	/// form and a no-argument form.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Rotation* RotationFromEuler(Stellar.Rotation* p0, float p1, float p2, float p3);

	/// <summary>
	/// Projection is passed by value. ToProjection produces that type from a Stellar.wj.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetProjection(Stellar.wp* p0, Stellar.Projection p1);

	/// <summary>
	/// Four-pointer overload that includes a Scaling. The three-pointer overload for the same
	/// Matrix4 leaves the Scaling out.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ComposeTransform(Stellar.data.Matrix4* p0, Stellar.Position* p1, Stellar.Rotation* p2, Stellar.Scaling* p3);

	/// <summary>
	/// Seventh SceneAdd overload, taking Stellar.fs by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneAdd(Stellar.SceneImpl* p0, Stellar.fs p1);

	/// <summary>
	/// Takes a Stellar.wp and two Stellar.ih pointers. The ig overload of SetTransform takes only
	/// one.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetTransform(Stellar.wp* p0, Stellar.ih* p1, Stellar.ih* p2);

	/// <summary>
	/// Takes no pointers, so it is declared without unsafe. The Projection it returns is passed by
	/// value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern Stellar.Projection ToProjection(Stellar.wj p0);

	/// <summary>
	/// Removes a Stellar.fs, matching the fs overload of SceneAdd.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneRemove(Stellar.SceneImpl* p0, Stellar.fs p1);

	/// <summary>
	/// Takes the BoundingBox type that BoundingBoxCreate returns.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetBoundingBox(Stellar.wp* p0, Stellar.BoundingBox* p1);

	/// <summary>
	/// Returns a Matrix4 pointer, not a copy. The ig, ip and ij overloads return the same type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.Matrix4* GetMatrix(Stellar.wp* p0);

	/// <summary>
	/// Four-float overload. The single-argument RotationConstruct further down takes no component
	/// values.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Rotation* RotationConstruct(Stellar.Rotation* p0, float p1, float p2, float p3, float p4);

	/// <summary>
	/// Takes one float after the LocalHDRILight pointer and returns the same pointer type, so calls
	/// can be chained.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.LocalHDRILight* LocalHdriLightWithRadius(Stellar.LocalHDRILight* p0, float p1);

	/// <summary>
	/// Adds a Position pointer before the float. Its result, like LocalHdriLightWithRadius's, is
	/// what SceneAddLocalHdriLight takes.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.LocalHDRILight* LocalHdriLightAt(Stellar.LocalHDRILight* p0, Stellar.Position* p1, float p2);

	/// <summary>
	/// The Direction is passed by value, unlike LookAt, which takes its Direction by pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ArtisticSkyLight* ArtisticSkyLightCreate(Stellar.ArtisticSkyLight* p0, Stellar.Direction p1);

	/// <summary>
	/// Three floats each for this and the horizon and ground setters. All three take
	/// StellarArtisticSkyLightUnman, not the ArtisticSkyLight type that ArtisticSkyLightCreate
	/// returns.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetZenithColor(StellarArtisticSkyLightUnman* p0, float p1, float p2, float p3);

	/// <summary>
	/// Same three-float shape as SetZenithColor.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetHorizonColor(StellarArtisticSkyLightUnman* p0, float p1, float p2, float p3);

	/// <summary>
	/// Same three-float shape as the other sky colour setters.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetGroundColor(StellarArtisticSkyLightUnman* p0, float p1, float p2, float p3);

	/// <summary>
	/// Accepts the stlrValuesError_t objects that stlrValueMap, stlrValueCreate and
	/// stlrValueCreateDefault store through their double-pointer error argument.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void stlrValuesErrorDestroy(stlrValuesError_t* p0);

	/// <summary>
	/// Returns stlrValuesErrorDesc by value from an error object, so the result does not depend on
	/// that object staying alive.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrValuesErrorDesc stlrValuesErrorCode(stlrValuesError_t* p0);

	/// <summary>
	/// Returns an sbyte pointer into memory managed by the native side. It should be copied before
	/// stlrValuesErrorDestroy is called on the same error.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* stlrValuesErrorMessage(stlrValuesError_t* p0);

	/// <summary>
	/// The value is passed as a pointer to a pointer, so the callee can replace the caller's value
	/// pointer. The error argument is a double pointer for the same reason. stlrValueUnmap takes
	/// the value and the same view type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* stlrValueMap(stlrValue_t** p0, stlrValueView p1, stlrValuesError_t** p2);

	/// <summary>
	/// Takes a type and an error double pointer. When the call fails, the caller's error variable
	/// can be filled and must then be released with stlrValuesErrorDestroy.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrValue_t* stlrValueCreateDefault(stlrType_t* p0, stlrValuesError_t** p1);

	/// <summary>
	/// The element count is a 64-bit unsigned ulong, so a negative int converted to it becomes a
	/// very large count.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrType_t* sltrTypeFloatArray(ulong p0);

	/// <summary>
	/// Returns a byte pointer to a value's data. How many bytes are valid depends on the value's
	/// type, which stlrValueType reports.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* stlrValueData(stlrValue_t* p0);

	/// <summary>
	/// Takes the value and a view passed by value. It is the counterpart of stlrValueMap for the
	/// same view.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void stlrValueUnmap(stlrValue_t* p0, stlrValueView p1);

	/// <summary>
	/// Returns the stlrType_t of a value, which the stlrType... queries accept.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrType_t* stlrValueType(stlrValue_t* p0);

	/// <summary>
	/// Same signature as stlrValueCreateDefault; only the entry name tells them apart.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrValue_t* stlrValueCreate(stlrType_t* p0, stlrValuesError_t** p1);

	/// <summary>
	/// VisibilityFlags is passed by value. VisibilityFlagsCreate builds that type from either a
	/// Stellar.ew or a Stellar.fb.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetVisibility(Stellar.ig* p0, Stellar.VisibilityFlags p1);

	/// <summary>
	/// ip overload of SetVisibility with the same by-value flags.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetVisibility(Stellar.ip* p0, Stellar.VisibilityFlags p1);

	/// <summary>
	/// Three-pointer ComposeTransform with no Scaling, writing into a Matrix4.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ComposeTransform(Stellar.data.Matrix4* p0, Stellar.Position* p1, Stellar.Rotation* p2);

	/// <summary>
	/// Parameter index is a 64-bit unsigned ulong. A negative int cast to it, such as -1, becomes
	/// 18446744073709551615, not a small index.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetParameter(Stellar.ip* p0, ulong p1, Stellar.Bool* p2);

	/// <summary>
	/// Float is passed by pointer here, unlike the ij overload of SetParameter, which takes it by
	/// value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetParameter(Stellar.ip* p0, ulong p1, float* p2);

	/// <summary>
	/// Passes a SphereSampler such as the one SceneCreateSphereSampler returns.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetParameter(Stellar.ip* p0, ulong p1, Stellar.SphereSampler* p2);

	/// <summary>
	/// Spectrum overload; a further ip overload pairs a UnitSpectrum with an Emission.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetParameter(Stellar.ip* p0, ulong p1, Stellar.Spectrum* p2);

	/// <summary>
	/// LightFlags built from a Stellar.ew passed by value; the overload below takes a Stellar.fb.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.LightFlags* LightFlagsCreate(Stellar.LightFlags* p0, Stellar.ew p1);

	/// <summary>
	/// Stellar.fb overload; the result feeds SetFlags for ig or ip by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.LightFlags* LightFlagsCreate(Stellar.LightFlags* p0, Stellar.fb p1);

	/// <summary>
	/// VisibilityFlags from a Stellar.ew passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.VisibilityFlags* VisibilityFlagsCreate(Stellar.VisibilityFlags* p0, Stellar.ew p1);

	/// <summary>
	/// Stellar.fb overload of VisibilityFlagsCreate.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.VisibilityFlags* VisibilityFlagsCreate(Stellar.VisibilityFlags* p0, Stellar.fb p1);

	/// <summary>
	/// LightFlags is passed by value, so the struct is copied at the call.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetFlags(Stellar.ig* p0, Stellar.LightFlags p1);

	/// <summary>
	/// ip overload; same by-value LightFlags.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetFlags(Stellar.ip* p0, Stellar.LightFlags p1);

	/// <summary>
	/// Stellar.fb overload; another ValueCreate further down takes a Stellar.fn.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Value* ValueCreate(Stellar.Value* p0, Stellar.fb p1);

	/// <summary>
	/// ig overload of GetMatrix; it returns a pointer, not a Matrix4 copy.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.Matrix4* GetMatrix(Stellar.ig* p0);

	/// <summary>
	/// ip overload with the same pointer result.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.Matrix4* GetMatrix(Stellar.ip* p0);

	/// <summary>
	/// Two sbyte pointers, neither with a length, into a Stellar.xd destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.xd* TextCreate(Stellar.xd* p0, sbyte* p1, sbyte* p2);

	/// <summary>
	/// Same as TextCreate plus a StringEncoding passed by value, which tells the native side how to
	/// read the bytes.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.xd* TextCreateEncoded(Stellar.xd* p0, sbyte* p1, sbyte* p2, Stellar.StringEncoding p3);

	/// <summary>
	/// One sbyte pointer with no length, building a Stellar.String.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.String* StringCreate(Stellar.String* p0, sbyte* p1);

	/// <summary>
	/// Takes the flags by value as well as a destination of the same type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.RendererFlags* RendererFlagsCreate(Stellar.RendererFlags* p0, Stellar.RendererFlags p1);

	/// <summary>
	/// One-byte bool return via U1. Without it, a four-byte BOOL would be read and the upper bytes
	/// would be garbage.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool IsDenoiserSupported(Stellar.DenoiserMode p0, Stellar.Device p1);

	/// <summary>
	/// Overload without the Device argument.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool IsDenoiserSupported(Stellar.DenoiserMode p0);

	/// <summary>
	/// Two floats after the destination. ThinLensCameraFromLens has the same types, so argument
	/// order and entry name alone carry the meaning.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ThinLensCamera* ThinLensCameraFromAngles(Stellar.ThinLensCamera* p0, float p1, float p2);

	/// <summary>
	/// Same float pair shape as ThinLensCameraFromAngles.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ThinLensCamera* ThinLensCameraFromLens(Stellar.ThinLensCamera* p0, float p1, float p2);

	/// <summary>
	/// Two floats by value. TelecentricCameraFromExtent shares this exact signature.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.TelecentricCamera* TelecentricCameraFromSize(Stellar.TelecentricCamera* p0, float p1, float p2);

	/// <summary>
	/// Same signature as TelecentricCameraFromSize.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.TelecentricCamera* TelecentricCameraFromExtent(Stellar.TelecentricCamera* p0, float p1, float p2);

	/// <summary>
	/// The colour comes through an SrgbValue pointer, and the result is a Stellar.fi.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.fi* BackgroundFromColor(Stellar.fi* p0, Stellar.SrgbValue* p1);

	/// <summary>
	/// Region overload: the fourth argument is a BackplateRegion pointer. Both trailing bools are
	/// marshaled as single bytes.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.fi* BackgroundFromBackplate(Stellar.fi* p0, Stellar.Texture* p1, float p2, Stellar.BackplateRegion* p3, Stellar.BackplateBorder p4, [MarshalAs(UnmanagedType.U1)] bool p5, [MarshalAs(UnmanagedType.U1)] bool p6);

	/// <summary>
	/// Scaling overload: a BackplateScaling passed by value replaces the region pointer. All other
	/// arguments match.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.fi* BackgroundFromBackplate(Stellar.fi* p0, Stellar.Texture* p1, float p2, Stellar.BackplateScaling p3, Stellar.BackplateBorder p4, [MarshalAs(UnmanagedType.U1)] bool p5, [MarshalAs(UnmanagedType.U1)] bool p6);

	/// <summary>
	/// C runtime aligned allocation: size then alignment, both as 64-bit values. The alignment must
	/// be a power of two, and failure yields null. For example, size 100 with alignment 64 gives an
	/// address that is a multiple of 64, which must be freed with _aligned_free.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _aligned_malloc(ulong p0, ulong p1);

	/// <summary>
	/// Returns a keyframe Transformation pointer for an int index on a Stellar.ij. SetKeyframeCount
	/// sets how many exist.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.keyframe.Transformation* GetKeyframe(Stellar.ij* p0, int p1);

	/// <summary>
	/// Three-pointer keyframe overload; a five-pointer overload adds Scaling and a second Position.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ComposeTransform(Stellar.data.keyframe.Transformation* p0, Stellar.Position* p1, Stellar.Rotation* p2);

	/// <summary>
	/// The time comes in by float pointer, not by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetKeyframeTime(Stellar.data.keyframe.Transformation* p0, float* p1);

	/// <summary>
	/// Signed int count; a negative value reaches the native side unchanged.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetKeyframeCount(Stellar.ij* p0, int p1);

	/// <summary>
	/// Float passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetDuration(Stellar.ij* p0, float p1);

	/// <summary>
	/// ulong index with an int passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetParameter(Stellar.ij* p0, ulong p1, int p2);

	/// <summary>
	/// ulong index with a float passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetParameter(Stellar.ij* p0, ulong p1, float p2);

	/// <summary>
	/// Two Position pointers and a Direction pointer; all three must stay valid during the call.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void LookAt(Stellar.ij* p0, Stellar.Position* p1, Stellar.Position* p2, Stellar.Direction* p3);

	/// <summary>
	/// Two floats for a Stellar.ij; an ig overload has the same shape.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetRange(Stellar.ij* p0, float p1, float p2);

	/// <summary>
	/// Two floats passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetClipping(Stellar.ij* p0, float p1, float p2);

	/// <summary>
	/// int layer; the ig overload takes the same type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetLayer(Stellar.ij* p0, int p1);

	/// <summary>
	/// ij overload of GetMatrix.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.Matrix4* GetMatrix(Stellar.ij* p0);

	/// <summary>
	/// Releases only blocks from _aligned_malloc; passing memory from OperatorNew or another
	/// allocator is undefined behaviour in the C runtime.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _aligned_free(void* p0);

	/// <summary>
	/// Converts a Spectrum pointer into an stlrConstSpectrum destination. stlrSpectrumConvert takes
	/// that const type as its source.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrConstSpectrum* SpectrumToConst(Stellar.Spectrum* p0, stlrConstSpectrum* p1);

	/// <summary>
	/// Two FloatParam pointers and a NormalSampler pointer, returning the same PBRMaterial pointer
	/// so calls can be chained.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.PBRMaterial* PbrMaterialSetSurface(Stellar.PBRMaterial* p0, Stellar.FloatParam* p1, Stellar.FloatParam* p2, Stellar.NormalSampler* p3);

	/// <summary>
	/// Spectrum pointer plus a float passed by value; the result can be chained like the other
	/// PbrMaterialSet... calls.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.PBRMaterial* PbrMaterialSetEmission(Stellar.PBRMaterial* p0, Stellar.Spectrum* p1, float p2);

	/// <summary>
	/// Spectrum by pointer only.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.PBRMaterial* PbrMaterialSetBaseColor(Stellar.PBRMaterial* p0, Stellar.Spectrum* p1);

	/// <summary>
	/// First of nine MaterialSetParameter overloads keyed by an sbyte name. This one marshals a
	/// one-byte bool. C# resolves the overload by the value's type, so an int literal picks the int
	/// overload and a double literal matches none.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetParameter(StellarMaterialUnman* p0, sbyte* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	/// <summary>
	/// Float value by value. Pass 1.0f, not 1.0, to reach this overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetParameter(StellarMaterialUnman* p0, sbyte* p1, float p2);

	/// <summary>
	/// int value overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetParameter(StellarMaterialUnman* p0, sbyte* p1, int p2);

	/// <summary>
	/// FgHandle pointer overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetParameter(StellarMaterialUnman* p0, sbyte* p1, Stellar.FgHandle* p2);

	/// <summary>
	/// EgHandle pointer overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetParameter(StellarMaterialUnman* p0, sbyte* p1, Stellar.EgHandle* p2);

	/// <summary>
	/// EhHandle pointer overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetParameter(StellarMaterialUnman* p0, sbyte* p1, Stellar.EhHandle* p2);

	/// <summary>
	/// Spectrum pointer overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetParameter(StellarMaterialUnman* p0, sbyte* p1, Stellar.Spectrum* p2);

	/// <summary>
	/// SpectrumSampler pointer overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetParameter(StellarMaterialUnman* p0, sbyte* p1, Stellar.SpectrumSampler* p2);

	/// <summary>
	/// TextureRef pointer overload; the last of the nine.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetParameter(StellarMaterialUnman* p0, sbyte* p1, Stellar.TextureRef* p2);

	/// <summary>
	/// Keyed by a StdLib.StdHc pointer instead of an sbyte name, like the other MaterialSet...
	/// entries that follow, with two ints.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetIntPair(StellarMaterialUnman* p0, StdLib.StdHc* p1, int p2, int p3);

	/// <summary>
	/// Four EgHandle pointers and a one-byte bool after the StdHc key.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetTransform(StellarMaterialUnman* p0, StdLib.StdHc* p1, Stellar.EgHandle* p2, Stellar.EgHandle* p3, Stellar.EgHandle* p4, Stellar.EgHandle* p5, [MarshalAs(UnmanagedType.U1)] bool p6);

	/// <summary>
	/// Same shape as the UV scale, rotation and pivot setters: key, one EgHandle pointer, one-byte
	/// bool.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetUvOffset(StellarMaterialUnman* p0, StdLib.StdHc* p1, Stellar.EgHandle* p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	/// <summary>
	/// UV scale setter, same shape.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetUvScale(StellarMaterialUnman* p0, StdLib.StdHc* p1, Stellar.EgHandle* p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	/// <summary>
	/// UV rotation setter, same shape.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetUvRotation(StellarMaterialUnman* p0, StdLib.StdHc* p1, Stellar.EgHandle* p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	/// <summary>
	/// UV pivot setter, same shape.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetUvPivot(StellarMaterialUnman* p0, StdLib.StdHc* p1, Stellar.EgHandle* p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	/// <summary>
	/// Float by value under a StdHc key; MaterialSetFloatWeight has the same signature.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetFloatValue(StellarMaterialUnman* p0, StdLib.StdHc* p1, float p2);

	/// <summary>
	/// Same signature as MaterialSetFloatValue, so the entry name is the only difference.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetFloatWeight(StellarMaterialUnman* p0, StdLib.StdHc* p1, float p2);

	/// <summary>
	/// int by value under a StdHc key.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetIntValue(StellarMaterialUnman* p0, StdLib.StdHc* p1, int p2);

	/// <summary>
	/// NormalSampler pointer, no key.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetNormalMap(StellarMaterialUnman* p0, Stellar.NormalSampler* p1);

	/// <summary>
	/// Same signature as MaterialSetNormalMap.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetClearcoatNormalMap(StellarMaterialUnman* p0, Stellar.NormalSampler* p1);

	/// <summary>
	/// SpectrumParam pointer under a StdHc key.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetSpectrumParam(StellarMaterialUnman* p0, StdLib.StdHc* p1, Stellar.SpectrumParam* p2);

	/// <summary>
	/// FloatParam pointer under a StdHc key.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetFloatParam(StellarMaterialUnman* p0, StdLib.StdHc* p1, Stellar.FloatParam* p2);

	/// <summary>
	/// NormalSampler pointer under a StdHc key.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetNormalParam(StellarMaterialUnman* p0, StdLib.StdHc* p1, Stellar.NormalSampler* p2);

	/// <summary>
	/// SpectrumParam pointer with no key.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetBaseSpectrum(StellarMaterialUnman* p0, Stellar.SpectrumParam* p1);

	/// <summary>
	/// One-byte bool result for an sbyte name, so a false result comes back as zero with no other
	/// signal.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool MaterialHasParameter(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// Takes a YfHandle pointer and returns nothing.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void YfDestroy(Stellar.YfHandle* p0);

	/// <summary>
	/// Accepts a Stellar.yg pointer only.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void YgDestroy(Stellar.yg* p0);

	/// <summary>
	/// Name-keyed query returning a one-byte bool.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool MaterialIsTextured(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// Name-keyed bool getter, also marshaled as one byte.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool MaterialGetBool(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// Returns a float by value for an sbyte name.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe float MaterialGetFloat(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// Returns an int by value for an sbyte name.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int MaterialGetInt(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// void return, so the three components come back through the float pointers, each of which
	/// must point to writable storage.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetColor(StellarMaterialUnman* p0, sbyte* p1, float* p2, float* p3, float* p4);

	/// <summary>
	/// Two float output pointers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetFloat2(StellarMaterialUnman* p0, sbyte* p1, float* p2, float* p3);

	/// <summary>
	/// Three float output pointers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetFloat3(StellarMaterialUnman* p0, sbyte* p1, float* p2, float* p3, float* p4);

	/// <summary>
	/// Four float output pointers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetFloat4(StellarMaterialUnman* p0, sbyte* p1, float* p2, float* p3, float* p4, float* p5);

	/// <summary>
	/// Three float output pointers, like MaterialGetColor.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetNormal(StellarMaterialUnman* p0, sbyte* p1, float* p2, float* p3, float* p4);

	/// <summary>
	/// Eight output pointers after the name: a TextureRef, two Wrapmodes and four floats, all
	/// written through pointers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetFloatSampler(StellarMaterialUnman* p0, sbyte* p1, Stellar.TextureRef* p2, Stellar.Wrapmode* p3, Stellar.Wrapmode* p4, float* p5, float* p6, float* p7, float* p8);

	/// <summary>
	/// Unlike the other getters, the name comes last, after the TextureRef destination.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.TextureRef* MaterialGetTexture(StellarMaterialUnman* p0, Stellar.TextureRef* p1, sbyte* p2);

	/// <summary>
	/// One-byte bool for an sbyte name.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool MaterialIsSpectrumTextured(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// Accepts a Stellar.yi pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void YiDestroy(Stellar.yi* p0);

	/// <summary>
	/// Accepts a Stellar.yj pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void YjDestroy(Stellar.yj* p0);

	/// <summary>
	/// Thirteen arguments. After the material and name come pointer outputs in a fixed order: three
	/// EgHandles, a TextureRef, two Wrapmodes, an EgHandle, a float and three more EgHandles.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetSpectrumSampler(StellarMaterialUnman* p0, sbyte* p1, Stellar.EgHandle* p2, Stellar.EgHandle* p3, Stellar.EgHandle* p4, Stellar.TextureRef* p5, Stellar.Wrapmode* p6, Stellar.Wrapmode* p7, Stellar.EgHandle* p8, float* p9, Stellar.EgHandle* p10, Stellar.EgHandle* p11, Stellar.EgHandle* p12);

	/// <summary>
	/// One-byte bool for an sbyte name.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool MaterialIsNormalTextured(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// Twelve arguments: three floats, a TextureRef, two Wrapmodes, an EhHandle and three
	/// EgHandles, all passed as pointers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetNormalSampler(StellarMaterialUnman* p0, sbyte* p1, float* p2, float* p3, float* p4, Stellar.TextureRef* p5, Stellar.Wrapmode* p6, Stellar.Wrapmode* p7, Stellar.EhHandle* p8, Stellar.EgHandle* p9, Stellar.EgHandle* p10, Stellar.EgHandle* p11);

	/// <summary>
	/// TextureRef, two Wrapmodes, an EgHandle and a float, all as output pointers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetTextureSampler(StellarMaterialUnman* p0, sbyte* p1, Stellar.TextureRef* p2, Stellar.Wrapmode* p3, Stellar.Wrapmode* p4, Stellar.EgHandle* p5, float* p6);

	/// <summary>
	/// No name argument; returns a float directly.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe float MaterialGetOpacity(StellarMaterialUnman* p0);

	/// <summary>
	/// No name argument; returns a float directly.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe float MaterialGetRoughness(StellarMaterialUnman* p0);

	/// <summary>
	/// Writes into an FgHandle pointer, with no name key.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetFgHandle(StellarMaterialUnman* p0, Stellar.FgHandle* p1);

	/// <summary>
	/// Float by value with no key; the counterpart of MaterialGetOpacity.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetOpacity(StellarMaterialUnman* p0, float p1);

	/// <summary>
	/// Returns an int for an sbyte name.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int MaterialGetEnum(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// Same signature as MaterialGetEnum.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int MaterialGetIndex(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// Two ints after the name, both signed.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialSetIntRange(StellarMaterialUnman* p0, sbyte* p1, int p2, int p3);

	/// <summary>
	/// Returns a float for an sbyte name; MaterialGetMaximum has the same signature.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe float MaterialGetMinimum(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// Same signature as MaterialGetMinimum.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe float MaterialGetMaximum(StellarMaterialUnman* p0, sbyte* p1);

	/// <summary>
	/// Name plus an FgHandle output pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGetParameterHandle(StellarMaterialUnman* p0, sbyte* p1, Stellar.FgHandle* p2);

	/// <summary>
	/// Two SpectrumParam pointers with a result of the same type.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.SpectrumParam* SpectrumParamCopy(Stellar.SpectrumParam* p0, Stellar.SpectrumParam* p1);

	/// <summary>
	/// The SrgbValue is passed by value, so the comparison works on a copy. The result is a
	/// one-byte bool.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool IsSrgbEqual(Stellar.LkHandle* p0, Stellar.SrgbValue p1);

	/// <summary>
	/// Writes an SrgbValue through the pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReadLkSrgb(Stellar.LkHandle* p0, Stellar.SrgbValue* p1);

	/// <summary>
	/// Reads an SrgbValue from a pointer and applies it to a SamplerHandle.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ApplySrgb(Stellar.SamplerHandle* p0, Stellar.SrgbValue* p1);

	/// <summary>
	/// SamplerType is passed by value; the FloatSampler pointer is the output.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReadFloatSamplerByType(Stellar.LkHandle* p0, Stellar.FloatSampler* p1, Stellar.SamplerType p2);

	/// <summary>
	/// NormalSampler variant of ReadFloatSamplerByType.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReadNormalSamplerByType(Stellar.LkHandle* p0, Stellar.NormalSampler* p1, Stellar.SamplerType p2);

	/// <summary>
	/// int index into a type's constructors. stlrTypeConstructorCount returns the count, an int as
	/// well.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* stlrTypeConstructorName(stlrType_t* p0, int p1);

	/// <summary>
	/// int index into a type's fields, paired with the count from stlrTypeFieldCount.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* stlrTypeFieldLabel(stlrType_t* p0, int p1);

	/// <summary>
	/// Returns a plain int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int stlrTypeVectorDimension(stlrType_t* p0);

	/// <summary>
	/// Returns the field count as an int; it bounds the index given to stlrTypeFieldLabel and
	/// stlrValueStructField.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int stlrTypeFieldCount(stlrType_t* p0);

	/// <summary>
	/// Returns stlrBasetype by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrBasetype stlrTypeBasetype(stlrType_t* p0);

	/// <summary>
	/// Takes a value and a view by value and returns a new stlrValue_t pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrValue_t* stlrValueDereference(stlrValue_t* p0, stlrValueView p1);

	/// <summary>
	/// Returns a view by value for a type and an int field index.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrValueView stlrValueStructField(stlrType_t* p0, int p1);

	/// <summary>
	/// Returns stlrTypeDesc by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrTypeDesc stlrTypeDescriptor(stlrType_t* p0);

	/// <summary>
	/// Returns an int, not a marshaled bool, so callers should test it against zero instead of one.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int stlrTypeIsEqual(stlrType_t* p0, stlrType_t* p1);

	/// <summary>
	/// Returns an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int stlrTypeArrayDimension(stlrType_t* p0);

	/// <summary>
	/// The source is a const spectrum, the destination an stlrSpectrum, and the illuminant is
	/// passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void stlrSpectrumConvert(stlrConstSpectrum* p0, stlrSpectrum* p1, stlrIlluminant p2);

	/// <summary>
	/// Takes a Stellar.fn by value and returns a MaterialType.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern Stellar.MaterialType GetMaterialType(Stellar.fn p0);

	/// <summary>
	/// TextureHandle, sbyte name and a NormalMap pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetHandleParameter(Stellar.TextureHandle* p0, sbyte* p1, Stellar.NormalMap* p2);

	/// <summary>
	/// FloatParam overload.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetHandleParameter(Stellar.TextureHandle* p0, sbyte* p1, Stellar.FloatParam* p2);

	/// <summary>
	/// SpectrumParam overload.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetHandleParameter(Stellar.TextureHandle* p0, sbyte* p1, Stellar.SpectrumParam* p2);

	/// <summary>
	/// Stellar.fn overload of ValueCreate.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Value* ValueCreate(Stellar.Value* p0, Stellar.fn p1);

	/// <summary>
	/// One-byte bool result. The Value pointer is written only as far as the native side chooses,
	/// so its contents should be read only when true comes back.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool TryGetValue(Stellar.mv* p0, Stellar.Value* p1);

	/// <summary>
	/// Takes an stlrMaterialParamType by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrType_t* stlrTypeMaterialParam(stlrMaterialParamType p0);

	/// <summary>
	/// Returns an int, not a bool, so compare the result with zero.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int stlrTypeIsSubType(stlrType_t* p0, stlrType_t* p1);

	/// <summary>
	/// Returns an int count of constructors.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int stlrTypeConstructorCount(stlrType_t* p0);

	/// <summary>
	/// NodeRef is passed by value alongside a MaterialGraphReader pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Node* NodeFromRef(Stellar.Node* p0, Stellar.detail.MaterialGraphReader* p1, Stellar.detail.NodeRef p2);

	/// <summary>
	/// StdHc key, graph pointer, a one-byte bool and a TextureBlendType passed by value.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGraphAddLayer(StellarMaterialGraphUnman* p0, StdLib.StdHc* p1, Stellar.MaterialGraph* p2, [MarshalAs(UnmanagedType.U1)] bool p3, TextureBlendType p4);

	/// <summary>
	/// Two StdHc keys, a graph pointer and a one-byte bool.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGraphConnect(StellarMaterialGraphUnman* p0, StdLib.StdHc* p1, StdLib.StdHc* p2, Stellar.MaterialGraph* p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	/// <summary>
	/// Same as MaterialGraphConnect plus a TextureBlendType.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGraphConnectBlended(StellarMaterialGraphUnman* p0, StdLib.StdHc* p1, StdLib.StdHc* p2, Stellar.MaterialGraph* p3, [MarshalAs(UnmanagedType.U1)] bool p4, TextureBlendType p5);

	/// <summary>
	/// Same signature as MaterialGraphConnect.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGraphReplace(StellarMaterialGraphUnman* p0, StdLib.StdHc* p1, StdLib.StdHc* p2, Stellar.MaterialGraph* p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	/// <summary>
	/// int index into the reader; ReaderGetNodeCount gives the count to iterate over.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Node* NodeAt(Stellar.Node* p0, Stellar.detail.MaterialGraphReader* p1, int p2);

	/// <summary>
	/// Takes an int and returns an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int ReaderGetChild(Stellar.detail.MaterialGraphReader* p0, int p1);

	/// <summary>
	/// Returns an int count.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int ReaderGetNodeCount(Stellar.detail.MaterialGraphReader* p0);

	/// <summary>
	/// Two-pointer MaterialGraphConstruct overload.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraph* MaterialGraphConstruct(Stellar.MaterialGraph* p0, Stellar.MaterialGraph* p1);

	/// <summary>
	/// Single-pointer overload with no source graph.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraph* MaterialGraphConstruct(Stellar.MaterialGraph* p0);

	/// <summary>
	/// Accepts MaterialGraph pointers built by either MaterialGraphConstruct overload.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGraphDestroy(Stellar.MaterialGraph* p0);

	/// <summary>
	/// Four floats passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.RenderRegion* RenderRegionCreate(Stellar.RenderRegion* p0, float p1, float p2, float p3, float p4);

	/// <summary>
	/// Takes a Stellar.zb and a Stellar.tv by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.KlValue* KlValueCreate(Stellar.KlValue* p0, Stellar.zb p1, Stellar.tv p2);

	/// <summary>
	/// UpscalingFactor is passed by value, after Stellar.zc and Stellar.zd pointers like the other
	/// zc setters.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetUpscaling(Stellar.zc* p0, Stellar.zd* p1, Stellar.UpscalingFactor p2);

	/// <summary>
	/// Takes a Stellar.ix pointer, without the zd pointer most zc setters take.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetTarget(Stellar.zc* p0, Stellar.ix* p1);

	/// <summary>
	/// KlValue is passed by value; KlValueCreate builds that type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetFlags(Stellar.zc* p0, Stellar.zd* p1, Stellar.KlValue p2);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetTimeLimit(Stellar.zc* p0, Stellar.zd* p1, float p2);

	/// <summary>
	/// Takes a RenderRegion pointer, the type RenderRegionCreate returns.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetRenderRegion(Stellar.zc* p0, Stellar.zd* p1, Stellar.RenderRegion* p2);

	/// <summary>
	/// Renderer overload of RenderDriverConstruct.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarRenderDriverUnman* RenderDriverConstruct(StellarRenderDriverUnman* p0, Stellar.Renderer* p1, Stellar.RenderDriverFlags* p2);

	/// <summary>
	/// DistributedRenderer overload with the same flags pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarRenderDriverUnman* RenderDriverConstruct(StellarRenderDriverUnman* p0, Stellar.DistributedRenderer* p1, Stellar.RenderDriverFlags* p2);

	/// <summary>
	/// Wraps a Renderer pointer into a container type.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarRendererContainerUnman* RendererContainerConstruct(StellarRendererContainerUnman* p0, Stellar.Renderer* p1);

	/// <summary>
	/// DistributedRenderer counterpart of RendererContainerConstruct.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe NordaTorRendererContainerUnman* DistributedRendererContainerConstruct(NordaTorRendererContainerUnman* p0, Stellar.DistributedRenderer* p1);

	/// <summary>
	/// Accepts RenderProgress pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RenderProgressDestroy(Stellar.RenderProgress* p0);

	/// <summary>
	/// Stellar.zi is passed by value, then a RenderGraph and a BufferBindings pointer. Both
	/// pointers must stay valid for the call.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.zh* RenderDriverStart(Stellar.RenderDriver* p0, Stellar.zh* p1, Stellar.zi p2, Stellar.RenderGraph* p3, Stellar.BufferBindings* p4);

	/// <summary>
	/// Returns a Stellar.xd, the same type TextCreate and RenderDriverWait return.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.xd* RenderDriverStop(Stellar.RenderDriver* p0, Stellar.xd* p1);

	/// <summary>
	/// int count; a negative value reaches the native side unchanged.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RenderDriverSetPassCount(Stellar.RenderDriver* p0, int p1);

	/// <summary>
	/// Two floats by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RenderDriverSetTimeRange(Stellar.RenderDriver* p0, float p1, float p2);

	/// <summary>
	/// Writes into a RenderProgressHandle destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.RenderProgressHandle* RenderDriverGetProgress(Stellar.RenderDriver* p0, Stellar.RenderProgressHandle* p1);

	/// <summary>
	/// One-byte bool result.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool RenderDriverIsRunning(Stellar.RenderDriver* p0);

	/// <summary>
	/// Signed int count.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RenderDriverSetSampleCount(Stellar.RenderDriver* p0, int p1);

	/// <summary>
	/// BufferSink is passed by value, unlike BufferBindingsBindSink, which takes it by pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RenderDriverSetSink(Stellar.RenderDriver* p0, Stellar.BufferSink p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RenderDriverSetTimeLimit(Stellar.RenderDriver* p0, float p1);

	/// <summary>
	/// Takes a float by value and returns a Stellar.xd.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.xd* RenderDriverWait(Stellar.RenderDriver* p0, Stellar.xd* p1, float p2);

	/// <summary>
	/// Writes into an ErrorHandle destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ErrorHandle* RenderDriverGetError(Stellar.RenderDriver* p0, Stellar.ErrorHandle* p1);

	/// <summary>
	/// Same signature as RenderDriverGetError.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ErrorHandle* RenderDriverGetWarning(Stellar.RenderDriver* p0, Stellar.ErrorHandle* p1);

	/// <summary>
	/// Only the driver pointer; returns nothing.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RenderDriverCancel(Stellar.RenderDriver* p0);

	/// <summary>
	/// Writes the flags into a RendererFlags destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.RendererFlags* RendererGetFlags(Stellar.Renderer* p0, Stellar.RendererFlags* p1);

	/// <summary>
	/// Flags by value, an options pointer and an int.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarRendererUnman* RendererConstruct(StellarRendererUnman* p0, Stellar.RendererFlags p1, Stellar.RendererOptions* p2, int p3);

	/// <summary>
	/// Seven arguments. Stellar.zi and RenderMode are passed by value; the graph, bindings and
	/// Stellar.sx are pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RendererRender(Stellar.Renderer* p0, Stellar.zi p1, Stellar.RenderGraph* p2, Stellar.BufferBindings* p3, int p4, Stellar.sx* p5, Stellar.RenderMode p6);

	/// <summary>
	/// Writes into a Stellar.zs destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.zs* RendererGetStatistics(Stellar.Renderer* p0, Stellar.zs* p1);

	/// <summary>
	/// Signed int thread count.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RendererSetThreadCount(Stellar.Renderer* p0, int p1);

	/// <summary>
	/// sbyte pointer with no length.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.SwizzleMask* SwizzleMaskCreate(Stellar.SwizzleMask* p0, sbyte* p1);

	/// <summary>
	/// FragmentProperty and RenderTechnique by value plus an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.FragmentPropertySource* RenderGraphAddSource(Stellar.RenderGraph* p0, Stellar.FragmentPropertySource* p1, Stellar.FragmentProperty p2, Stellar.RenderTechnique p3, int p4);

	/// <summary>
	/// Four floats and an int passed by value.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.FloatSource* RenderGraphAddFloatSource(StellarRenderGraphUnman* p0, Stellar.FloatSource* p1, float p2, float p3, float p4, float p5, int p6);

	/// <summary>
	/// Three Step pointers, a DenoiserMode by value and an int.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DenoisingStep* RenderGraphAddDenoising(StellarRenderGraphUnman* p0, Stellar.DenoisingStep* p1, Stellar.Step* p2, Stellar.Step* p3, Stellar.Step* p4, Stellar.DenoiserMode p5, int p6);

	/// <summary>
	/// Four Step pointers and an int; unlike RenderGraphAddDenoising it has no DenoiserMode.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DenoisingStep* RenderGraphAddDenoisingWithAlbedo(StellarRenderGraphUnman* p0, Stellar.DenoisingStep* p1, Stellar.Step* p2, Stellar.Step* p3, Stellar.Step* p4, Stellar.Step* p5, int p6);

	/// <summary>
	/// A Step pointer and four signed ints.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ResizeStep* RenderGraphAddResize(StellarRenderGraphUnman* p0, Stellar.ResizeStep* p1, Stellar.Step* p2, int p3, int p4, int p5, int p6);

	/// <summary>
	/// One-byte bool result; takes no pointers, so it is declared without unsafe.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool IsDenoiserAvailable(Stellar.DenoiserMode p0);

	/// <summary>
	/// Step pointer, ColorSpace by value and three EgHandle pointers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ColorSpaceConversionStep* RenderGraphAddColorSpaceConversion(StellarRenderGraphUnman* p0, Stellar.ColorSpaceConversionStep* p1, Stellar.Step* p2, Stellar.ColorSpace p3, Stellar.EgHandle* p4, Stellar.EgHandle* p5, Stellar.EgHandle* p6);

	/// <summary>
	/// Returns a UniqueId by value. RenderGraphCreate takes one by pointer, so it has to be stored
	/// in a local first.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern Stellar.UniqueId NewRenderGraphId();

	/// <summary>
	/// LightPath.Common is passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.LightPath* LightPathCreate(Stellar.LightPath* p0, Stellar.LightPath.Common p1);

	/// <summary>
	/// Takes a UniqueId pointer, such as the address of a local holding the result of
	/// NewRenderGraphId.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.RenderGraph* RenderGraphCreate(Stellar.RenderGraph* p0, Stellar.UniqueId* p1);

	/// <summary>
	/// BufferType is passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.BufferSource* RenderGraphAddBufferSource(Stellar.RenderGraph* p0, Stellar.BufferSource* p1, Stellar.BufferType p2);

	/// <summary>
	/// Step pointer and BandingReductionMode by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.BufferSink* RenderGraphAddBufferSink(Stellar.RenderGraph* p0, Stellar.BufferSink* p1, Stellar.Step* p2, Stellar.BandingReductionMode p3);

	/// <summary>
	/// DistanceSource overload with a one-byte bool.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DistanceSource* RenderGraphAddSource(Stellar.RenderGraph* p0, Stellar.DistanceSource* p1, Stellar.DistanceMode p2, Stellar.RenderTechnique p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	/// <summary>
	/// ImageSource overload taking a LightPath pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ImageSource* RenderGraphAddSource(Stellar.RenderGraph* p0, Stellar.ImageSource* p1, Stellar.RenderTechnique p2, Stellar.LightPath* p3);

	/// <summary>
	/// Step pointer and a float.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ExposureStep* RenderGraphAddExposure(Stellar.RenderGraph* p0, Stellar.ExposureStep* p1, Stellar.Step* p2, float p3);

	/// <summary>
	/// Mode and direction by value plus a float.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.GammaCorrectionStep* RenderGraphAddGammaCorrection(Stellar.RenderGraph* p0, Stellar.GammaCorrectionStep* p1, Stellar.Step* p2, Stellar.GammaMode p3, Stellar.GammaDirection p4, float p5);

	/// <summary>
	/// Overload with only the float value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.GammaCorrectionStep* RenderGraphAddGammaCorrection(Stellar.RenderGraph* p0, Stellar.GammaCorrectionStep* p1, Stellar.Step* p2, float p3);

	/// <summary>
	/// SrgbValue pointer followed by three floats.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.PhotographicTonemappingStep* RenderGraphAddPhotographicTonemapping(Stellar.RenderGraph* p0, Stellar.PhotographicTonemappingStep* p1, Stellar.Step* p2, Stellar.SrgbValue* p3, float p4, float p5, float p6);

	/// <summary>
	/// ConversionMode by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ConversionStep* RenderGraphAddConversion(Stellar.RenderGraph* p0, Stellar.ConversionStep* p1, Stellar.Step* p2, Stellar.ConversionMode p3);

	/// <summary>
	/// SwizzleMask is passed by value, so it is copied at the call.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.SwizzlingStep* RenderGraphAddSwizzling(Stellar.RenderGraph* p0, Stellar.SwizzlingStep* p1, Stellar.Step* p2, Stellar.SwizzleMask p3);

	/// <summary>
	/// Two signed ints.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ScaleStep* RenderGraphAddScale(Stellar.RenderGraph* p0, Stellar.ScaleStep* p1, Stellar.Step* p2, int p3, int p4);

	/// <summary>
	/// Two Step pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ReplaceAlphaStep* RenderGraphAddReplaceAlpha(Stellar.RenderGraph* p0, Stellar.ReplaceAlphaStep* p1, Stellar.Step* p2, Stellar.Step* p3);

	/// <summary>
	/// Three floats by value; the matching Vignetting setters adjust them one at a time.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.VignettingStep* RenderGraphAddVignetting(Stellar.RenderGraph* p0, Stellar.VignettingStep* p1, Stellar.Step* p2, float p3, float p4, float p5);

	/// <summary>
	/// Three floats by value; the Bloom setters adjust them one at a time.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ArtisticBloomStep* RenderGraphAddArtisticBloom(Stellar.RenderGraph* p0, Stellar.ArtisticBloomStep* p1, Stellar.Step* p2, float p3, float p4, float p5);

	/// <summary>
	/// Two Step pointers and a MathOp2 by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Math2Step* RenderGraphAddMath2(Stellar.RenderGraph* p0, Stellar.Math2Step* p1, Stellar.Step* p2, Stellar.Step* p3, Stellar.MathOp2 p4);

	/// <summary>
	/// Step pointer and an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.StraightAlphaStep* RenderGraphAddStraightAlpha(Stellar.RenderGraph* p0, Stellar.StraightAlphaStep* p1, Stellar.Step* p2, int p3);

	/// <summary>
	/// Two Step pointers and two ints.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.BlendStep* RenderGraphAddBlend(Stellar.RenderGraph* p0, Stellar.BlendStep* p1, Stellar.Step* p2, Stellar.Step* p3, int p4, int p5);

	/// <summary>
	/// Three Step pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MixStep* RenderGraphAddMix(Stellar.RenderGraph* p0, Stellar.MixStep* p1, Stellar.Step* p2, Stellar.Step* p3, Stellar.Step* p4);

	/// <summary>
	/// Three Step pointers, an EdgeDetectionAlgorithm, two floats and an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.OutlinesStep* RenderGraphAddOutlines(Stellar.RenderGraph* p0, Stellar.OutlinesStep* p1, Stellar.Step* p2, Stellar.Step* p3, Stellar.Step* p4, Stellar.EdgeDetectionAlgorithm p5, float p6, float p7, int p8);

	/// <summary>
	/// Seven arguments: the second Step pointer sits before an int and a float, and a third Step
	/// pointer comes last.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ToonStep* RenderGraphAddToon(Stellar.RenderGraph* p0, Stellar.ToonStep* p1, Stellar.Step* p2, Stellar.Step* p3, int p4, float p5, Stellar.Step* p6);

	/// <summary>
	/// No-argument RotationConstruct.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Rotation* RotationConstruct(Stellar.Rotation* p0);

	/// <summary>
	/// Returns DataValue.Kind by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DataValue.Kind DataValueGetKind(Stellar.DataValue* p0);

	/// <summary>
	/// One-byte bool result.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool MaterialGraphParamIsExposed(Stellar.MaterialGraphParam* p0);

	/// <summary>
	/// One-byte bool from comparing two iterators, such as one from AnnotationRangeBegin and one
	/// from AnnotationRangeEnd.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool AnnotationIteratorEquals(Stellar.MaterialGraphAnnotationIterator* p0, Stellar.MaterialGraphAnnotationIterator* p1);

	/// <summary>
	/// Writes a start iterator into a destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraphAnnotationIterator* AnnotationRangeBegin(Stellar.MaterialGraphAnnotationRange* p0, Stellar.MaterialGraphAnnotationIterator* p1);

	/// <summary>
	/// Writes the current annotation into a destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraphAnnotation* AnnotationIteratorGet(Stellar.MaterialGraphAnnotationIterator* p0, Stellar.MaterialGraphAnnotation* p1);

	/// <summary>
	/// Accepts Mesh pointers such as those from MeshConstruct or MeshFromId.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MeshDestroy(Stellar.Mesh* p0);

	/// <summary>
	/// Spectrum pointer and an Emission by value.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.PointLight* PointLightWithEmission(Stellar.PointLight* p0, Stellar.Spectrum* p1, Stellar.Emission p2);

	/// <summary>
	/// Same shape for SpotLight.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.SpotLight* SpotLightWithEmission(Stellar.SpotLight* p0, Stellar.Spectrum* p1, Stellar.Emission p2);

	/// <summary>
	/// TextureRef is passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Texture* SceneGetTexture(Stellar.Scene* p0, Stellar.Texture* p1, Stellar.TextureRef p2);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneSetUnitScale(Stellar.Scene* p0, float p1);

	/// <summary>
	/// Destination only.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraphAnnotations* MaterialGraphAnnotationsCreate(Stellar.MaterialGraphAnnotations* p0);

	/// <summary>
	/// Accepts the type MaterialGraphAnnotationsCreate returns.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGraphAnnotationsDestroy(Stellar.MaterialGraphAnnotations* p0);

	/// <summary>
	/// Mesh and Stellar.ih pointers into a Stellar.ii destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ii* SceneAddMesh(Stellar.Scene* p0, Stellar.ii* p1, Stellar.Mesh* p2, Stellar.ih* p3);

	/// <summary>
	/// Geometry is passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.AreaLight* SceneAddAreaLight(Stellar.Scene* p0, Stellar.AreaLight* p1, Stellar.Geometry p2);

	/// <summary>
	/// Stellar.ih pointer into a Stellar.iw destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.iw* SceneAddGroup(Stellar.Scene* p0, Stellar.iw* p1, Stellar.ih* p2);

	/// <summary>
	/// Stellar.ix pointer into an FjHandle destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.FjHandle* SceneAddInstance(Stellar.Scene* p0, Stellar.FjHandle* p1, Stellar.ix* p2);

	/// <summary>
	/// Two sbyte pointers and a Stellar.fe by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.JpHandle* SceneLoadTexture(Stellar.Scene* p0, Stellar.JpHandle* p1, sbyte* p2, sbyte* p3, Stellar.fe p4);

	/// <summary>
	/// One sbyte pointer and a Stellar.fe.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.jn* SceneLoadTextureFile(Stellar.Scene* p0, Stellar.jn* p1, sbyte* p2, Stellar.fe p3);

	/// <summary>
	/// Two sbyte pointers, a Stellar.fe and two signed ints.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.jm* SceneLoadTextureSized(Stellar.Scene* p0, Stellar.jm* p1, sbyte* p2, sbyte* p3, Stellar.fe p4, int p5, int p6);

	/// <summary>
	/// ulong count, so a negative int cast to it becomes enormous.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReserveAkk(StdLib.agz* p0, Stellar.data.akk* p1, ulong p2);

	/// <summary>
	/// Same pattern for Stellar.data.akm.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReserveAkm(StdLib.aha* p0, Stellar.data.akm* p1, ulong p2);

	/// <summary>
	/// Same pattern for akq.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReserveAkq(StdLib.ahc* p0, Stellar.data.akq* p1, ulong p2);

	/// <summary>
	/// Same pattern for aku.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReserveAku(StdLib.ahe* p0, Stellar.data.aku* p1, ulong p2);

	/// <summary>
	/// Same pattern for aky.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReserveAky(StdLib.ahg* p0, Stellar.data.aky* p1, ulong p2);

	/// <summary>
	/// Same pattern for ala.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReserveAla(StdLib.ahh* p0, Stellar.data.ala* p1, ulong p2);

	/// <summary>
	/// Same pattern for alc.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReserveAlc(StdLib.ahi* p0, Stellar.data.alc* p1, ulong p2);

	/// <summary>
	/// Two akm pointers after the StdLib container pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void AssignAkm(StdLib.ajg* p0, Stellar.data.akm* p1, Stellar.data.akm* p2);

	/// <summary>
	/// Same shape for aku.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void AssignAku(StdLib.ajk* p0, Stellar.data.aku* p1, Stellar.data.aku* p2);

	/// <summary>
	/// Same shape for aky.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void AssignAky(StdLib.ajm* p0, Stellar.data.aky* p1, Stellar.data.aky* p2);

	/// <summary>
	/// Same shape for ala.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void AssignAla(StdLib.ajn* p0, Stellar.data.ala* p1, Stellar.data.ala* p2);

	/// <summary>
	/// Destination-only akk overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.akk* ConstructAkk(Stellar.data.akk* p0);

	/// <summary>
	/// Two-pointer akk overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.akk* ConstructAkk(Stellar.data.akk* p0, Stellar.data.akk* p1);

	/// <summary>
	/// Destination-only akm.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.akm* ConstructAkm(Stellar.data.akm* p0);

	/// <summary>
	/// Destination-only akq.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.akq* ConstructAkq(Stellar.data.akq* p0);

	/// <summary>
	/// Two-pointer akq overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.akq* ConstructAkq(Stellar.data.akq* p0, Stellar.data.akq* p1);

	/// <summary>
	/// Destination-only aku.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.aku* ConstructAku(Stellar.data.aku* p0);

	/// <summary>
	/// Destination-only aky.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.aky* ConstructAky(Stellar.data.aky* p0);

	/// <summary>
	/// Destination-only ala.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.ala* ConstructAla(Stellar.data.ala* p0);

	/// <summary>
	/// Destination-only alc.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.alc* ConstructAlc(Stellar.data.alc* p0);

	/// <summary>
	/// Two-pointer alc overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.alc* ConstructAlc(Stellar.data.alc* p0, Stellar.data.alc* p1);

	/// <summary>
	/// Same parameter types as AssignAkm, so only the entry name differs.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void AppendAkm(StdLib.ajg* p0, Stellar.data.akm* p1, Stellar.data.akm* p2);

	/// <summary>
	/// Same parameter types as AssignAku.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void AppendAku(StdLib.ajk* p0, Stellar.data.aku* p1, Stellar.data.aku* p2);

	/// <summary>
	/// Same parameter types as AssignAky.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void AppendAky(StdLib.ajm* p0, Stellar.data.aky* p1, Stellar.data.aky* p2);

	/// <summary>
	/// Same parameter types as AssignAla.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void AppendAla(StdLib.ajn* p0, Stellar.data.ala* p1, Stellar.data.ala* p2);

	/// <summary>
	/// Same types as the two-pointer ConstructAkk.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.akk* MoveConstructAkk(Stellar.data.akk* p0, Stellar.data.akk* p1);

	/// <summary>
	/// Same types as the two-pointer ConstructAkq.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.akq* MoveConstructAkq(Stellar.data.akq* p0, Stellar.data.akq* p1);

	/// <summary>
	/// Same types as the two-pointer ConstructAlc.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.alc* MoveConstructAlc(Stellar.data.alc* p0, Stellar.data.alc* p1);

	/// <summary>
	/// Indices arrive through an int pointer with no count, so the native side takes the number of
	/// indices from the type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe stlrValueView stlrValueArrayElement(stlrType_t* p0, int* p1);

	/// <summary>
	/// Advances an iterator in place and returns a pointer of the same type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraphAnnotationIterator* AnnotationIteratorNext(Stellar.MaterialGraphAnnotationIterator* p0);

	/// <summary>
	/// Writes an end iterator into a destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraphAnnotationIterator* AnnotationRangeEnd(Stellar.MaterialGraphAnnotationRange* p0, Stellar.MaterialGraphAnnotationIterator* p1);

	/// <summary>
	/// Destination-only overload.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ReconstructionFilter* ReconstructionFilterCreate(Stellar.ReconstructionFilter* p0);

	/// <summary>
	/// Adds a float width.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ReconstructionFilter* ReconstructionFilterWithWidth(Stellar.ReconstructionFilter* p0, float p1);

	/// <summary>
	/// Writes into a Stellar.yy destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.yy* MaterialGraphViewGetNodes(Stellar.MaterialGraphView* p0, Stellar.yy* p1);

	/// <summary>
	/// One-byte bool.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetOption(Stellar.zc* p0, Stellar.zd* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	/// <summary>
	/// Stellar.fn is passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraphAnnotations* GetMaterialAnnotations(Stellar.fn p0);

	/// <summary>
	/// Signed int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetMaxSamples(Stellar.zc* p0, Stellar.zd* p1, int p2);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetExposure(Stellar.zc* p0, Stellar.zd* p1, float p2);

	/// <summary>
	/// Two signed ints.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetResolution(Stellar.zc* p0, Stellar.zd* p1, int p2, int p3);

	/// <summary>
	/// Two-float overload of SetClamping.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetClamping(Stellar.zc* p0, Stellar.zd* p1, float p2, float p3);

	/// <summary>
	/// Overload with a float and a ClampingMethod by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetClamping(Stellar.zc* p0, Stellar.zd* p1, float p2, Stellar.ClampingMethod p3);

	/// <summary>
	/// RenderTechnique by value and an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetTechniqueDepth(Stellar.zc* p0, Stellar.zd* p1, Stellar.RenderTechnique p2, int p3);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetSharpness(Stellar.zc* p0, Stellar.zd* p1, float p2);

	/// <summary>
	/// Same shape as SetTechniqueDepth.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetTechniqueSamples(Stellar.zc* p0, Stellar.zd* p1, Stellar.RenderTechnique p2, int p3);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetThreshold(Stellar.zc* p0, Stellar.zd* p1, float p2);

	/// <summary>
	/// Three floats.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetBackgroundColor(Stellar.zc* p0, Stellar.zd* p1, float p2, float p3, float p4);

	/// <summary>
	/// int and float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetLevelBias(Stellar.zc* p0, Stellar.zd* p1, int p2, float p3);

	/// <summary>
	/// UnitSpectrum and Emission are both passed by pointer here, unlike the by-value Emission in
	/// PointLightWithEmission.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetParameter(Stellar.ip* p0, ulong p1, Stellar.UnitSpectrum* p2, Stellar.Emission* p3);

	/// <summary>
	/// One-byte bool, two ints and a float.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetAdaptiveSampling(Stellar.zc* p0, Stellar.zd* p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3, int p4, float p5);

	/// <summary>
	/// Spectrum and Emission pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetEmission(Stellar.ig* p0, Stellar.Spectrum* p1, Stellar.Emission* p2);

	/// <summary>
	/// Stellar.fn by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraphView* MaterialGraphViewCreate(Stellar.MaterialGraphView* p0, Stellar.fn p1);

	/// <summary>
	/// Signed int seed.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetSeed(Stellar.zc* p0, Stellar.zd* p1, int p2);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetScale(Stellar.zc* p0, Stellar.zd* p1, float p2);

	/// <summary>
	/// sbyte name and a float.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetNamedValue(Stellar.ig* p0, sbyte* p1, float p2);

	/// <summary>
	/// One-byte bool.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetCastsShadows(Stellar.ig* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	/// <summary>
	/// Two floats by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetAngles(Stellar.ig* p0, float p1, float p2);

	/// <summary>
	/// ReconstructionFilter pointer overload.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetReconstructionFilter(Stellar.zc* p0, Stellar.zd* p1, Stellar.ReconstructionFilter* p2);

	/// <summary>
	/// Two-float overload, for callers that skip building a filter object.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetReconstructionFilter(Stellar.zc* p0, Stellar.zd* p1, float p2, float p3);

	/// <summary>
	/// Float and int by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetConvergence(Stellar.zc* p0, Stellar.zd* p1, float p2, int p3);

	/// <summary>
	/// SrgbValue pointer and a float.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetAmbientColor(Stellar.zc* p0, Stellar.zd* p1, Stellar.SrgbValue* p2, float p3);

	/// <summary>
	/// LightDistribution by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetLightDistribution(Stellar.ig* p0, Stellar.LightDistribution p1);

	/// <summary>
	/// Signed int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetMaxBounces(Stellar.zc* p0, Stellar.zd* p1, int p2);

	/// <summary>
	/// Destination only.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraphSubstitutions* MaterialGraphSubstitutionsCreate(Stellar.MaterialGraphSubstitutions* p0);

	/// <summary>
	/// Accepts the type MaterialGraphSubstitutionsCreate returns.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MaterialGraphSubstitutionsDestroy(Stellar.MaterialGraphSubstitutions* p0);

	/// <summary>
	/// Destination, source and a ulong byte count. It has the same parameter types as memmove but
	/// returns nothing.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MemoryCopy(void* p0, void* p1, ulong p2);

	/// <summary>
	/// Destination-only scene construction.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Scene* SceneCreate(Stellar.Scene* p0);

	/// <summary>
	/// Accepts Scene pointers from SceneCreate.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneDestroy(Stellar.Scene* p0);

	/// <summary>
	/// Destination light pointer after the scene.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.PointLight* SceneAddPointLight(Stellar.Scene* p0, Stellar.PointLight* p1);

	/// <summary>
	/// Same shape for DirectionalLight.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DirectionalLight* SceneAddDirectionalLight(Stellar.Scene* p0, Stellar.DirectionalLight* p1);

	/// <summary>
	/// Same shape for SpotLight.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.SpotLight* SceneAddSpotLight(Stellar.Scene* p0, Stellar.SpotLight* p1);

	/// <summary>
	/// Same shape for GradientLight.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.GradientLight* SceneAddGradientLight(Stellar.Scene* p0, Stellar.GradientLight* p1);

	/// <summary>
	/// Same shape for LocalHDRILight.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.LocalHDRILight* SceneAddLocalHdriLight(Stellar.Scene* p0, Stellar.LocalHDRILight* p1);

	/// <summary>
	/// Same shape for ArtisticSkyLight.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ArtisticSkyLight* SceneAddArtisticSkyLight(Stellar.Scene* p0, Stellar.ArtisticSkyLight* p1);

	/// <summary>
	/// Same shape for Ground.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Ground* SceneAddGround(Stellar.Scene* p0, Stellar.Ground* p1);

	/// <summary>
	/// PBRMaterial.Version is passed by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.PBRMaterial* SceneAddPbrMaterial(Stellar.Scene* p0, Stellar.PBRMaterial* p1, Stellar.PBRMaterial.Version p2);

	/// <summary>
	/// MaterialType overload of SceneAddMaterial.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.TextureHandle* SceneAddMaterial(Stellar.Scene* p0, Stellar.TextureHandle* p1, Stellar.MaterialType p2);

	/// <summary>
	/// Graph overload, taking a MaterialGraph and an annotations pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.TextureHandle* SceneAddMaterial(Stellar.Scene* p0, Stellar.TextureHandle* p1, Stellar.MaterialGraph* p2, Stellar.MaterialGraphAnnotations* p3);

	/// <summary>
	/// sbyte path with no length, plus two handling modes by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.AcbHandle* SceneLoadAxfMaterial(Stellar.Scene* p0, Stellar.AcbHandle* p1, sbyte* p2, Stellar.AxFTextureHandling p3, Stellar.AxFMaterialHandling p4);

	/// <summary>
	/// Destination camera pointer after the scene.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ThinLensCamera* SceneAddThinLensCamera(Stellar.Scene* p0, Stellar.ThinLensCamera* p1);

	/// <summary>
	/// Same shape for TelecentricCamera.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.TelecentricCamera* SceneAddTelecentricCamera(Stellar.Scene* p0, Stellar.TelecentricCamera* p1);

	/// <summary>
	/// Same shape for LatlongCamera.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.LatlongCamera* SceneAddLatlongCamera(Stellar.Scene* p0, Stellar.LatlongCamera* p1);

	/// <summary>
	/// CutPlane pointer plus a CutPlaneID by value, written into a CutPlaneID destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.CutPlaneID* SceneAddCutPlane(Stellar.Scene* p0, Stellar.CutPlaneID* p1, Stellar.CutPlane* p2, Stellar.CutPlaneID p3);

	/// <summary>
	/// CutPlaneID by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneRemoveCutPlane(Stellar.Scene* p0, Stellar.CutPlaneID p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SceneSetTime(Stellar.Scene* p0, float p1);

	/// <summary>
	/// Returns NodeKind by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.NodeKind NodeGetKind(Stellar.Node* p0);

	/// <summary>
	/// Returns DataType by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DataType NodeGetDataType(Stellar.Node* p0);

	/// <summary>
	/// Writes into a DataValue destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DataValue* NodeGetValue(Stellar.Node* p0, Stellar.DataValue* p1);

	/// <summary>
	/// Writes into a MaterialGraphParam destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraphParam* NodeGetParam(Stellar.Node* p0, Stellar.MaterialGraphParam* p1);

	/// <summary>
	/// Returns an sbyte pointer owned by the native side; copy it before the node goes away.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* NodeGetName(Stellar.Node* p0);

	/// <summary>
	/// sbyte pointer with no length.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.aaf* IdentifierCreate(Stellar.aaf* p0, sbyte* p1);

	/// <summary>
	/// Node, graph and substitutions pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void NodeSubstitute(Stellar.Node* p0, Stellar.MaterialGraph* p1, Stellar.MaterialGraphSubstitutions* p2);

	/// <summary>
	/// Returns a UniqueId by value; takes no pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern Stellar.UniqueId NewSceneId();

	/// <summary>
	/// sbyte pointer, two ints and a Rotation pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.pd* ImageMapCreate(Stellar.pd* p0, sbyte* p1, int p2, int p3, Stellar.Rotation* p4);

	/// <summary>
	/// Node and sbyte key into a range destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.MaterialGraphAnnotationRange* AnnotationsFind(Stellar.MaterialGraphAnnotations* p0, Stellar.MaterialGraphAnnotationRange* p1, Stellar.Node* p2, sbyte* p3);

	/// <summary>
	/// Same inputs as AnnotationsFind, written into a Stellar.agp destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.agp* AnnotationsFindValue(Stellar.MaterialGraphAnnotations* p0, Stellar.agp* p1, Stellar.Node* p2, sbyte* p3);

	/// <summary>
	/// Device and BufferFormat by value, three ints and a one-byte bool.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ia* BufferHandleCreate(Stellar.ia* p0, Stellar.Device p1, int p2, int p3, int p4, Stellar.BufferFormat p5, [MarshalAs(UnmanagedType.U1)] bool p6);

	/// <summary>
	/// Destination only; BufferReadLockDestroy accepts the result type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.BufferReadLock* BufferReadLockCreate(Stellar.BufferReadLock* p0);

	/// <summary>
	/// Lock and unlock take the same unmanaged buffer type and should be paired on the same
	/// pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SharedBufferLock(StellarSharedBufferUnman* p0);

	/// <summary>
	/// Counterpart of SharedBufferLock.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SharedBufferUnlock(StellarSharedBufferUnman* p0);

	/// <summary>
	/// Device by value and a Texture pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ia* BufferHandleFromTexture(Stellar.ia* p0, Stellar.Device p1, Stellar.Texture* p2);

	/// <summary>
	/// Destination only.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.SharedBuffer* SharedBufferCreate(Stellar.SharedBuffer* p0);

	/// <summary>
	/// Two SharedBuffer pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.SharedBuffer* SharedBufferCopy(Stellar.SharedBuffer* p0, Stellar.SharedBuffer* p1);

	/// <summary>
	/// Returns an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int SharedBufferGetWidth(Stellar.SharedBuffer* p0);

	/// <summary>
	/// Returns an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int SharedBufferGetHeight(Stellar.SharedBuffer* p0);

	/// <summary>
	/// Returns an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int SharedBufferGetLayerCount(Stellar.SharedBuffer* p0);

	/// <summary>
	/// Returns BufferFormat by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.BufferFormat SharedBufferGetFormat(Stellar.SharedBuffer* p0);

	/// <summary>
	/// sbyte pointer with no length.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SharedBufferSetName(Stellar.SharedBuffer* p0, sbyte* p1);

	/// <summary>
	/// Writes into a Stellar.avv destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.avv* SharedBufferMap(Stellar.SharedBuffer* p0, Stellar.avv* p1);

	/// <summary>
	/// BufferFormat by value and an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.avu* BufferDescriptionCreate(Stellar.avu* p0, Stellar.BufferFormat p1, int p2);

	/// <summary>
	/// Untyped data pointer, three signed ints and a BufferFormat. Nothing in the signature carries
	/// the byte length of the data.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.avs* BufferViewCreate(Stellar.avs* p0, void* p1, int p2, int p3, int p4, Stellar.BufferFormat p5);

	/// <summary>
	/// Two ulong arguments after the SharedBuffer, with an ErrorHandle written into the
	/// destination.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ErrorHandle* DirectX11ImageWrite(Stellar.DirectX11Image* p0, Stellar.ErrorHandle* p1, Stellar.SharedBuffer* p2, ulong p3, ulong p4);

	/// <summary>
	/// Two DirectX11Image pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DirectX11Image* DirectX11ImageCopyConstruct(Stellar.DirectX11Image* p0, Stellar.DirectX11Image* p1);

	/// <summary>
	/// Same types as DirectX11ImageCopyConstruct.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.DirectX11Image* DirectX11ImageMoveConstruct(Stellar.DirectX11Image* p0, Stellar.DirectX11Image* p1);

	/// <summary>
	/// Shared RenderGraphImpl and StepIndex shape.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ExposureStep* ExposureStepCreate(Stellar.ExposureStep* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Same shape for ArtisticBloomStep.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ArtisticBloomStep* ArtisticBloomStepCreate(Stellar.ArtisticBloomStep* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Same shape for GammaCorrectionStep.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.GammaCorrectionStep* GammaCorrectionStepCreate(Stellar.GammaCorrectionStep* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Same shape for PhotographicTonemappingStep.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.PhotographicTonemappingStep* PhotographicTonemappingStepCreate(Stellar.PhotographicTonemappingStep* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Same shape for VignettingStep.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.VignettingStep* VignettingStepCreate(Stellar.VignettingStep* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Same shape for Math2Step.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Math2Step* Math2StepCreate(Stellar.Math2Step* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Same shape for ToonStep.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ToonStep* ToonStepCreate(Stellar.ToonStep* p0, Stellar.RenderGraphImpl* p1, Stellar.StepIndex p2);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void BloomSetIntensity(Stellar.ArtisticBloomStep* p0, float p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void BloomSetRadius(Stellar.ArtisticBloomStep* p0, float p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void BloomSetThreshold(Stellar.ArtisticBloomStep* p0, float p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void VignettingSetStrength(Stellar.VignettingStep* p0, float p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void VignettingSetRadius(Stellar.VignettingStep* p0, float p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void VignettingSetSoftness(Stellar.VignettingStep* p0, float p1);

	/// <summary>
	/// ColorSpace by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ColorSpaceConversionSetColorSpace(Stellar.ColorSpaceConversionStep* p0, Stellar.ColorSpace p1);

	/// <summary>
	/// MathOp2 by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void Math2SetOperation(Stellar.Math2Step* p0, Stellar.MathOp2 p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ExposureSetValue(Stellar.ExposureStep* p0, float p1);

	/// <summary>
	/// SrgbValue pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void TonemappingSetWhitePoint(Stellar.PhotographicTonemappingStep* p0, Stellar.SrgbValue* p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void TonemappingSetBurn(Stellar.PhotographicTonemappingStep* p0, float p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void TonemappingSetContrast(Stellar.PhotographicTonemappingStep* p0, float p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void TonemappingSetSaturation(Stellar.PhotographicTonemappingStep* p0, float p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void GammaSetValue(Stellar.GammaCorrectionStep* p0, float p1);

	/// <summary>
	/// Signed int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ToonSetLevels(Stellar.ToonStep* p0, int p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ToonSetThreshold(Stellar.ToonStep* p0, float p1);

	/// <summary>
	/// StepType by value; returns an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int GetStepInputCount(Stellar.StepType p0);

	/// <summary>
	/// Stellar.ev by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MeshSetVertices(Stellar.Mesh* p0, Stellar.ev p1);

	/// <summary>
	/// Stellar.ee by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MeshSetNormals(Stellar.Mesh* p0, Stellar.ee p1);

	/// <summary>
	/// Same parameter type as MeshSetNormals.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MeshSetUVs(Stellar.Mesh* p0, Stellar.ee p1);

	/// <summary>
	/// Six arguments after the destination, alternating Stellar.ev and Stellar.ee by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Mesh* MeshConstruct(Stellar.Mesh* p0, Stellar.ev p1, Stellar.ee p2, Stellar.ee p3, Stellar.ee p4, Stellar.ev p5, Stellar.ev p6);

	/// <summary>
	/// Three ints and a Storage pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MeshReserve(Stellar.Mesh* p0, int p1, int p2, int p3, Stellar.Storage* p4);

	/// <summary>
	/// Stellar.ee and an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MeshSetChannel(Stellar.Mesh* p0, Stellar.ee p1, int p2);

	/// <summary>
	/// Two-pointer MeshConstruct overload.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Mesh* MeshConstruct(Stellar.Mesh* p0, Stellar.Mesh* p1);

	/// <summary>
	/// Same types as the two-pointer MeshConstruct.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Mesh* MeshMoveConstruct(Stellar.Mesh* p0, Stellar.Mesh* p1);

	/// <summary>
	/// Only the mesh pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void MeshComputeNormals(Stellar.Mesh* p0);

	/// <summary>
	/// One-byte bool result.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool MeshIsValid(Stellar.Mesh* p0);

	/// <summary>
	/// Stellar.ew by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.ks* KsCreate(Stellar.ks* p0, Stellar.ew p1);

	/// <summary>
	/// Stellar.ih pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetParent(Stellar.ig* p0, Stellar.ih* p1);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetOption(Stellar.ig* p0, float p1);

	/// <summary>
	/// int index on a Stellar.ig.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.data.keyframe.Transformation* GetKeyframe(Stellar.ig* p0, int p1);

	/// <summary>
	/// Five-pointer overload with Scaling and a second Position.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ComposeTransform(Stellar.data.keyframe.Transformation* p0, Stellar.Position* p1, Stellar.Rotation* p2, Stellar.Scaling* p3, Stellar.Position* p4);

	/// <summary>
	/// Stellar.awd pointer and a DecalLocation by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void AddDecal(Stellar.ig* p0, Stellar.awd* p1, Stellar.DecalLocation p2);

	/// <summary>
	/// Two floats.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetRange(Stellar.ig* p0, float p1, float p2);

	/// <summary>
	/// Stellar.ew by value; returns a float.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern float GetDefaultValue(Stellar.ew p0);

	/// <summary>
	/// Single Stellar.ih pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetTransform(Stellar.ig* p0, Stellar.ih* p1);

	/// <summary>
	/// Same shape as AddDecal.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RemoveDecal(Stellar.ig* p0, Stellar.awd* p1, Stellar.DecalLocation p2);

	/// <summary>
	/// Stellar.ks by value; KsCreate builds that type.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetFlags(Stellar.ig* p0, Stellar.ks p1);

	/// <summary>
	/// ProceduralUVMode by value and a float pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetProceduralUv(Stellar.ig* p0, Stellar.ProceduralUVMode p1, float* p2);

	/// <summary>
	/// Float by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetOpacity(Stellar.ig* p0, float p1);

	/// <summary>
	/// Signed int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetLayer(Stellar.ig* p0, int p1);

	/// <summary>
	/// Stellar.ew by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Mesh* MeshFromId(Stellar.Mesh* p0, Stellar.ew p1);

	/// <summary>
	/// Returns an int width.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int TextureGetWidth(Stellar.Texture* p0);

	/// <summary>
	/// Returns an int height.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int TextureGetHeight(Stellar.Texture* p0);

	/// <summary>
	/// Returns TextureType by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.TextureType TextureGetType(Stellar.Texture* p0);

	/// <summary>
	/// Returns TextureFormat by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.TextureFormat TextureGetFormat(Stellar.Texture* p0);

	/// <summary>
	/// Stellar.el by value and an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void TextureSetData(Stellar.Texture* p0, Stellar.el p1, int p2);

	/// <summary>
	/// Stellar.ee overload.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void TextureSetData(Stellar.Texture* p0, Stellar.ee p1, int p2);

	/// <summary>
	/// Returns an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int TextureGetChannelCount(Stellar.Texture* p0);

	/// <summary>
	/// Two ints, a TextureFormat and a Stellar.el.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Texture* TextureConstruct(Stellar.Texture* p0, int p1, int p2, Stellar.TextureFormat p3, Stellar.el p4);

	/// <summary>
	/// Same as the previous overload but with a Stellar.ee.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Texture* TextureConstruct(Stellar.Texture* p0, int p1, int p2, Stellar.TextureFormat p3, Stellar.ee p4);

	/// <summary>
	/// Same arguments as the Stellar.el TextureConstruct.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void TextureResize(Stellar.Texture* p0, int p1, int p2, Stellar.TextureFormat p3, Stellar.el p4);

	/// <summary>
	/// Two signed ints; returns an sbyte pointer whose valid byte count depends on the texture's
	/// format.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* TextureGetPixel(Stellar.Texture* p0, int p1, int p2);

	/// <summary>
	/// TextureType by value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void TextureSetType(Stellar.Texture* p0, Stellar.TextureType p1);

	/// <summary>
	/// Two Texture pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Texture* TextureAssign(Stellar.Texture* p0, Stellar.Texture* p1);

	/// <summary>
	/// Same types as TextureAssign.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Stellar.Texture* TextureMoveAssign(Stellar.Texture* p0, Stellar.Texture* p1);

	/// <summary>
	/// Two ints by value.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarInt2Unman* Int2Construct(StellarInt2Unman* p0, int p1, int p2);

	/// <summary>
	/// Two floats.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarFloat2Unman* Float2Construct(StellarFloat2Unman* p0, float p1, float p2);

	/// <summary>
	/// Three floats.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarFloat3Unman* Float3Construct(StellarFloat3Unman* p0, float p1, float p2, float p3);

	/// <summary>
	/// Four floats.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarFloat4Unman* Float4Construct(StellarFloat4Unman* p0, float p1, float p2, float p3, float p4);

	/// <summary>
	/// Single-float overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarFloatParamUnman* FloatParamConstruct(StellarFloatParamUnman* p0, float p1);

	/// <summary>
	/// FloatSampler pointer overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarFloatParamUnman* FloatParamConstruct(StellarFloatParamUnman* p0, Stellar.FloatSampler* p1);

	/// <summary>
	/// TextureRef and two Wrapmodes by value and an EhHandle pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarFloatSamplerUnman* FloatSamplerConstruct(StellarFloatSamplerUnman* p0, Stellar.TextureRef p1, Stellar.Wrapmode p2, Stellar.Wrapmode p3, Stellar.EhHandle* p4);

	/// <summary>
	/// Scene and Texture pointer overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarFloatSamplerUnman* FloatSamplerConstruct(StellarFloatSamplerUnman* p0, Stellar.Scene* p1, Stellar.Texture* p2);

	/// <summary>
	/// Three floats.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarSpectrumUnman* SpectrumConstruct(StellarSpectrumUnman* p0, float p1, float p2, float p3);

	/// <summary>
	/// Three-float overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarSpectrumParamUnman* SpectrumParamConstruct(StellarSpectrumParamUnman* p0, float p1, float p2, float p3);

	/// <summary>
	/// SpectrumSampler pointer overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarSpectrumParamUnman* SpectrumParamConstruct(StellarSpectrumParamUnman* p0, Stellar.SpectrumSampler* p1);

	/// <summary>
	/// TextureRef and Wrapmodes by value, an SrgbValue pointer and a float.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarSpectrumSamplerUnman* SpectrumSamplerConstruct(StellarSpectrumSamplerUnman* p0, Stellar.TextureRef p1, Stellar.Wrapmode p2, Stellar.Wrapmode p3, Stellar.SrgbValue* p4, float p5);

	/// <summary>
	/// Scene and Texture pointer overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarSpectrumSamplerUnman* SpectrumSamplerConstruct(StellarSpectrumSamplerUnman* p0, Stellar.Scene* p1, Stellar.Texture* p2);

	/// <summary>
	/// FloatSampler pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void FloatParamSetSampler(StellarFloatParamUnman* p0, Stellar.FloatSampler* p1);

	/// <summary>
	/// Three EgHandle pointers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void FloatParamSetTransform(StellarFloatParamUnman* p0, Stellar.EgHandle* p1, Stellar.EgHandle* p2, Stellar.EgHandle* p3);

	/// <summary>
	/// Scene and Texture overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarNormalSamplerUnman* NormalSamplerConstruct(StellarNormalSamplerUnman* p0, Stellar.Scene* p1, Stellar.Texture* p2);

	/// <summary>
	/// Destination-only overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarNormalSamplerUnman* NormalSamplerConstruct(StellarNormalSamplerUnman* p0);

	/// <summary>
	/// Three-float overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarNormalSamplerUnman* NormalSamplerConstruct(StellarNormalSamplerUnman* p0, float p1, float p2, float p3);

	/// <summary>
	/// EgHandle pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void NormalSamplerSetStrength(StellarNormalSamplerUnman* p0, Stellar.EgHandle* p1);

	/// <summary>
	/// TextureRef by value.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarTextureRefUnman* TextureRefConstruct(StellarTextureRefUnman* p0, Stellar.TextureRef p1);

	/// <summary>
	/// Scene and Texture overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe StellarTextureRefUnman* TextureRefConstruct(StellarTextureRefUnman* p0, Stellar.Scene* p1, Stellar.Texture* p2);

	/// <summary>
	/// Spectrum pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SpectrumParamSetBase(StellarSpectrumParamUnman* p0, Stellar.Spectrum* p1);

	/// <summary>
	/// Spectrum pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SpectrumParamSetMinimum(StellarSpectrumParamUnman* p0, Stellar.Spectrum* p1);

	/// <summary>
	/// Spectrum pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SpectrumParamSetMaximum(StellarSpectrumParamUnman* p0, Stellar.Spectrum* p1);

	/// <summary>
	/// SpectrumSampler pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SpectrumParamSetSampler(StellarSpectrumParamUnman* p0, Stellar.SpectrumSampler* p1);

	/// <summary>
	/// Windows Sleep takes milliseconds as a uint. Sleep(0) gives up the rest of the time slice,
	/// and Sleep(1500) pauses the calling thread for about one and a half seconds.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	/// <summary>
	/// C abort ends the process at once, without running managed finally blocks.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	/// <summary>
	/// Takes an _EXCEPTION_POINTERS pointer and returns an int filter result.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	/// <summary>
	/// Returns a pointer to a pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void** __current_exception_context();

	/// <summary>
	/// C++ terminate ends the process and does not return.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	/// <summary>
	/// Returns a pointer to a pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void** __current_exception();
}
