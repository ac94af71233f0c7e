/*
 * Declares the native entry points the managed code calls: Windows kernel functions, C and C++
 * runtime helpers, CUDA runtime version and device queries, NvAPI GPU enumeration, and a set of
 * statics held at fixed addresses. The DllImport stubs other than EncodePointer and DecodePointer
 * use cdecl with last-error capture. The extern methods marked only MethodImplOptions.Unmanaged
 * bind to native code inside this module's own image. Every argument is a raw pointer or plain
 * value, so any buffer, string or struct passed in must stay valid, and pinned if managed, for the
 * whole call. Resources follow acquire/release pairs: LoadLibraryA with FreeLibrary, fopen with
 * fclose, @new with delete, NvAPI_Initialize with NvAPI_Unload.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps each of these statics at one unchanging address for the lifetime
	/// of the application domain, so native code may keep a raw pointer to it. Turning one into an
	/// instance field or a reference type would lose that guarantee.
	/// </summary>
	[FixedAddressValueType]
	internal static int fgb;

	/// <summary>
	/// fgd, fgf, fgn and fgp share the value type e.Progress. As statics they have one copy seen by
	/// every thread, so concurrent writers must arrange their own locking.
	/// </summary>
	[FixedAddressValueType]
	internal static e.Progress fgd;

	[FixedAddressValueType]
	internal static e.Progress fgf;

	[FixedAddressValueType]
	internal static int fgk;

	/// <summary>
	/// A C# bool occupies one byte in memory, so native code that reads fgm through a pointer sees
	/// the same size as a C++ bool.
	/// </summary>
	[FixedAddressValueType]
	internal static bool fgm;

	[FixedAddressValueType]
	internal static e.Progress fgn;

	[FixedAddressValueType]
	internal static e.Progress fgp;

	/// <summary>
	/// Each entry reached through this pointer is a function pointer that takes and returns
	/// nothing. If entries are stored through EncodePointer, each must be passed through
	/// DecodePointer before it is called, since an encoded value is not a callable address.
	/// </summary>
	[FixedAddressValueType]
	internal static delegate*<void>* __onexitend_app_domain;

	[FixedAddressValueType]
	internal static void* fir;

	[FixedAddressValueType]
	internal static int fis;

	/// <summary>
	/// This count is unsigned 64-bit, so it never goes negative. Subtracting 1 from zero wraps to
	/// 18446744073709551615 rather than failing.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// DecodePointer reverses EncodePointer only within the same process. The ReliabilityContract
	/// declares that the call succeeds and corrupts no state, so it may run inside constrained
	/// execution regions, where failure could not be handled. No CallingConvention is set, so the
	/// platform default applies.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public static extern void* DecodePointer(void* _Ptr);

	/// <summary>
	/// EncodePointer mixes the pointer with a per-process secret, so the result is not a usable
	/// address. An encoded null also comes back as a non-null value, so callers cannot test the
	/// encoded form against null.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public static extern void* EncodePointer(void* _Ptr);

	/// <summary>
	/// The DllImport stubs from here on follow one pattern. Cdecl makes the caller pop the
	/// arguments, SetLastError has the runtime save the thread's Win32 error after the call, and
	/// SuppressUnmanagedCodeSecurity drops the per-call security stack walk. iui has a second
	/// overload taking a float instead of a uint.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.cj* iui(std.cj* p0, uint p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.cw* iuj(std.cw* p0, std.cu* p1, int p2);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte iuk(std.cx* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern long iul(std.cu* p0, sbyte* p1, long p2);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.cu* ium(std.cu* p0);

	/// <summary>
	/// The two iun overloads are chosen by argument count; an int literal given as the second
	/// argument widens to long.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern long iun(std.ios_base* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern long iun(std.ios_base* p0, long p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int iuo(std.cu* p0, sbyte p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int iup(std.ios_base* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void iuq(std.cj* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.cu* iur(std.cx* p0);

	/// <summary>
	/// Every record filled by __std_exception_copy needs a matching __std_exception_destroy before
	/// its storage is reused or dropped.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __std_exception_destroy(__std_exception_data* p0);

	/// <summary>
	/// The first argument is the source record and the second the destination; swapping them
	/// overwrites the source.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	/// <summary>
	/// MarshalAs U1 sends the bool as one byte, matching a C++ bool. The default marshaling would
	/// pass a four-byte Win32 BOOL of the wrong width.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ius(std.cx* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.cj* iut(std.cj* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.cj* iuu(std.cx* p0);

	/// <summary>
	/// U1 on the return value makes the runtime read only the low byte. Read as a four-byte BOOL,
	/// stray upper bytes left by native code could turn false into true.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool iuv(std.ios_base* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.cx* iuw(std.cx* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* iux(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void iuy(std.cu* p0, int p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void iuz(std.cu* p0, int p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void iva(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ivb(std.cw* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* ivc(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* ivd(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* ive(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* ivf(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* ivg(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ivh(std.cu* p0, sbyte* p1, sbyte* p2);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ivh(std.cu* p0, sbyte* p1, sbyte* p2, sbyte* p3);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* ivi(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ivj(std.cu* p0, sbyte* p1, sbyte* p2, sbyte* p3);

	/// <summary>
	/// ivk takes no arguments and returns a one-byte bool under the same U1 rule.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool ivk();

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ivl(std.cx* p0);

	/// <summary>
	/// Without DllImport, MethodImplOptions.Unmanaged binds ivm to native code in this image rather
	/// than to a DLL export. PreserveSig keeps the signature exactly as written, with no
	/// HRESULT-to-exception rewriting. A second overload takes only the pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ivm(void* p0, ulong p1);

	/// <summary>
	/// FreeLibrary returns nonzero on success and zero on failure, with details from GetLastError.
	/// It drops one reference taken by LoadLibraryA, so each successful load needs exactly one
	/// free.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int FreeLibrary(HINSTANCE__* p0);

	/// <summary>
	/// LoadLibraryA takes a null-terminated ANSI path and returns null on failure. Loading a module
	/// that is already loaded raises its reference count and returns the same handle.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern HINSTANCE__* LoadLibraryA(sbyte* p0);

	/// <summary>
	/// __acrt_iob_func maps index 0, 1 and 2 to the C runtime's stdin, stdout and stderr; for
	/// example, 2 yields the stream to pass to fflush for stderr.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern _iobuf* __acrt_iob_func(uint p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ivn(sbyte* p0);

	/// <summary>
	/// memmove copies p2 bytes from p1 to p0, gives a correct result even when the ranges overlap,
	/// and returns p0. p2 counts bytes, not elements, so ten ints need 40.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* memmove(void* p0, void* p1, ulong p2);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ivo(sbyte* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ivp();

	/// <summary>
	/// _invalid_parameter_noinfo_noreturn hands control to the runtime's invalid-parameter handling
	/// and never returns, so code after a call to it does not run.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void delete(void* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* kbf(sbyte* p0, int p1);

	/// <summary>
	/// GetModuleFileNameA writes at most p2 characters and returns the length copied, not counting
	/// the terminator. A null module handle selects the current process's executable. A return
	/// equal to p2 means the path was cut short; for example, a 300-character path in a 260-byte
	/// buffer returns 260.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetModuleFileNameA(HINSTANCE__* p0, sbyte* p1, uint p2);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	/// <summary>
	/// __CxxQueryExceptionSize reports how large a buffer __CxxRegisterExceptionObject needs. Each
	/// registration should be undone by __CxxUnregisterExceptionObject using the same buffer.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxDetectRethrow(void* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void delete(void* p0, ulong p1);

	/// <summary>
	/// The @ prefix lets the C# keyword new serve as a member name. p0 is a byte count.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* @new(ulong p0);

	/// <summary>
	/// _CxxThrowException raises a native C++ exception built from object p0 and type description
	/// p1; control does not return to the caller normally.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	/// <summary>
	/// OutputDebugStringA takes a null-terminated ANSI string and sends it to an attached debugger.
	/// With no debugger listening, the text does not appear anywhere inside the process.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void OutputDebugStringA(sbyte* p0);

	/// <summary>
	/// srand fixes the sequence that rand produces: seeding twice with the same value replays the
	/// same numbers.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void srand(uint p0);

	/// <summary>
	/// QueryPerformanceCounter writes a 64-bit reading into the _LARGE_INTEGER and returns nonzero
	/// on success. The difference between two readings is in counter ticks, not milliseconds.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int QueryPerformanceCounter(_LARGE_INTEGER* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetCurrentProcessId();

	/// <summary>
	/// GetTickCount counts milliseconds since boot in 32 bits and wraps after 2^32 ms, about 49.7
	/// days. Taking later minus earlier in uint arithmetic still gives the right answer across one
	/// wrap: 5 - 4294967291 yields 10.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetTickCount();

	/// <summary>
	/// rand returns values from 0 to RAND_MAX, which is 32767 in the Microsoft C runtime. So rand()
	/// % 100 slightly favors low results: 0 to 67 each occur 328 times in 32768, and 68 to 99 occur
	/// 327 times.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int rand();

	/// <summary>
	/// ivq has a second overload that also takes a std.nothrow_t pointer, selected by argument
	/// count.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* ivq(ulong p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ivm(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint ivr(mi.@base.Atom32* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint ivs(mi.@base.Atom32* p0);

	/// <summary>
	/// _strdup copies a null-terminated string into newly allocated memory and returns null if
	/// allocation fails. The copy is released with free, not delete.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* _strdup(sbyte* p0);

	/// <summary>
	/// cudaGetDeviceCount reports through the returned cudaError, where zero means success. Check
	/// that result before trusting the count written to p0.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern cudaError cudaGetDeviceCount(int* p0);

	/// <summary>
	/// The runtime version written to p0 is encoded as 1000 * major + 10 * minor.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern cudaError cudaRuntimeGetVersion(int* p0);

	/// <summary>
	/// The driver version uses the same encoding, and 0 is written when no driver is installed. A
	/// driver value below the runtime value means the installed driver is older than the runtime
	/// expects.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern cudaError cudaDriverGetVersion(int* p0);

	/// <summary>
	/// Read GetLastError right after the failing call, because any later call on the thread can
	/// overwrite the value.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetLastError();

	/// <summary>
	/// The enumeration functions fill a caller-supplied handle array that must hold NvAPI's maximum
	/// count, and they write the number found into p1. NvAPI_Initialize must have succeeded before
	/// either is called.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern NvAPI_Status NvAPI_EnumLogicalGPUs(NvLogicalGpuHandle__** p0, uint* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern NvAPI_Status NvAPI_EnumPhysicalGPUs(NvPhysicalGpuHandle__** p0, uint* p1);

	/// <summary>
	/// NvAPI structures carry a version field that the caller sets before the call; if it is left
	/// unset, the call returns a version-mismatch status instead of filling the struct.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern NvAPI_Status NvAPI_GetDisplayDriverVersion(NvDisplayHandle__* p0, NV_DISPLAY_DRIVER_VERSION* p1);

	/// <summary>
	/// NvAPI_Initialize must succeed before any other NvAPI call; NvAPI_Unload releases the library
	/// afterwards, and later NvAPI calls then need a new initialize.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern NvAPI_Status NvAPI_Initialize();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern NvAPI_Status NvAPI_Unload();

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.cj* ivt(std.cj* p0, sbyte p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte ivu(std.cx* p0, sbyte p1);

	/// <summary>
	/// memchr scans the first p2 bytes of p0 for the byte value p1 converted to unsigned char,
	/// returning its address or null.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* memchr(void* p0, int p1, ulong p2);

	/// <summary>
	/// strstr returns a pointer into p0 at the first match of p1, or null when there is none.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* strstr(sbyte* p0, sbyte* p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int fflush(_iobuf* p0);

	/// <summary>
	/// clock returns processor ticks since process start, 1000 per second in the Microsoft C
	/// runtime, or -1 when the value is unavailable.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int clock();

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int fclose(_iobuf* p0);

	/// <summary>
	/// fopen returns null on failure; each non-null stream must be passed to fclose exactly once.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern _iobuf* fopen(sbyte* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* ivq(ulong p0, std.nothrow_t* p1);

	/// <summary>
	/// Each exception-pointer slot filled by __ExceptionPtrCopy needs one __ExceptionPtrDestroy to
	/// release its reference.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __ExceptionPtrDestroy(void* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __ExceptionPtrCopy(void* p0, void* p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.cj* iui(std.cj* p0, float p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int ivv(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool ivw(std.dc* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int ivx(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int ivy(std.cu* p0);

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool ivz(std.ios_base* p0);

	/// <summary>
	/// __RTDynamicCast returns null when a pointer cast fails; with the final argument nonzero, a
	/// failed cast throws instead of returning.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

	/// <summary>
	/// Sleep pauses the thread for p0 milliseconds; Sleep(0) only gives up the rest of the current
	/// time slice.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	/// <summary>
	/// LocalFree returns null on success and returns its argument on failure, so a non-null result
	/// signals an error.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* LocalFree(void* p0);

	/// <summary>
	/// FormatMessageA returns the number of characters written, not counting the terminator, and
	/// zero on failure. A buffer the system allocates on request is released with LocalFree.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint FormatMessageA(uint p0, void* p1, uint p2, uint p3, sbyte* p4, uint p5, sbyte** p6);

	/// <summary>
	/// exit runs registered exit handlers and flushes C streams before ending the process; abort
	/// skips both.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void exit(int p0);

	/// <summary>
	/// IsDebuggerPresent returns nonzero only when a user-mode debugger is attached to this
	/// process.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int IsDebuggerPresent();

	/// <summary>
	/// fgetc returns an int so that EOF (-1) stays distinct from a data byte 0xFF, which comes back
	/// as 255.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int fgetc(_iobuf* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* _getFiberPtrId();

	/// <summary>
	/// _cexit performs the C runtime's exit-time cleanup but leaves the process running.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	/// <summary>
	/// __security_init_cookie must run before any function guarded by the stack cookie is entered.
	/// If the cookie changed between that function's entry and its return, its check would fail.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	/// <summary>
	/// terminate calls the installed terminate handler, which by default aborts; it does not
	/// return.
	/// </summary>
	[DllImport("", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "")]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();
}
