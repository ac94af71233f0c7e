/*
 * Converts SimLab scene data reached through native calls into managed exchange types, and
 * supplies the native runtime helpers that this conversion relies on. Matrices and colors are read
 * one value at a time through extern accessors and narrowed to float by csg, csh and csi. Textures
 * are filtered by type in csm, checked against a still-free destination slot in csn and stored by
 * cso. Most other methods allocate, destroy or hand over pointers: the allocators split requests
 * at 4096 bytes between dqz and @new and cap each count so that size times element width never
 * overflows 64 bits. Module load and unload share static counters and flags: ecd increments cee,
 * ebz and eca decrement it and run eby at zero, and cgn counts users of a lock object that ecp
 * creates on demand.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using b;
using c;
using msclr.interop.details;
using SimLab;
using std;

internal partial class Module1
{
	/// <summary>
	/// Once-only flag for ebz. The first caller swaps it from 0 to 1 with Interlocked.Exchange, and
	/// every later caller reads 1 and skips the cleanup. ebj sets it back to 0, which re-arms that
	/// guard.
	/// </summary>
	[FixedAddressValueType]
	internal static int cdw;

	/// <summary>
	/// The four Progress fields are each put back to Progress.READY by their own reset method: cdy
	/// by ebm, cea by ebo, cei by ebl and cek by ebn.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress cdy;

	[FixedAddressValueType]
	internal static Progress cea;

	/// <summary>
	/// ebz performs its unload cleanup only while this is nonzero. ebi sets it to 0, so after ebi
	/// runs an unload event skips the cleanup entirely.
	/// </summary>
	[FixedAddressValueType]
	internal static int cef;

	/// <summary>
	/// ebk resets this to false.
	/// </summary>
	[FixedAddressValueType]
	internal static bool ceh;

	[FixedAddressValueType]
	internal static Progress cei;

	[FixedAddressValueType]
	internal static Progress cek;

	/// <summary>
	/// Right after _initatexit_app_domain this holds the same encoded value as
	/// __onexitbegin_app_domain, so the list starts empty, with its end equal to its begin.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value, or null. ecj turns a non-null value back into a boxed GCHandle, and eck
	/// sets it to null before passing the new object to ecl.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* cgm;

	/// <summary>
	/// Number of current lock users. ecp adds one, first resetting the count to 0 when it had to
	/// create the lock object. ecq removes one and calls ecn when the count reaches exactly 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int cgn;

	/// <summary>
	/// Capacity of the app-domain exit list in entries. It is 32 because the 256-byte block holds
	/// 32 function pointers of 8 bytes each.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Base of the app-domain exit list, stored after EncodePointer. It must pass through
	/// DecodePointer before the entries it points to can be read or written.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Reverses EncodePointer within the same process. The exit-list bases set up by _initatexit_m
	/// and _initatexit_app_domain are kept only in encoded form, so any code that walks those lists
	/// needs this first.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, EntryPoint = "DecodePointer", PreserveSig = true, SetLastError = false)]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* DecodePointer(void* _Ptr);

	/// <summary>
	/// Both exit-list initialisers pass their newly allocated 256-byte block through this, so the
	/// stored list bases are not plain addresses.
	/// </summary>
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, EntryPoint = "EncodePointer", PreserveSig = true, SetLastError = false)]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabDataMembersManager* ecz(CSimLabDataMembersManager* p0, CSimLabDataMembersManager* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eda(CSimLabDataMembersManager* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edb(CSimLabVREventResponseSystemsContainer* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponseChangeVariableData* cpt(CSimLabVREventResponseChangeVariableData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edc(CSimLabVREventResponseChangeVariableData* p0);

	/// <summary>
	/// cpj calls this on its newly allocated 8-byte block and uses the returned pointer as the new
	/// scene-start data object.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventSceneStartData* cpl(CSimLabVREventSceneStartData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edd(CSimLabVREventSceneStartData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventVariableConditionData* coz(CSimLabVREventVariableConditionData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ede(CSimLabVREventVariableConditionData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edf(CSimLabArchivable* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint edg(CSimLab3DPolygon* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponseApplySceneStateData* csa(CSimLabVREventResponseApplySceneStateData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edh(CSimLabVREventResponseApplySceneStateData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double edi(CSimLabTextureCoordinate* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double edj(CSimLabTextureCoordinate* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventSequenceEndedData* cot(CSimLabVREventSequenceEndedData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edk(CSimLabVREventSequenceEndedData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVerticiesTable* edl(CSimLabGeometry* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVerticiesNormalsTable* edm(CSimLabGeometry* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabPolygonsTable* edn(CSimLabGeometry* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponsePlaySoundData* cqf(CSimLabVREventResponsePlaySoundData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edo(CSimLabVREventResponsePlaySoundData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edp(CSimLabMaterial* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabBasicGeneralMaterial* edq(CSimLabMaterial* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabString* edr(CSimLabMaterial* p0, CSimLabString* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabBasicMaterial* eds(CSimLabMaterial* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponseStopSequenceData* cro(CSimLabVREventResponseStopSequenceData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edt(CSimLabVREventResponseStopSequenceData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponseChangeActionData* cof(CSimLabVREventResponseChangeActionData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edu(CSimLabVREventResponseChangeActionData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edv(CSimLabEntity* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool edw(CSimLabEntity* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabEntity* edx(CSimLabEntity* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabColor* edy(CSimLabColor* p0, CSimLabColor* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void edz(CSimLabColor* p0);

	/// <summary>
	/// csh reads eea, eeb and eec as the three color components, in that order. csi reads the same
	/// three and adds eed as the fourth.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double eea(CSimLabColor* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double eeb(CSimLabColor* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double eec(CSimLabColor* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double eed(CSimLabColor* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabGeometry* eee(CSimLab3DObject* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabMaterial* eef(CSimLab3DObject* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabTextureCoordinatesTable* eeg(CSimLab3DObject* p0);

	/// <summary>
	/// dtq fills an action slot by calling this with the destination slot as the first argument and
	/// the source action as the second.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabAction* eeh(CSimLabAction* p0, CSimLabAction* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eei(CSimLabAction* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabAction* eej(CSimLabAction* p0, CSimLabAction* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabID* eek(CSimLabID* p0, CSimLabID* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabID* eek(CSimLabID* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eel(CSimLabID* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabID* eem(CSimLabID* p0, CSimLabID* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabEntity* een(CSimLabID* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventLeaveData* cph(CSimLabVREventLeaveData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eeo(CSimLabVREventLeaveData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventEnterData* cnv(CSimLabVREventEnterData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eep(CSimLabVREventEnterData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eeq(CSimLabDocument* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int eer(CSimLabDocument* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ees(CSimLabDocument* p0, CSimLabSceneNode** p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eet(CSimLabVREventResponseData* p0);

	/// <summary>
	/// cls, cmh and cmk each cast their action pointer to CSimLabReferenced and call this on it.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eeu(CSimLabReferenced* p0);

	/// <summary>
	/// csz calls this once for each non-null pointer it copies into a holder. A null copy makes no
	/// call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eev(CSimLabReferenced* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eew(CSimLabReferenced* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ulong eex(CSimLabReferenced* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabDocument* eey(CSimLabString* p0, CSimLabString* p1, float p2, CSimLabString* p3);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabMatrix* eez(CSimLabTransform* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponseChangeSystemStateData* cru(CSimLabVREventResponseChangeSystemStateData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void efa(CSimLabVREventResponseChangeSystemStateData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLab3DVertex* efb(CSimLabCamera* p0, CSimLab3DVertex* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLab3DVertex* efc(CSimLabCamera* p0, CSimLab3DVertex* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLab3DVertex* efd(CSimLabCamera* p0, CSimLab3DVertex* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern enumCameraType efe(CSimLabCamera* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabRect* eff(CSimLabCamera* p0, CSimLabRect* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double efg(CSimLabCamera* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double efh(CSimLabCamera* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREntity* efi(CSimLabVREntity* p0, CSimLabVREntity* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void efj(CSimLabVREntity* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void efk(CSimLabVREventData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabTexture* efl(CSimLabCommonBasicMaterial* p0, enumTextureType p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void efm(CSimLabActionPlaySequence* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabString* efn(CSimLabTexture* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double efo(CSimLabTexture* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double efp(CSimLabTexture* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool efq(CSimLabString* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void efr(CSimLabVREmitter* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void efs(CSimLabVREventResponseSystem* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponseMessageBoxData* cri(CSimLabVREventResponseMessageBoxData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eft(CSimLabVREventResponseMessageBoxData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponseUnglowObjectData* cqy(CSimLabVREventResponseUnglowObjectData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void efu(CSimLabVREventResponseUnglowObjectData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponseGlowObjectData* cqs(CSimLabVREventResponseGlowObjectData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void efv(CSimLabVREventResponseGlowObjectData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void efw(CSimLabLight* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabUUID* efx(CSimLabUUID* p0, CSimLabUUID* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabUUID* efy(CSimLabUUID* p0, CSimLabUUID* p1);

	/// <summary>
	/// Called on each UUID-typed value being destroyed: by duu through dvb before their optional
	/// free, by dvd through dvk, and by the container helpers dry, dse, dsm, dsq, dsw, dta and dte.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void efz(CSimLabUUID* p0);

	/// <summary>
	/// dzk fills a string slot through this two-pointer overload, passing the destination slot and
	/// the source string.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabString* ega(CSimLabString* p0, CSimLabString* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabString* ega(CSimLabString* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabString* ega(CSimLabString* p0, char* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabString* ega(CSimLabString* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabString* egb(CSimLabString* p0, CSimLabString* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* egc(CSimLabString* p0);

	/// <summary>
	/// dvc and dti call this on strings. dvc then frees the 64-byte block, but only when bit 0 of
	/// its flags is set.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void egd(CSimLabString* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponseChangeGrabableStateData* cqm(CSimLabVREventResponseChangeGrabableStateData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ege(CSimLabVREventResponseChangeGrabableStateData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabMatrix* egf(CSimLabMatrix* p0, CSimLabMatrix* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void egg(CSimLabMatrix* p0);

	/// <summary>
	/// csg reads all twelve affine entries through this. It passes (row, column) and dereferences
	/// the returned pointer at once, so the pointer is never kept.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double* egh(CSimLabMatrix* p0, int p1, int p2);

	/// <summary>
	/// cqh reaches this by casting a sound-file pointer to the media-file type and passing it
	/// unchanged.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void egi(CSimLabReferencedMediaFile* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void egj(CSimLabReferencedMediaFile* p0, CSimLabString* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabString* egk(CSimLabReferencedMediaFile* p0, CSimLabString* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventSceneStateAppliedData* con(CSimLabVREventSceneStateAppliedData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void egl(CSimLabVREventSceneStateAppliedData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponsePlaySequenceData* cqb(CSimLabVREventResponsePlaySequenceData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void egm(CSimLabVREventResponsePlaySequenceData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void egn(CSimLabVREventResponse* p0, CSimLabVREventResponseData* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponseData* ego(CSimLabVREventResponse* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabVREventResponse* cmp(CSimLabVREventResponse* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void egp(CSimLabVREventResponse* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabReferencedSoundFile* egq(CSimLabReferencedSoundFile* p0, CSimLabReferencedSoundFile* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void egr(CSimLabDocumentsContainer* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabDocumentsContainer* egs();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLabTransform* egt(CSimLabSceneNode* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int egu(CSimLabSceneNode* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void egv(CSimLabSceneNode* p0, CSimLabSceneNode** p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double egw(CSimLabRect* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double egx(CSimLabRect* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSimLab3DVertex* egy(CSimLab3DVertex* p0, CSimLab3DVertex* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double egz(CSimLab3DVertex* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double eha(CSimLab3DVertex* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double ehb(CSimLab3DVertex* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ehc(CSimLab3DVertex* p0);

	/// <summary>
	/// csx stores the pointer returned here straight into its holder, overwriting whatever was
	/// there.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* ehd(ulong p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxDetectRethrow(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

	/// <summary>
	/// cid forwards its exception_ptr to this. The copy case in cie uses __ExceptionPtrCopy
	/// instead.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __ExceptionPtrDestroy(void* p0);

	/// <summary>
	/// Each caller passes the size it allocated: 8 in cpj, 24 in duu through dvb, 64 in dvc, and
	/// 56, 64, 80 or 96 for single container nodes in dhm through dkf.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0, ulong p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ehe(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ehf(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetEnvironmentVariableW(char* p0, char* p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __ExceptionPtrCopy(void* p0, void* p1);

	/// <summary>
	/// cik forwards every size to this. The sized allocators use it only for requests of 1 to 4095
	/// bytes, sending larger ones to dqz and returning null for 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* @new(ulong p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SetEnvironmentVariableW(char* p0, char* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	/// <summary>
	/// czo passes its count straight through as bytes. czs first multiplies its char count by 2.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ehg(void* p0, ulong p1);

	/// <summary>
	/// csw passes the pointer read from its holder to this single-argument overload.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ehg(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* _getFiberPtrId();

	/// <summary>
	/// ebx calls this only when ceg shows that native startup was done by this module.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void** __current_exception_context();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void** __current_exception();

	/// <summary>
	/// Placement form: it returns _Where without allocating and ignores the size argument. The
	/// caller must therefore supply storage large enough for the object being built there.
	/// </summary>
	internal unsafe static void* @new(ulong __unnamed000, void* _Where, __clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal unsafe static void delete(void* A_0, void* A_1, __clr_placement_new_t A_2)
	{
	}

	/// <summary>
	/// Returns long.MaxValue, 9223372036854775807, regardless of any state.
	/// </summary>
	internal static long chs()
	{
		return long.MaxValue;
	}

	/// <summary>
	/// Same placement behaviour as the three-argument form: the storage at _Where is handed back as
	/// it is, whatever _Size says.
	/// </summary>
	internal unsafe static void* @new(ulong _Size, void* _Where)
	{
		return _Where;
	}

	/// <summary>
	/// Releases what the exception_ptr at f holds through __ExceptionPtrDestroy. The memory of f
	/// itself is not freed.
	/// </summary>
	internal unsafe static void cid(exception_ptr* f)
	{
		__ExceptionPtrDestroy(f);
	}

	/// <summary>
	/// Copies _Rhs into f with __ExceptionPtrCopy and returns f, so assignments can be chained as a
	/// = b = c.
	/// </summary>
	[SpecialName]
	internal unsafe static exception_ptr* cie(exception_ptr* f, exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy(f, _Rhs);
		return f;
	}

	internal unsafe static void* cik(ulong _Bytes)
	{
		return @new(_Bytes);
	}

	internal unsafe static void cim(_Container_base0* f)
	{
	}

	internal unsafe static void cin(_Container_base0* f, _Container_base0* A_0)
	{
	}

	internal unsafe static void cio(_Container_base0* f, _Fake_allocator* A_0)
	{
	}

	/// <summary>
	/// Copies the first 8 bytes of _Right into f, one pointer-sized value, and returns f. Anything
	/// beyond those 8 bytes is left untouched in both objects.
	/// </summary>
	internal unsafe static _Iterator_base12* ciq(_Iterator_base12* f, _Iterator_base12* _Right)
	{
		*(long*)f = *(long*)_Right;
		return f;
	}

	internal unsafe static _Fake_proxy_ptr_impl* cir(_Fake_proxy_ptr_impl* f, _Fake_allocator* A_0, _Container_base0* A_1)
	{
		return f;
	}

	internal unsafe static void cis(_Fake_proxy_ptr_impl* f)
	{
	}

	[SpecialName]
	internal unsafe static cx* ciu(cx* f, cx* A_0)
	{
		return f;
	}

	internal unsafe static CSimLabDataMembersManager* cjx(CSimLabDataMembersManager* f, [MarshalAs(UnmanagedType.U1)] bool createCopy)
	{
		return null;
	}

	/// <summary>
	/// Passes the same address twice to daz, once viewed as ic and once as ie. cuf makes the
	/// identical call for an fe pointer.
	/// </summary>
	internal unsafe static void cki(df* f)
	{
		daz((ic*)f, (ie*)f);
	}

	internal unsafe static void ckw(CSimLabKeyFrameData* f)
	{
	}

	internal unsafe static void ckz(CSimLabKeyFrameDataTransform* f, CSimLabKeyFrameManager* sequence)
	{
	}

	/// <summary>
	/// cls, cmh and cmk differ only in the action type they accept. Each casts to CSimLabReferenced
	/// and calls eeu, so all three share one code path for the referenced base.
	/// </summary>
	internal unsafe static void cls(CSimLabBasicAction* f)
	{
		eeu((CSimLabReferenced*)f);
	}

	internal unsafe static void cmh(CSimLabActionAnimationStop* f)
	{
		eeu((CSimLabReferenced*)f);
	}

	internal unsafe static void cmk(CSimLabActionAnimationPlay* f)
	{
		eeu((CSimLabReferenced*)f);
	}

	/// <summary>
	/// Hands one object to daq under two pointer types, hr and hs. cmw through cnd follow the same
	/// pattern, each with its own pair of types and its own callee.
	/// </summary>
	internal unsafe static void cmv(dh* f)
	{
		daq((hr*)f, (hs*)f);
	}

	internal unsafe static void cmw(di* f)
	{
		dao((ho*)f, (hp*)f);
	}

	internal unsafe static void cmx(dj* f)
	{
		dam((hl*)f, (hm*)f);
	}

	internal unsafe static void cmy(dk* f)
	{
		dak((hi*)f, (hj*)f);
	}

	internal unsafe static void cmz(dl* f)
	{
		dag((hd*)f, (he*)f);
	}

	internal unsafe static void cna(dm* f)
	{
		dae((ha*)f, (hb*)f);
	}

	internal unsafe static void cnb(dn* f)
	{
		dac((gx*)f, (gy*)f);
	}

	internal unsafe static void cnc(dp* f)
	{
		daa((gu*)f, (gv*)f);
	}

	internal unsafe static void cnd(dq* f)
	{
		czw((gp*)f, (gq*)f);
	}

	/// <summary>
	/// Each tag method returns a fixed enum value and never dereferences f, so a null pointer gives
	/// the same answer. cnq yields Enter, and cok, coq, cow, cpc and cpk yield the other event
	/// kinds.
	/// </summary>
	internal unsafe static eEventDataType cnq(CSimLabVREventEnterData* f)
	{
		return eEventDataType.Enter;
	}

	/// <summary>
	/// The response-data tags, such as cnz, cpo, cpv, cqe, cqj, cqo, cqu, cra, crk, crr and crx,
	/// work the same way: each returns one eResposneDataType value for its data class, without
	/// touching f.
	/// </summary>
	internal unsafe static eResposneDataType cnz(CSimLabVREventResponseChangeActionData* f)
	{
		return eResposneDataType.ChangeAction;
	}

	internal unsafe static eEventDataType cok(CSimLabVREventSceneStateAppliedData* f)
	{
		return eEventDataType.SceneStateApplied;
	}

	internal unsafe static eEventDataType coq(CSimLabVREventSequenceEndedData* f)
	{
		return eEventDataType.SequenceEnded;
	}

	internal unsafe static eEventDataType cow(CSimLabVREventVariableConditionData* f)
	{
		return eEventDataType.VariableCondition;
	}

	internal unsafe static eEventDataType cpc(CSimLabVREventLeaveData* f)
	{
		return eEventDataType.Leave;
	}

	/// <summary>
	/// Allocates 8 bytes of native memory and constructs the scene-start data into it with cpl. If
	/// the constructor throws, constructed stays false and the finally block frees the block, so it is not
	/// leaked. On success the caller owns the returned object.
	/// </summary>
	internal unsafe static CSimLabVREventData* cpj(CSimLabVREventSceneStartData* f)
	{
		// The 8-byte size here is the same constant that the finally block passes to delete, so
		// allocation and release agree on the block size.
		CSimLabVREventSceneStartData* ptr = (CSimLabVREventSceneStartData*)@new(8uL);
		bool constructed = false;
		CSimLabVREventSceneStartData* result;
		try
		{
			// A null allocation gives a null result instead of constructing into null.
			result = (ptr != null) ? cpl(ptr) : null;
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(ptr, 8uL);
			}
		}
		// The new object is returned through the base event-data pointer type. A null allocation
		// makes this null, so callers must check before use.
		return (CSimLabVREventData*)result;
	}

	internal unsafe static eEventDataType cpk(CSimLabVREventSceneStartData* f)
	{
		return eEventDataType.SceneStart;
	}

	internal unsafe static eResposneDataType cpo(CSimLabVREventResponseChangeVariableData* f)
	{
		return eResposneDataType.ChangeVariable;
	}

	internal unsafe static eResposneDataType cpv(CSimLabVREventResponsePlaySequenceData* f)
	{
		return eResposneDataType.PlaySequence;
	}

	internal unsafe static eResposneDataType cqe(CSimLabVREventResponsePlaySoundData* f)
	{
		return eResposneDataType.PlaySound;
	}

	internal unsafe static void cqh(CSimLabReferencedSoundFile* f)
	{
		egi((CSimLabReferencedMediaFile*)f);
	}

	internal unsafe static eResposneDataType cqj(CSimLabVREventResponseChangeGrabableStateData* f)
	{
		return eResposneDataType.ChangeGrabableState;
	}

	internal unsafe static eResposneDataType cqo(CSimLabVREventResponseGlowObjectData* f)
	{
		return eResposneDataType.GlowObject;
	}

	internal unsafe static eResposneDataType cqu(CSimLabVREventResponseUnglowObjectData* f)
	{
		return eResposneDataType.UnglowObject;
	}

	internal unsafe static eResposneDataType cra(CSimLabVREventResponseMessageBoxData* f)
	{
		return eResposneDataType.MessageBox;
	}

	internal unsafe static eResposneDataType crk(CSimLabVREventResponseStopSequenceData* f)
	{
		return eResposneDataType.StopSequence;
	}

	internal unsafe static eResposneDataType crr(CSimLabVREventResponseChangeSystemStateData* f)
	{
		return eResposneDataType.ChangeSystemState;
	}

	internal unsafe static eResposneDataType crx(CSimLabVREventResponseApplySceneStateData* f)
	{
		return eResposneDataType.ApplySceneState;
	}

	/// <summary>
	/// Converts a SimLab matrix into a 3x4 affine matrix, narrowing each double to float. Each
	/// output vector takes rows 0..2 of one source column, so column j becomes vector A, B, C or D
	/// in turn. Row 3 is never read, so any projective terms in the source are dropped. Example: a
	/// translation of (5, 0, -2) stored in column 3 lands in D as (5f, 0f, -2f).
	/// </summary>
	internal unsafe static Daldarix.Exchange.Common.Types.Matrix34 csg(CSimLabMatrix* slMatrix)
	{
		Daldarix.Exchange.Common.Types.Matrix34 result = default(Daldarix.Exchange.Common.Types.Matrix34);
		// The arguments are (row, column); swapping them would transpose the rotation part and
		// move the translation into the wrong place.
		double* item = egh(slMatrix, 0, 0);
		result.A.X = (float)(*item);
		double* item2 = egh(slMatrix, 1, 0);
		result.A.Y = (float)(*item2);
		double* item3 = egh(slMatrix, 2, 0);
		result.A.Z = (float)(*item3);
		double* item4 = egh(slMatrix, 0, 1);
		result.B.X = (float)(*item4);
		double* item5 = egh(slMatrix, 1, 1);
		result.B.Y = (float)(*item5);
		double* item6 = egh(slMatrix, 2, 1);
		result.B.Z = (float)(*item6);
		double* item7 = egh(slMatrix, 0, 2);
		result.C.X = (float)(*item7);
		double* item8 = egh(slMatrix, 1, 2);
		result.C.Y = (float)(*item8);
		double* item9 = egh(slMatrix, 2, 2);
		result.C.Z = (float)(*item9);
		// Column 3 carries translation and fills D. Values beyond float range become infinity when
		// narrowed.
		double* item10 = egh(slMatrix, 0, 3);
		result.D.X = (float)(*item10);
		double* item11 = egh(slMatrix, 1, 3);
		result.D.Y = (float)(*item11);
		double* item12 = egh(slMatrix, 2, 3);
		result.D.Z = (float)(*item12);
		// All twelve components of A through D are assigned above, so nothing from the default
		// initialisation remains in the result.
		return result;
	}

	internal unsafe static Daldarix.Exchange.Common.Types.Float3 csh(CSimLabColor* slColor)
	{
		// Reads three components with eea, eeb and eec and narrows each double to float. Example:
		// 0.5, 0.25 and 1.0 become Float3(0.5f, 0.25f, 1f).
		return new Daldarix.Exchange.Common.Types.Float3((float)eea(slColor), (float)eeb(slColor), (float)eec(slColor));
	}

	internal unsafe static Daldarix.Exchange.Common.Types.Float4 csi(CSimLabColor* slColor)
	{
		// Same as csh plus eed as the fourth component. Example: 0.25, 0.5, 1.0 and 0.75 become
		// Float4(0.25f, 0.5f, 1f, 0.75f). A value that float cannot hold exactly is rounded.
		return new Daldarix.Exchange.Common.Types.Float4((float)eea(slColor), (float)eeb(slColor), (float)eec(slColor), (float)eed(slColor));
	}

	/// <summary>
	/// Lists the texture types the import handles. Every type that returns true has a case in csn;
	/// types that return false, or are not listed, are skipped.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool csm(enumTextureType textureType)
	{
		switch (textureType)
		{
		case enumTextureType.DIFFUSE:
		case enumTextureType.NORMAL:
		case enumTextureType.BUMP:
		case enumTextureType.TRANSPARENCY:
		case enumTextureType.DISPLACEMENT:
		case enumTextureType.ROUGHNESS:
		case enumTextureType.AOMAP:
		case enumTextureType.EMISSION:
		case enumTextureType.DISSOLVE:
		case enumTextureType.METALLIC:
			return true;
		// These five types are named explicitly but return false, just like unlisted types, so
		// textures of these types are skipped.
		case enumTextureType.SPECULAR:
		case enumTextureType.REFLECTION:
		case enumTextureType.CLEARCOAT:
		case enumTextureType.SHEEN:
		case enumTextureType.ANISOTROPY:
			return false;
		default:
			return false;
		}
	}

	/// <summary>
	/// Reports whether the slot that this texture type maps to on materialData is still empty, so
	/// the first texture found for a slot wins and later ones are not assigned. A null material
	/// returns false, which means nothing is assigned.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool csn(Daldarix.Exchange.Scene.Types.MaterialData materialData, enumTextureType textureType)
	{
		if (materialData == null)
		{
			return false;
		}
		// Several source types share one destination slot, and these groupings must match the ones
		// in cso. DISPLACEMENT is checked against DisplacementTextureData, the slot cso writes it
		// to.
		switch (textureType)
		{
		// Example: if DiffuseTextureData is already set, a second DIFFUSE texture returns false
		// here and is not assigned.
		case enumTextureType.DIFFUSE:
			return materialData.DiffuseTextureData == null;
		// NORMAL and BUMP test the same slot. Whichever arrives first claims it, and the other
		// type is refused afterwards.
		case enumTextureType.NORMAL:
		case enumTextureType.BUMP:
			return materialData.BumpTextureData == null;
		case enumTextureType.DISPLACEMENT:
			return materialData.DisplacementTextureData == null;
		// TRANSPARENCY and DISSOLVE share the transparency slot in the same way, so only the first
		// of the two is kept.
		case enumTextureType.TRANSPARENCY:
		case enumTextureType.DISSOLVE:
			return materialData.TransparencyTextureData == null;
		case enumTextureType.ROUGHNESS:
			return materialData.RoughnessTextureData == null;
		case enumTextureType.EMISSION:
			return materialData.EmissionTextureData == null;
		case enumTextureType.METALLIC:
			return materialData.MetallicTextureData == null;
		}
		// Types that cso never stores, such as AOMAP, report the slot as occupied.
		return false;
	}

	/// <summary>
	/// Stores textureData in the material slot that matches textureType. A null material, or a type
	/// with no case, leaves everything unchanged.
	/// </summary>
	internal static void cso(Daldarix.Exchange.Scene.Types.MaterialData materialData, Daldarix.Exchange.Scene.Types.TextureData textureData, enumTextureType textureType)
	{
		if (materialData != null)
		{
			switch (textureType)
			{
			// cso never checks whether a slot is already taken. Keeping the first texture for a
			// slot depends on asking csn before calling this.
			case enumTextureType.DIFFUSE:
				materialData.DiffuseTextureData = textureData;
				break;
			// A normal map goes into the bump slot with DoNormalMapConversion set. This
			// dereferences the texture just stored, so textureData must not be null for NORMAL.
			case enumTextureType.NORMAL:
				materialData.BumpTextureData = textureData;
				materialData.BumpTextureData.DoNormalMapConversion = true;
				break;
			// A plain bump map does not set DoNormalMapConversion, so a texture already sitting in
			// this slot keeps whatever value it had.
			case enumTextureType.BUMP:
				materialData.BumpTextureData = textureData;
				break;
			// Both types write the same slot, which matches the grouping that csn tests.
			case enumTextureType.TRANSPARENCY:
			case enumTextureType.DISSOLVE:
				materialData.TransparencyTextureData = textureData;
				break;
			case enumTextureType.DISPLACEMENT:
				materialData.DisplacementTextureData = textureData;
				break;
			case enumTextureType.ROUGHNESS:
				materialData.RoughnessTextureData = textureData;
				break;
			case enumTextureType.EMISSION:
				materialData.EmissionTextureData = textureData;
				break;
			case enumTextureType.METALLIC:
				materialData.MetallicTextureData = textureData;
				break;
			}
		}
	}

	internal unsafe static Daldarix.Exchange.Scene.Types.LocalTransformationData css(CSimLabSceneNode* slSceneNode)
	{
		return null;
	}

	/// <summary>
	/// Hands over the held pointer and sets the field to zero, so the caller now owns the buffer
	/// and csw on this holder will not free it again.
	/// </summary>
	internal unsafe static sbyte* csu(el* f)
	{
		long heldPointer = *(long*)f;
		*(long*)f = 0L;
		return (sbyte*)heldPointer;
	}

	/// <summary>
	/// Returns the held pointer but leaves it in the holder. The holder still owns the buffer, and
	/// csw will still free it.
	/// </summary>
	internal unsafe static sbyte* csv(el* f)
	{
		return (sbyte*)(*(long*)f);
	}

	/// <summary>
	/// Frees through ehg whatever the first 8 bytes hold. After csu has handed the buffer over,
	/// that value is zero. The field is not cleared here, so this must be the last use of the
	/// holder.
	/// </summary>
	internal unsafe static void csw(el* f)
	{
		ehg((void*)(*(long*)f));
	}

	/// <summary>
	/// Overwrites the held pointer without freeing it. Call this only on an empty holder.
	/// </summary>
	internal unsafe static el* csx(el* f, ulong _size)
	{
		*(long*)f = (long)ehd(_size);
		return f;
	}

	/// <summary>
	/// Passes the holder unchanged to czt. csz below copies one holder into another instead.
	/// </summary>
	internal unsafe static void csy(eo* f)
	{
		czt(f);
	}

	/// <summary>
	/// Copies a reference-counted pointer and calls eev on it only when it is non-null; a null
	/// source leaves the destination null with no call made.
	/// </summary>
	[SpecialName]
	internal unsafe static eo* csz(eo* f, eo* p2)
	{
		long pointer = *(long*)p2;
		*(long*)f = pointer;
		if (pointer != 0L)
		{
			eev((CSimLabReferenced*)pointer);
		}
		return f;
	}

	/// <summary>
	/// ctb makes the same call as cnd, ctf as cnc, cth as cnb, ctj as cna, ctl as cmz, ctp as cmy,
	/// ctr as cmx, ctt as cmw, ctv as cmv and cuf as cki. Each pair differs only in the pointer
	/// type it accepts.
	/// </summary>
	internal unsafe static void ctb(ep* f)
	{
		czw((gp*)f, (gq*)f);
	}

	/// <summary>
	/// ctc hands its pointer to cuy unchanged. ctm, ctw, cty, cua and cuc do the same with cvn,
	/// cwc, cwf, cwi and cwl. The dct through ddw helpers further down call these same targets, but
	/// only when their held pointer is non-zero.
	/// </summary>
	internal unsafe static void ctc(eq* f)
	{
		cuy(f);
	}

	internal unsafe static void ctf(er* f)
	{
		daa((gu*)f, (gv*)f);
	}

	internal unsafe static void cth(es* f)
	{
		dac((gx*)f, (gy*)f);
	}

	internal unsafe static void ctj(et* f)
	{
		dae((ha*)f, (hb*)f);
	}

	internal unsafe static void ctl(eu* f)
	{
		dag((hd*)f, (he*)f);
	}

	internal unsafe static void ctm(ev* f)
	{
		cvn(f);
	}

	internal unsafe static void ctp(ew* f)
	{
		dak((hi*)f, (hj*)f);
	}

	internal unsafe static void ctr(ex* f)
	{
		dam((hl*)f, (hm*)f);
	}

	internal unsafe static void ctt(ey* f)
	{
		dao((ho*)f, (hp*)f);
	}

	internal unsafe static void ctv(ez* f)
	{
		daq((hr*)f, (hs*)f);
	}

	internal unsafe static void ctw(fa* f)
	{
		cwc(f);
	}

	internal unsafe static void cty(fb* f)
	{
		cwf(f);
	}

	internal unsafe static void cua(fc* f)
	{
		cwi(f);
	}

	internal unsafe static void cuc(fd* f)
	{
		cwl(f);
	}

	internal unsafe static void cuf(fe* f)
	{
		daz((ic*)f, (ie*)f);
	}

	/// <summary>
	/// Assignment to itself returns early. Without this, cwr would clear the contents before cwx
	/// copies from the same object.
	/// </summary>
	internal unsafe static cw* cum(cw* f, cw* _Right)
	{
		// The test compares addresses, not contents. Two distinct objects with equal contents
		// still go through the clear-and-copy path.
		if ((nint)f == (nint)_Right)
		{
			return f;
		}
		cwr(f);
		cwx(f, _Right);
		return f;
	}

	internal unsafe static void cuq(gi* f)
	{
	}

	internal unsafe static void cur(gj* f)
	{
	}

	internal unsafe static void cus(gm* f)
	{
	}

	internal unsafe static void cut(gn* f)
	{
	}

	/// <summary>
	/// These accessors return the same address under another pointer type, without reading or
	/// moving anything. cuu and cuv give the gp and gq views of one ep object, the pair that ctb
	/// passes together.
	/// </summary>
	internal unsafe static gp* cuu(ep* f)
	{
		return (gp*)f;
	}

	internal unsafe static gq* cuv(ep* f)
	{
		return (gq*)f;
	}

	/// <summary>
	/// fbg returns the same gq view as cuv. Several fb* and fc* helpers further down duplicate a c*
	/// accessor in the same way.
	/// </summary>
	internal unsafe static gq* fbg(ep* f)
	{
		return (gq*)f;
	}

	/// <summary>
	/// Returns f and ignores _Al. cuz, cvc, cvf and the other two-pointer helpers of this shape
	/// behave the same way.
	/// </summary>
	internal unsafe static gq* cuw(gq* f, gq* _Al)
	{
		return f;
	}

	internal unsafe static gs* cux(eq* f)
	{
		return (gs*)f;
	}

	internal unsafe static gs* cuz(gs* f, gs* _Al)
	{
		return f;
	}

	internal unsafe static gu* cva(er* f)
	{
		return (gu*)f;
	}

	internal unsafe static gv* cvb(er* f)
	{
		return (gv*)f;
	}

	internal unsafe static gv* fbj(er* f)
	{
		return (gv*)f;
	}

	internal unsafe static gv* cvc(gv* f, gv* _Al)
	{
		return f;
	}

	internal unsafe static gx* cvd(es* f)
	{
		return (gx*)f;
	}

	internal unsafe static gy* cve(es* f)
	{
		return (gy*)f;
	}

	internal unsafe static gy* fbl(es* f)
	{
		return (gy*)f;
	}

	internal unsafe static gy* cvf(gy* f, gy* _Al)
	{
		return f;
	}

	internal unsafe static ha* cvg(et* f)
	{
		return (ha*)f;
	}

	internal unsafe static hb* cvh(et* f)
	{
		return (hb*)f;
	}

	internal unsafe static hb* fbn(et* f)
	{
		return (hb*)f;
	}

	internal unsafe static hb* cvi(hb* f, hb* _Al)
	{
		return f;
	}

	internal unsafe static hd* cvj(eu* f)
	{
		return (hd*)f;
	}

	internal unsafe static he* cvk(eu* f)
	{
		return (he*)f;
	}

	internal unsafe static he* fbp(eu* f)
	{
		return (he*)f;
	}

	internal unsafe static he* cvl(he* f, he* _Al)
	{
		return f;
	}

	internal unsafe static hg* cvm(ev* f)
	{
		return (hg*)f;
	}

	internal unsafe static hg* cvo(hg* f, hg* _Al)
	{
		return f;
	}

	internal unsafe static hi* cvp(ew* f)
	{
		return (hi*)f;
	}

	internal unsafe static hj* cvq(ew* f)
	{
		return (hj*)f;
	}

	internal unsafe static hj* fbs(ew* f)
	{
		return (hj*)f;
	}

	internal unsafe static hj* cvr(hj* f, hj* _Al)
	{
		return f;
	}

	internal unsafe static hl* cvs(ex* f)
	{
		return (hl*)f;
	}

	internal unsafe static hm* cvt(ex* f)
	{
		return (hm*)f;
	}

	internal unsafe static hm* fbu(ex* f)
	{
		return (hm*)f;
	}

	internal unsafe static hm* cvu(hm* f, hm* _Al)
	{
		return f;
	}

	internal unsafe static ho* cvv(ey* f)
	{
		return (ho*)f;
	}

	internal unsafe static hp* cvw(ey* f)
	{
		return (hp*)f;
	}

	internal unsafe static hp* fbw(ey* f)
	{
		return (hp*)f;
	}

	internal unsafe static hp* cvx(hp* f, hp* _Al)
	{
		return f;
	}

	internal unsafe static hr* cvy(ez* f)
	{
		return (hr*)f;
	}

	internal unsafe static hs* cvz(ez* f)
	{
		return (hs*)f;
	}

	internal unsafe static hs* fby(ez* f)
	{
		return (hs*)f;
	}

	internal unsafe static hs* cwa(hs* f, hs* _Al)
	{
		return f;
	}

	internal unsafe static hu* cwb(fa* f)
	{
		return (hu*)f;
	}

	internal unsafe static hu* cwd(hu* f, hu* _Al)
	{
		return f;
	}

	internal unsafe static hw* cwe(fb* f)
	{
		return (hw*)f;
	}

	internal unsafe static hw* cwg(hw* f, hw* _Al)
	{
		return f;
	}

	internal unsafe static hy* cwh(fc* f)
	{
		return (hy*)f;
	}

	internal unsafe static hy* cwj(hy* f, hy* _Al)
	{
		return f;
	}

	internal unsafe static ia* cwk(fd* f)
	{
		return (ia*)f;
	}

	internal unsafe static ia* cwm(ia* f, ia* _Al)
	{
		return f;
	}

	internal unsafe static ic* cwn(fe* f)
	{
		return (ic*)f;
	}

	internal unsafe static ie* cwo(fe* f)
	{
		return (ie*)f;
	}

	/// <summary>
	/// cwq gives the ii view of a cw object. fcd further down returns the same view.
	/// </summary>
	internal unsafe static ii* cwq(cw* f)
	{
		return (ii*)f;
	}

	internal unsafe static void cwy(gm._Bxty* f)
	{
	}

	/// <summary>
	/// Returns f unchanged. The two-argument cxa near the end of the class also returns f and
	/// ignores A_0.
	/// </summary>
	internal unsafe static ii* cxa(ii* f)
	{
		return f;
	}

	internal unsafe static ij* cxb(cv* f)
	{
		return (ij*)f;
	}

	internal unsafe static ij* fcf(cv* f)
	{
		return (ij*)f;
	}

	internal unsafe static void cxf(gn._Bxty* f)
	{
	}

	internal unsafe static ij* cxh(ij* f, ij* _Al)
	{
		return f;
	}

	/// <summary>
	/// Each of these SpecialName helpers takes a second pointer of the same type and returns f
	/// without reading A_0. An assignment between two such objects therefore changes nothing in
	/// memory.
	/// </summary>
	[SpecialName]
	internal unsafe static gq* cxl(gq* f, gq* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static gs* cxm(gs* f, gs* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static gv* cxn(gv* f, gv* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static gy* cxo(gy* f, gy* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static hb* cxp(hb* f, hb* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static he* cxq(he* f, he* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static hg* cxr(hg* f, hg* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static hj* cxs(hj* f, hj* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static hm* cxt(hm* f, hm* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static hp* cxu(hp* f, hp* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static hs* cxv(hs* f, hs* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static hu* cxw(hu* f, hu* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static hw* cxx(hw* f, hw* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static hy* cxy(hy* f, hy* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static ia* cxz(ia* f, ia* A_0)
	{
		return f;
	}

	[SpecialName]
	internal unsafe static ij* cya(ij* f, ij* A_0)
	{
		return f;
	}

	internal unsafe static gq* cyb(ir* f)
	{
		return (gq*)f;
	}

	internal unsafe static gq* fcg(ir* f)
	{
		return (gq*)f;
	}

	internal unsafe static gs* cyc(it* f)
	{
		return (gs*)f;
	}

	internal unsafe static gs* fbh(eq* f)
	{
		return (gs*)f;
	}

	/// <summary>
	/// Returns the pointer to the larger of the two values; a tie returns _Left.
	/// </summary>
	internal unsafe static ulong* cye(ulong* _Left, ulong* _Right)
	{
		ulong* result;
		// Example: values 7 and 7 take this branch and return _Left. Values 3 and 9 go to the else
		// branch and return _Right.
		if (*(ulong*)(ulong)(long)(nint)_Left >= *(ulong*)(ulong)(long)(nint)_Right)
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal unsafe static gv* cyf(iu* f)
	{
		return (gv*)f;
	}

	internal unsafe static gv* fci(iu* f)
	{
		return (gv*)f;
	}

	internal unsafe static gy* cyg(iv* f)
	{
		return (gy*)f;
	}

	internal unsafe static gy* fcj(iv* f)
	{
		return (gy*)f;
	}

	internal unsafe static hb* cyh(iw* f)
	{
		return (hb*)f;
	}

	internal unsafe static hb* fck(iw* f)
	{
		return (hb*)f;
	}

	internal unsafe static he* cyi(ix* f)
	{
		return (he*)f;
	}

	internal unsafe static he* fcl(ix* f)
	{
		return (he*)f;
	}

	internal unsafe static hg* cyj(iy* f)
	{
		return (hg*)f;
	}

	internal unsafe static hg* fbq(ev* f)
	{
		return (hg*)f;
	}

	internal unsafe static hj* cyl(iz* f)
	{
		return (hj*)f;
	}

	internal unsafe static hj* fcn(iz* f)
	{
		return (hj*)f;
	}

	internal unsafe static hm* cym(ja* f)
	{
		return (hm*)f;
	}

	internal unsafe static hm* fco(ja* f)
	{
		return (hm*)f;
	}

	internal unsafe static hp* cyn(jb* f)
	{
		return (hp*)f;
	}

	internal unsafe static hp* fcp(jb* f)
	{
		return (hp*)f;
	}

	internal unsafe static hs* cyo(jc* f)
	{
		return (hs*)f;
	}

	internal unsafe static hs* fcq(jc* f)
	{
		return (hs*)f;
	}

	internal unsafe static hu* cyp(jd* f)
	{
		return (hu*)f;
	}

	internal unsafe static hu* fbz(fa* f)
	{
		return (hu*)f;
	}

	internal unsafe static hw* cyr(je* f)
	{
		return (hw*)f;
	}

	internal unsafe static hw* fca(fb* f)
	{
		return (hw*)f;
	}

	internal unsafe static hy* cyt(jf* f)
	{
		return (hy*)f;
	}

	internal unsafe static hy* fcb(fc* f)
	{
		return (hy*)f;
	}

	internal unsafe static ia* cyv(jg* f)
	{
		return (ia*)f;
	}

	internal unsafe static ia* fcc(fd* f)
	{
		return (ia*)f;
	}

	internal unsafe static ie* cyx(jh* f)
	{
		return (ie*)f;
	}

	/// <summary>
	/// Stores dcn's result in the first 8 bytes of f, reading f as an ie pointer for the call.
	/// </summary>
	internal unsafe static void cyy(fe* f)
	{
		*(long*)f = dcn((ie*)f);
	}

	internal unsafe static ii* cyz(gi* f)
	{
		return (ii*)f;
	}

	internal unsafe static void cza(cw* f, cw* _Right)
	{
	}

	internal unsafe static void cze(gm* f)
	{
	}

	internal unsafe static ij* czh(gj* f)
	{
		return (ij*)f;
	}

	internal unsafe static ij* fcw(gj* f)
	{
		return (ij*)f;
	}

	internal unsafe static void czi(cv* f, cv* _Right)
	{
	}

	internal unsafe static void czk(gn* f)
	{
	}

	/// <summary>
	/// Copies exactly one byte from _Right to _Left.
	/// </summary>
	internal unsafe static void czn(sbyte* _Left, sbyte* _Right)
	{
		*(sbyte*)_Left = *(sbyte*)_Right;
	}

	/// <summary>
	/// Moves _Count bytes with memmove, so overlapping ranges are handled, and returns the
	/// destination.
	/// </summary>
	internal unsafe static sbyte* czo(sbyte* _First1, sbyte* _First2, ulong _Count)
	{
		memmove(_First1, _First2, _Count);
		return _First1;
	}

	/// <summary>
	/// Copies one 2-byte UTF-16 unit as a raw 16-bit value.
	/// </summary>
	internal unsafe static void czp(char* _Left, char* _Right)
	{
		*(ushort*)_Left = *(ushort*)_Right;
	}

	internal unsafe static gs* fch(it* f)
	{
		return (gs*)f;
	}

	internal unsafe static hg* fcm(iy* f)
	{
		return (hg*)f;
	}

	internal unsafe static hu* fcr(jd* f)
	{
		return (hu*)f;
	}

	internal unsafe static hw* fcs(je* f)
	{
		return (hw*)f;
	}

	internal unsafe static hy* fct(jf* f)
	{
		return (hy*)f;
	}

	internal unsafe static ia* fcu(jg* f)
	{
		return (ia*)f;
	}

	/// <summary>
	/// _Count is a number of chars, so the byte count passed to memmove is _Count * 2. memmove
	/// allows the source and destination to overlap.
	/// </summary>
	internal unsafe static char* czs(char* _First1, char* _First2, ulong _Count)
	{
		memmove(_First1, _First2, _Count * 2);
		return _First1;
	}

	/// <summary>
	/// Identity helpers such as dba, dbd, dbf and dbk return their argument as it is: a typed
	/// pass-through with no copy.
	/// </summary>
	internal unsafe static cw* dba(cw* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the pointer to the smaller value; a tie returns _Left.
	/// </summary>
	internal unsafe static ulong* dbb(ulong* _Left, ulong* _Right)
	{
		ulong* result;
		// Example: _Left 4 and _Right 4 satisfy the test and return _Left. _Left 9 and _Right 2
		// fail it and return _Right.
		if (*(ulong*)(ulong)(long)(nint)_Right >= *(ulong*)(ulong)(long)(nint)_Left)
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal unsafe static cw* dbd(cw* _Val)
	{
		return _Val;
	}

	internal unsafe static void dbe(ii* _Left, ii* _Right)
	{
	}

	internal unsafe static ii* dbf(ii* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the length unchanged.
	/// </summary>
	internal static ulong dbi(ulong _Len)
	{
		return _Len;
	}

	internal unsafe static ij* dbk(ij* _Arg)
	{
		return _Arg;
	}

	internal unsafe static gp* dbn(gp* _Val)
	{
		return _Val;
	}

	internal unsafe static void dbo(CSimLabVREventsDiagram** _First, CSimLabVREventsDiagram** _Last, gs* _Al)
	{
	}

	internal unsafe static gu* dbp(gu* _Val)
	{
		return _Val;
	}

	internal unsafe static gx* dbq(gx* _Val)
	{
		return _Val;
	}

	internal unsafe static ha* dbr(ha* _Val)
	{
		return _Val;
	}

	internal unsafe static hd* dbs(hd* _Val)
	{
		return _Val;
	}

	internal unsafe static void dbt(CSimLabVREventResponseSystemGroup** _First, CSimLabVREventResponseSystemGroup** _Last, hg* _Al)
	{
	}

	internal unsafe static hi* dbu(hi* _Val)
	{
		return _Val;
	}

	internal unsafe static hl* dbv(hl* _Val)
	{
		return _Val;
	}

	internal unsafe static ho* dbw(ho* _Val)
	{
		return _Val;
	}

	internal unsafe static hr* dbx(hr* _Val)
	{
		return _Val;
	}

	internal unsafe static void dby(CSimLabVREventsVariable** _First, CSimLabVREventsVariable** _Last, hu* _Al)
	{
	}

	internal unsafe static void dbz(CSimLabVREventResponseSystem** _First, CSimLabVREventResponseSystem** _Last, hw* _Al)
	{
	}

	internal unsafe static void dca(CSimLabVREventResponse** _First, CSimLabVREventResponse** _Last, hy* _Al)
	{
	}

	internal unsafe static ic* dcc(ic* _Val)
	{
		return _Val;
	}

	internal unsafe static void dce(char** _Obj)
	{
	}

	/// <summary>
	/// Copies the 8-byte pointer value stored at f into _Obj. dck, dkh, dkj, dkv, dqq through dqy
	/// and dyv through dzl repeat this for other pointer types.
	/// </summary>
	internal unsafe static void dcg(char** _Obj, char** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	/// <summary>
	/// dci and dcl return their pointer unchanged.
	/// </summary>
	internal unsafe static char* dci(char* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void dcj(sbyte** _Obj)
	{
	}

	internal unsafe static void dck(sbyte** _Obj, sbyte** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static sbyte* dcl(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static gm* dco(gm* _Val)
	{
		return _Val;
	}

	internal unsafe static gm* dcp(gm* _Val)
	{
		return _Val;
	}

	internal unsafe static gn* dcq(gn* _Val)
	{
		return _Val;
	}

	internal unsafe static gn* dcr(gn* _Val)
	{
		return _Val;
	}

	[SpecialName]
	internal unsafe static ii* cxa(ii* f, ii* A_0)
	{
		return f;
	}

	/// <summary>
	/// Reads the pointer stored at the start of the holder and passes it to cwl only when it is
	/// non-zero, so an empty holder makes no call. dcu, dcv, dcw, ddj and ddw follow the same
	/// pattern with cwi, cwf, cwc, cvn and cuy.
	/// </summary>
	internal unsafe static void dct(ka* f)
	{
		ulong heldPointer = *(ulong*)f;
		if (heldPointer != 0L)
		{
			cwl(heldPointer);
		}
	}

	internal unsafe static void dcu(kb* f)
	{
		ulong heldPointer = *(ulong*)f;
		if (heldPointer != 0L)
		{
			cwi(heldPointer);
		}
	}

	internal unsafe static void dcv(kc* f)
	{
		ulong heldPointer = *(ulong*)f;
		if (heldPointer != 0L)
		{
			cwf(heldPointer);
		}
	}

	internal unsafe static void dcw(kd* f)
	{
		ulong heldPointer = *(ulong*)f;
		if (heldPointer != 0L)
		{
			cwc(heldPointer);
		}
	}

	internal unsafe static void ddj(ki* f)
	{
		ulong heldPointer = *(ulong*)f;
		if (heldPointer != 0L)
		{
			cvn(heldPointer);
		}
	}

	internal unsafe static void ddw(kn* f)
	{
		ulong heldPointer = *(ulong*)f;
		if (heldPointer != 0L)
		{
			cuy(heldPointer);
		}
	}

	/// <summary>
	/// Returns n and ignores the container. ded, dee, def, deg, dej, dek, del and dem behave the
	/// same way.
	/// </summary>
	internal unsafe static kr* dea(ep* f, kr* n)
	{
		return n;
	}

	/// <summary>
	/// Guards the new capacity against the element-count limit that dfj reports, 2^61-1, which is
	/// the largest count whose size times 8 bytes fits in 64 bits. Above it, dfh is called before
	/// the reallocation.
	/// </summary>
	internal unsafe static void dec(eq* f, ulong _Newcapacity)
	{
		if (_Newcapacity > 2305843009213693951L)
		{
			dfh();
		}
		dfi(f, _Newcapacity);
	}

	internal unsafe static kr* ded(er* f, kr* n)
	{
		return n;
	}

	internal unsafe static kr* dee(es* f, kr* n)
	{
		return n;
	}

	internal unsafe static kr* def(et* f, kr* n)
	{
		return n;
	}

	internal unsafe static kr* deg(eu* f, kr* n)
	{
		return n;
	}

	/// <summary>
	/// Same guard as dec. Capacities above 2^61-1, the value dfq reports, call dfo before dfp. deo,
	/// deq and des repeat the guard with dfv/dfw, dfy/dfz and dgb/dgc.
	/// </summary>
	internal unsafe static void dei(ev* f, ulong _Newcapacity)
	{
		if (_Newcapacity > 2305843009213693951L)
		{
			dfo();
		}
		dfp(f, _Newcapacity);
	}

	internal unsafe static kr* dej(ew* f, kr* n)
	{
		return n;
	}

	internal unsafe static kr* dek(ex* f, kr* n)
	{
		return n;
	}

	internal unsafe static kr* del(ey* f, kr* n)
	{
		return n;
	}

	internal unsafe static ku* dem(ez* f, ku* n)
	{
		return n;
	}

	internal unsafe static void deo(fa* f, ulong _Newcapacity)
	{
		if (_Newcapacity > 2305843009213693951L)
		{
			dfv();
		}
		dfw(f, _Newcapacity);
	}

	internal unsafe static void deq(fb* f, ulong _Newcapacity)
	{
		if (_Newcapacity > 2305843009213693951L)
		{
			dfy();
		}
		dfz(f, _Newcapacity);
	}

	internal unsafe static void des(fc* f, ulong _Newcapacity)
	{
		if (_Newcapacity > 2305843009213693951L)
		{
			dgb();
		}
		dgc(f, _Newcapacity);
	}

	/// <summary>
	/// The limit here is 2^60-1 because elements are 16 bytes wide, matching dgg.
	/// </summary>
	internal unsafe static void deu(fd* f, ulong _Newcapacity)
	{
		if (_Newcapacity > 1152921504606846975L)
		{
			dge();
		}
		dgf(f, _Newcapacity);
	}

	internal unsafe static jy* dev(ie* f, ulong _Count)
	{
		if (_Count > 230584300921369395L)
		{
			cif();
		}
		ulong byteCount = _Count * 80;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (jy*)result;
	}

	/// <summary>
	/// Reports 9223372036854775806, which is 2^63-2, one below the 2^63-1 returned by dfb and dgj.
	/// </summary>
	internal unsafe static ulong dex(cw* f)
	{
		return 9223372036854775806uL;
	}

	/// <summary>
	/// Allocates _Count UTF-16 chars of 2 bytes each, with the same size split. Example: 2048 chars
	/// is exactly 4096 bytes and goes to dqz.
	/// </summary>
	internal unsafe static char* dez(ii* f, ulong _Count)
	{
		// Any count up to 2^63-1 doubles without overflow. The largest possible byte count is
		// 2^64-2.
		if (_Count > 9223372036854775807L)
		{
			cif();
		}
		// Example: _Count 10 gives 20 bytes and goes to @new. _Count 0 gives 0 bytes and returns
		// null without allocating.
		ulong byteCount = _Count * 2;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (char*)result;
	}

	internal unsafe static ulong dfb(cv* f)
	{
		return 9223372036854775807uL;
	}

	/// <summary>
	/// Byte allocation needs no overflow check because each element is one byte.
	/// </summary>
	internal unsafe static sbyte* dfd(ij* f, ulong _Count)
	{
		void* result;
		// Example: 4095 bytes use @new and 4096 bytes go to dqz. A count of 0 returns null.
		if (_Count >= 4096)
		{
			result = dqz(_Count);
		}
		else if (_Count != 0L)
		{
			result = @new(_Count);
		}
		else
		{
			result = null;
		}
		return (sbyte*)result;
	}

	/// <summary>
	/// dfg and the other kr or ku views reinterpret the container address without reading from it.
	/// </summary>
	internal unsafe static kr* dfg(ep* f)
	{
		return (kr*)f;
	}

	/// <summary>
	/// 2305843009213693951 is 2^61-1. Times 8 it gives 2^64-8, the largest multiple of 8 that fits
	/// in 64 bits.
	/// </summary>
	internal unsafe static ulong dfj(eq* f)
	{
		return 2305843009213693951uL;
	}

	internal unsafe static kr* dfk(er* f)
	{
		return (kr*)f;
	}

	internal unsafe static kr* dfl(es* f)
	{
		return (kr*)f;
	}

	internal unsafe static kr* dfm(et* f)
	{
		return (kr*)f;
	}

	internal unsafe static kr* dfn(eu* f)
	{
		return (kr*)f;
	}

	internal unsafe static ulong dfq(ev* f)
	{
		return 2305843009213693951uL;
	}

	internal unsafe static kr* dfr(ew* f)
	{
		return (kr*)f;
	}

	internal unsafe static kr* dfs(ex* f)
	{
		return (kr*)f;
	}

	internal unsafe static kr* dft(ey* f)
	{
		return (kr*)f;
	}

	internal unsafe static ku* dfu(ez* f)
	{
		return (ku*)f;
	}

	internal unsafe static ulong dfx(fa* f)
	{
		return 2305843009213693951uL;
	}

	internal unsafe static ulong dga(fb* f)
	{
		return 2305843009213693951uL;
	}

	internal unsafe static ulong dgd(fc* f)
	{
		return 2305843009213693951uL;
	}

	/// <summary>
	/// 1152921504606846975 is 2^60-1. Times 16 it gives 2^64-16, so 16-byte elements never overflow
	/// the size.
	/// </summary>
	internal unsafe static ulong dgg(fd* f)
	{
		return 1152921504606846975uL;
	}

	internal unsafe static ii* fcd(cw* f)
	{
		return (ii*)f;
	}

	internal unsafe static ii* dgi(ii* f, ii* _Al)
	{
		return f;
	}

	internal unsafe static ulong dgj(ii* A_0)
	{
		return 9223372036854775807uL;
	}

	/// <summary>
	/// Byte buffers may ask for any 64-bit count, since each element is one byte.
	/// </summary>
	internal unsafe static ulong dgl(ij* A_0)
	{
		return ulong.MaxValue;
	}

	internal unsafe static kr* dgm(lg* f)
	{
		return (kr*)f;
	}

	internal unsafe static ulong dgn(gs* A_0)
	{
		return 2305843009213693951uL;
	}

	/// <summary>
	/// Pointer arrays use 8 bytes per element. The cap of 2^61-1 keeps _Count * 8 below 2^64.
	/// </summary>
	internal unsafe static CSimLabVREventsDiagram** dgo(gs* f, ulong _Count)
	{
		if (_Count > 2305843009213693951L)
		{
			cif();
		}
		// Example: 511 pointers need 4088 bytes and use @new. 512 pointers need exactly 4096 bytes
		// and go to dqz.
		ulong byteCount = _Count * 8;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (CSimLabVREventsDiagram**)result;
	}

	internal unsafe static kr* dgp(lh* f)
	{
		return (kr*)f;
	}

	internal unsafe static kr* dgq(li* f)
	{
		return (kr*)f;
	}

	internal unsafe static kr* dgr(lj* f)
	{
		return (kr*)f;
	}

	internal unsafe static kr* dgs(lk* f)
	{
		return (kr*)f;
	}

	internal unsafe static ulong dgt(hg* A_0)
	{
		return 2305843009213693951uL;
	}

	/// <summary>
	/// Same cap and size split as dgo, for a different pointer element type. dha, dhc and dhe
	/// repeat it.
	/// </summary>
	internal unsafe static CSimLabVREventResponseSystemGroup** dgu(hg* f, ulong _Count)
	{
		if (_Count > 2305843009213693951L)
		{
			cif();
		}
		ulong byteCount = _Count * 8;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (CSimLabVREventResponseSystemGroup**)result;
	}

	internal unsafe static kr* dgv(ll* f)
	{
		return (kr*)f;
	}

	internal unsafe static kr* dgw(lm* f)
	{
		return (kr*)f;
	}

	internal unsafe static kr* dgx(ln* f)
	{
		return (kr*)f;
	}

	internal unsafe static ku* dgy(lo* f)
	{
		return (ku*)f;
	}

	internal unsafe static ulong dgz(hu* A_0)
	{
		return 2305843009213693951uL;
	}

	internal unsafe static CSimLabVREventsVariable** dha(hu* f, ulong _Count)
	{
		if (_Count > 2305843009213693951L)
		{
			cif();
		}
		ulong byteCount = _Count * 8;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (CSimLabVREventsVariable**)result;
	}

	internal unsafe static ulong dhb(hw* A_0)
	{
		return 2305843009213693951uL;
	}

	internal unsafe static CSimLabVREventResponseSystem** dhc(hw* f, ulong _Count)
	{
		if (_Count > 2305843009213693951L)
		{
			cif();
		}
		ulong byteCount = _Count * 8;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (CSimLabVREventResponseSystem**)result;
	}

	internal unsafe static ulong dhd(hy* A_0)
	{
		return 2305843009213693951uL;
	}

	internal unsafe static CSimLabVREventResponse** dhe(hy* f, ulong _Count)
	{
		if (_Count > 2305843009213693951L)
		{
			cif();
		}
		ulong byteCount = _Count * 8;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (CSimLabVREventResponse**)result;
	}

	internal unsafe static ulong dhf(ia* A_0)
	{
		return 1152921504606846975uL;
	}

	/// <summary>
	/// Action elements are 16 bytes, so the cap is 2^60-1.
	/// </summary>
	internal unsafe static CSimLabAction* dhg(ia* f, ulong _Count)
	{
		if (_Count > 1152921504606846975L)
		{
			cif();
		}
		// Example: 100 actions take 1600 bytes via @new. 256 actions take exactly 4096 bytes and
		// go to dqz.
		ulong byteCount = _Count * 16;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (CSimLabAction*)result;
	}

	internal unsafe static ii* fcv(gi* f)
	{
		return (ii*)f;
	}

	internal unsafe static gq* dhi(gq* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Frees one 56-byte node, the element size dmg allocates. dhw, dig, dil, div, dja and djf pair
	/// with dmk, dms, dmw, dna, dne and dni the same way. dib uses 64 to match dmo, djk 96 to match
	/// dnm, and dkf 80 to match dev.
	/// </summary>
	internal unsafe static void dhm(gq* _Al, lr* _Ptr)
	{
		delete(_Ptr, 56uL);
	}

	internal unsafe static gs* dhn(gs* _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventsDiagram*** dho(CSimLabVREventsDiagram*** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Dereferences the iterator once and returns the pointer it holds. dhr does the same, as do
	/// dip/diq, djo/djp, djt/dju and djy/djz for their element types, and dkd for actions.
	/// </summary>
	internal unsafe static CSimLabVREventsDiagram** dhq(CSimLabVREventsDiagram*** _It)
	{
		return (CSimLabVREventsDiagram**)(*(long*)_It);
	}

	internal unsafe static CSimLabVREventsDiagram** dhr(CSimLabVREventsDiagram*** _Val)
	{
		return (CSimLabVREventsDiagram**)(*(long*)_Val);
	}

	internal unsafe static gv* dhs(gv* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dhw(gv* _Al, ls* _Ptr)
	{
		delete(_Ptr, 56uL);
	}

	internal unsafe static gy* dhx(gy* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dib(gy* _Al, lt* _Ptr)
	{
		delete(_Ptr, 64uL);
	}

	internal unsafe static hb* dic(hb* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dig(hb* _Al, lu* _Ptr)
	{
		delete(_Ptr, 56uL);
	}

	internal unsafe static he* dih(he* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dil(he* _Al, lv* _Ptr)
	{
		delete(_Ptr, 56uL);
	}

	internal unsafe static hg* dim(hg* _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventResponseSystemGroup*** din(CSimLabVREventResponseSystemGroup*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventResponseSystemGroup** dip(CSimLabVREventResponseSystemGroup*** _It)
	{
		return (CSimLabVREventResponseSystemGroup**)(*(long*)_It);
	}

	internal unsafe static CSimLabVREventResponseSystemGroup** diq(CSimLabVREventResponseSystemGroup*** _Val)
	{
		return (CSimLabVREventResponseSystemGroup**)(*(long*)_Val);
	}

	internal unsafe static hj* dir(hj* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void div(hj* _Al, lw* _Ptr)
	{
		delete(_Ptr, 56uL);
	}

	internal unsafe static hm* diw(hm* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dja(hm* _Al, lx* _Ptr)
	{
		delete(_Ptr, 56uL);
	}

	internal unsafe static hp* djb(hp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void djf(hp* _Al, ly* _Ptr)
	{
		delete(_Ptr, 56uL);
	}

	internal unsafe static hs* djg(hs* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void djk(hs* _Al, lz* _Ptr)
	{
		delete(_Ptr, 96uL);
	}

	internal unsafe static hu* djl(hu* _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventsVariable*** djm(CSimLabVREventsVariable*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventsVariable** djo(CSimLabVREventsVariable*** _It)
	{
		return (CSimLabVREventsVariable**)(*(long*)_It);
	}

	internal unsafe static CSimLabVREventsVariable** djp(CSimLabVREventsVariable*** _Val)
	{
		return (CSimLabVREventsVariable**)(*(long*)_Val);
	}

	internal unsafe static hw* djq(hw* _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventResponseSystem*** djr(CSimLabVREventResponseSystem*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventResponseSystem** djt(CSimLabVREventResponseSystem*** _It)
	{
		return (CSimLabVREventResponseSystem**)(*(long*)_It);
	}

	internal unsafe static CSimLabVREventResponseSystem** dju(CSimLabVREventResponseSystem*** _Val)
	{
		return (CSimLabVREventResponseSystem**)(*(long*)_Val);
	}

	internal unsafe static hy* djv(hy* _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventResponse*** djw(CSimLabVREventResponse*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventResponse** djy(CSimLabVREventResponse*** _It)
	{
		return (CSimLabVREventResponse**)(*(long*)_It);
	}

	internal unsafe static CSimLabVREventResponse** djz(CSimLabVREventResponse*** _Val)
	{
		return (CSimLabVREventResponse**)(*(long*)_Val);
	}

	internal unsafe static ia* dka(ia* _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabAction** dkb(CSimLabAction** _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabAction* dkd(CSimLabAction** _It)
	{
		return (CSimLabAction*)(*(long*)_It);
	}

	internal unsafe static void dkf(ie* _Al, jy* _Ptr)
	{
		delete(_Ptr, 80uL);
	}

	internal unsafe static ii* dkg(ii* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dkh(char** _Obj, char** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static ij* dki(ij* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dkj(sbyte** _Obj, sbyte** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static CSimLabAction* dkk(CSimLabAction* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static ig* dkm(ig* _Arg)
	{
		return _Arg;
	}

	internal unsafe static _Zero_then_variadic_args_t* dkn(_Zero_then_variadic_args_t* _Arg)
	{
		return _Arg;
	}

	internal unsafe static char** dko(char** _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Returns the address of the iterator itself as void*, not the pointer stored in it. dkt, dqo
	/// and the lr-through-lz helpers of this shape do the same.
	/// </summary>
	internal unsafe static void* dkp(char** _It)
	{
		return _It;
	}

	internal unsafe static char** dkq(char** _Arg)
	{
		return _Arg;
	}

	internal unsafe static ii* dkr(ii* _Arg)
	{
		return _Arg;
	}

	internal unsafe static sbyte** dks(sbyte** _Val)
	{
		return _Val;
	}

	internal unsafe static void* dkt(sbyte** _It)
	{
		return _It;
	}

	internal unsafe static sbyte** dku(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dkv(jy** _Obj, jy** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	/// <summary>
	/// Computes the byte size that dev allocates, with the same 80-byte cap. dlh, dlj and dlk do
	/// this for 2, 8 and 16 bytes, matching dez, dgo and dhg.
	/// </summary>
	internal static ulong dlf(ulong _Count)
	{
		if (_Count > 230584300921369395L)
		{
			cif();
		}
		return _Count * 80;
	}

	internal unsafe static void* dlg(ulong _Bytes)
	{
		if (_Bytes >= 4096)
		{
			return dqz(_Bytes);
		}
		if (_Bytes != 0L)
		{
			return @new(_Bytes);
		}
		return null;
	}

	internal static ulong dlh(ulong _Count)
	{
		if (_Count > 9223372036854775807L)
		{
			cif();
		}
		return _Count * 2;
	}

	/// <summary>
	/// Byte elements: the count is the size, with no cap.
	/// </summary>
	internal static ulong dli(ulong _Count)
	{
		return _Count;
	}

	internal static ulong dlj(ulong _Count)
	{
		if (_Count > 2305843009213693951L)
		{
			cif();
		}
		return _Count * 8;
	}

	internal static ulong dlk(ulong _Count)
	{
		if (_Count > 1152921504606846975L)
		{
			cif();
		}
		return _Count * 16;
	}

	internal unsafe static void dlp(md* f)
	{
	}

	internal unsafe static void dls(me* f)
	{
	}

	internal unsafe static void dlv(mf* f)
	{
	}

	internal unsafe static void dly(mg* f)
	{
	}

	internal unsafe static void dmb(mh* f)
	{
	}

	internal unsafe static gp* fbf(ep* f)
	{
		return (gp*)f;
	}

	/// <summary>
	/// These are 56-byte nodes, so the cap is floor(2^64/56) = 329406144173384850.
	/// </summary>
	internal unsafe static lr* dmg(gq* f, ulong _Count)
	{
		if (_Count > 329406144173384850L)
		{
			cif();
		}
		// Example: 73 nodes need 4088 bytes and use @new. 74 nodes need 4144 bytes and go to dqz.
		ulong byteCount = _Count * 56;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (lr*)result;
	}

	internal unsafe static gu* fbi(er* f)
	{
		return (gu*)f;
	}

	/// <summary>
	/// Same 56-byte scheme and cap as dmg. dms, dmw, dna, dne and dni repeat it for their node
	/// types.
	/// </summary>
	internal unsafe static ls* dmk(gv* f, ulong _Count)
	{
		if (_Count > 329406144173384850L)
		{
			cif();
		}
		ulong byteCount = _Count * 56;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (ls*)result;
	}

	internal unsafe static gx* fbk(es* f)
	{
		return (gx*)f;
	}

	/// <summary>
	/// These are 64-byte nodes, so the cap is 2^58-1.
	/// </summary>
	internal unsafe static lt* dmo(gy* f, ulong _Count)
	{
		if (_Count > 288230376151711743L)
		{
			cif();
		}
		// Example: 63 nodes take 4032 bytes via @new. 64 nodes take exactly 4096 bytes and go to
		// dqz.
		ulong byteCount = _Count * 64;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (lt*)result;
	}

	internal unsafe static ha* fbm(et* f)
	{
		return (ha*)f;
	}

	internal unsafe static lu* dms(hb* f, ulong _Count)
	{
		if (_Count > 329406144173384850L)
		{
			cif();
		}
		ulong byteCount = _Count * 56;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (lu*)result;
	}

	internal unsafe static hd* fbo(eu* f)
	{
		return (hd*)f;
	}

	internal unsafe static lv* dmw(he* f, ulong _Count)
	{
		if (_Count > 329406144173384850L)
		{
			cif();
		}
		ulong byteCount = _Count * 56;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (lv*)result;
	}

	internal unsafe static hi* fbr(ew* f)
	{
		return (hi*)f;
	}

	internal unsafe static lw* dna(hj* f, ulong _Count)
	{
		if (_Count > 329406144173384850L)
		{
			cif();
		}
		ulong byteCount = _Count * 56;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (lw*)result;
	}

	internal unsafe static hl* fbt(ex* f)
	{
		return (hl*)f;
	}

	internal unsafe static lx* dne(hm* f, ulong _Count)
	{
		if (_Count > 329406144173384850L)
		{
			cif();
		}
		ulong byteCount = _Count * 56;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (lx*)result;
	}

	internal unsafe static ho* fbv(ey* f)
	{
		return (ho*)f;
	}

	internal unsafe static ly* dni(hp* f, ulong _Count)
	{
		if (_Count > 329406144173384850L)
		{
			cif();
		}
		ulong byteCount = _Count * 56;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (ly*)result;
	}

	internal unsafe static hr* fbx(ez* f)
	{
		return (hr*)f;
	}

	/// <summary>
	/// These are 96-byte nodes, so the cap is floor(2^64/96) = 192153584101141162.
	/// </summary>
	internal unsafe static lz* dnm(hs* f, ulong _Count)
	{
		if (_Count > 192153584101141162L)
		{
			cif();
		}
		// Example: 42 nodes take 4032 bytes via @new. 43 nodes take 4128 bytes and go to dqz.
		ulong byteCount = _Count * 96;
		void* result;
		if (byteCount >= 4096)
		{
			result = dqz(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (lz*)result;
	}

	internal unsafe static ie* dnp(ie* f)
	{
		return f;
	}

	internal unsafe static kr* dnz(kr* _Arg)
	{
		return _Arg;
	}

	internal unsafe static _One_then_variadic_args_t* doa(_One_then_variadic_args_t* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Swaps in the new pointer and returns the old one. The caller becomes responsible for the
	/// returned pointer.
	/// </summary>
	internal unsafe static lr* doc(lr** _Val, lr** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lr*)oldValue;
	}

	internal unsafe static void doe(lr** _Obj)
	{
	}

	internal unsafe static CSimLabVREventsDiagram*** dof(CSimLabVREventsDiagram*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventsDiagram** dog(CSimLabVREventsDiagram** _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Same exchange as doc, for another node type. doo, dos, dow, dpe, dpi, dpm, dpr and dqi
	/// repeat it, and each hands the old pointer back to the caller.
	/// </summary>
	internal unsafe static ls* dok(ls** _Val, ls** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (ls*)oldValue;
	}

	internal unsafe static void dom(ls** _Obj)
	{
	}

	internal unsafe static lt* doo(lt** _Val, lt** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lt*)oldValue;
	}

	internal unsafe static void doq(lt** _Obj)
	{
	}

	internal unsafe static lu* dos(lu** _Val, lu** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lu*)oldValue;
	}

	internal unsafe static void dou(lu** _Obj)
	{
	}

	internal unsafe static lv* dow(lv** _Val, lv** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lv*)oldValue;
	}

	internal unsafe static void doy(lv** _Obj)
	{
	}

	internal unsafe static CSimLabVREventResponseSystemGroup*** doz(CSimLabVREventResponseSystemGroup*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventResponseSystemGroup** dpa(CSimLabVREventResponseSystemGroup** _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static lw* dpe(lw** _Val, lw** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lw*)oldValue;
	}

	internal unsafe static void dpg(lw** _Obj)
	{
	}

	internal unsafe static lx* dpi(lx** _Val, lx** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lx*)oldValue;
	}

	internal unsafe static void dpk(lx** _Obj)
	{
	}

	internal unsafe static ly* dpm(ly** _Val, ly** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (ly*)oldValue;
	}

	internal unsafe static void dpo(ly** _Obj)
	{
	}

	internal unsafe static ku* dpp(ku* _Arg)
	{
		return _Arg;
	}

	internal unsafe static lz* dpr(lz** _Val, lz** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lz*)oldValue;
	}

	internal unsafe static void dpt(lz** _Obj)
	{
	}

	internal unsafe static CSimLabVREventsVariable*** dpu(CSimLabVREventsVariable*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventsVariable** dpv(CSimLabVREventsVariable** _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static CSimLabVREventResponseSystem*** dpy(CSimLabVREventResponseSystem*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventResponseSystem** dpz(CSimLabVREventResponseSystem** _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static CSimLabVREventResponse*** dqc(CSimLabVREventResponse*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabVREventResponse** dqd(CSimLabVREventResponse** _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static CSimLabAction** dqg(CSimLabAction** _Arg)
	{
		return _Arg;
	}

	internal unsafe static jy* dqi(jy** _Val, jy** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (jy*)oldValue;
	}

	internal unsafe static void dqk(jy** _Obj)
	{
	}

	internal unsafe static char** dql(char** _Arg)
	{
		return _Arg;
	}

	internal unsafe static sbyte** dqm(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static jy** dqn(jy** _Val)
	{
		return _Val;
	}

	internal unsafe static void* dqo(jy** _It)
	{
		return _It;
	}

	internal unsafe static jy** dqp(jy** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dqq(lz** _Obj, lz** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dqr(ly** _Obj, ly** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dqs(lx** _Obj, lx** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dqt(lw** _Obj, lw** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dqu(lv** _Obj, lv** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dqv(lu** _Obj, lu** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dqw(lt** _Obj, lt** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dqx(ls** _Obj, ls** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dqy(lr** _Obj, lr** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static gp* dra(gp* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Size helpers that match the node allocators: drb uses 56 bytes like dmg, dre 64 like dmo and
	/// drl 96 like dnm, each with the same cap.
	/// </summary>
	internal static ulong drb(ulong _Count)
	{
		if (_Count > 329406144173384850L)
		{
			cif();
		}
		return _Count * 56;
	}

	internal unsafe static gu* drc(gu* _Val)
	{
		return _Val;
	}

	internal unsafe static gx* drd(gx* _Val)
	{
		return _Val;
	}

	internal static ulong dre(ulong _Count)
	{
		if (_Count > 288230376151711743L)
		{
			cif();
		}
		return _Count * 64;
	}

	internal unsafe static ha* drf(ha* _Val)
	{
		return _Val;
	}

	internal unsafe static hd* drg(hd* _Val)
	{
		return _Val;
	}

	internal unsafe static hi* drh(hi* _Val)
	{
		return _Val;
	}

	internal unsafe static hl* dri(hl* _Val)
	{
		return _Val;
	}

	internal unsafe static ho* drj(ho* _Val)
	{
		return _Val;
	}

	internal unsafe static hr* drk(hr* _Val)
	{
		return _Val;
	}

	internal static ulong drl(ulong _Count)
	{
		if (_Count > 192153584101141162L)
		{
			cif();
		}
		return _Count * 96;
	}

	/// <summary>
	/// Passes the first 8 bytes of f as a value, together with f viewed as gq, to dwk. dvu makes
	/// the identical call, and dsb/dvw, dsf/dvx, dsj/dvy, dsn/dvz, dst/dwb, dsx/dwc, dtb/dwd and
	/// dtf/dwe pair up the same way.
	/// </summary>
	internal unsafe static lr* drv(ep* f, mj* _Val)
	{
		return dwk((gq*)f, (ulong)(*(long*)f), _Val);
	}

	internal unsafe static mj* drx(mj* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Destroys the UUID at _Ptr with efz but does not free its memory, and ignores the first
	/// argument. dse, dsm, dsq, dsw, dta and dte do the same. dti does this for strings with egd.
	/// </summary>
	internal unsafe static void dry(gq* __unnamed000, mj* _Ptr)
	{
		efz((CSimLabUUID*)_Ptr);
	}

	internal unsafe static CSimLabVREventsDiagram** drz(CSimLabVREventsDiagram** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Writes the pointer value held at f into the slot at _Ptr. dss, dtk, dtm and dto do the same
	/// for other pointer element types.
	/// </summary>
	internal unsafe static void dsa(gs* __unnamed000, CSimLabVREventsDiagram** _Ptr, CSimLabVREventsDiagram** f)
	{
		*(long*)_Ptr = *(long*)f;
	}

	internal unsafe static ls* dsb(er* f, mk* _Val)
	{
		return dwm((gv*)f, (ulong)(*(long*)f), _Val);
	}

	internal unsafe static mk* dsd(mk* _Val)
	{
		return _Val;
	}

	internal unsafe static void dse(gv* __unnamed000, mk* _Ptr)
	{
		efz((CSimLabUUID*)_Ptr);
	}

	internal unsafe static lt* dsf(es* f, ml* _Val)
	{
		return dwo((gy*)f, (ulong)(*(long*)f), _Val);
	}

	internal unsafe static ml* dsh(ml* _Val)
	{
		return _Val;
	}

	internal unsafe static lu* dsj(et* f, mm* _Val)
	{
		return dwq((hb*)f, (ulong)(*(long*)f), _Val);
	}

	internal unsafe static mm* dsl(mm* _Val)
	{
		return _Val;
	}

	internal unsafe static void dsm(hb* __unnamed000, mm* _Ptr)
	{
		efz((CSimLabUUID*)_Ptr);
	}

	internal unsafe static lv* dsn(eu* f, mn* _Val)
	{
		return dws((he*)f, (ulong)(*(long*)f), _Val);
	}

	internal unsafe static mn* dsp(mn* _Val)
	{
		return _Val;
	}

	internal unsafe static void dsq(he* __unnamed000, mn* _Ptr)
	{
		efz((CSimLabUUID*)_Ptr);
	}

	internal unsafe static CSimLabVREventResponseSystemGroup** dsr(CSimLabVREventResponseSystemGroup** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dss(hg* __unnamed000, CSimLabVREventResponseSystemGroup** _Ptr, CSimLabVREventResponseSystemGroup** f)
	{
		*(long*)_Ptr = *(long*)f;
	}

	internal unsafe static lw* dst(ew* f, mo* _Val)
	{
		return dwu((hj*)f, (ulong)(*(long*)f), _Val);
	}

	internal unsafe static mo* dsv(mo* _Val)
	{
		return _Val;
	}

	internal unsafe static void dsw(hj* __unnamed000, mo* _Ptr)
	{
		efz((CSimLabUUID*)_Ptr);
	}

	internal unsafe static lx* dsx(ex* f, mp* _Val)
	{
		return dww((hm*)f, (ulong)(*(long*)f), _Val);
	}

	internal unsafe static mp* dsz(mp* _Val)
	{
		return _Val;
	}

	internal unsafe static void dta(hm* __unnamed000, mp* _Ptr)
	{
		efz((CSimLabUUID*)_Ptr);
	}

	internal unsafe static ly* dtb(ey* f, mq* _Val)
	{
		return dwy((hp*)f, (ulong)(*(long*)f), _Val);
	}

	internal unsafe static mq* dtd(mq* _Val)
	{
		return _Val;
	}

	internal unsafe static void dte(hp* __unnamed000, mq* _Ptr)
	{
		efz((CSimLabUUID*)_Ptr);
	}

	internal unsafe static lz* dtf(ez* f, CSimLabString* _Val)
	{
		return dxa((hs*)f, (ulong)(*(long*)f), _Val);
	}

	internal unsafe static CSimLabString* dth(CSimLabString* _Val)
	{
		return _Val;
	}

	internal unsafe static void dti(hs* __unnamed000, CSimLabString* _Ptr)
	{
		egd(_Ptr);
	}

	internal unsafe static CSimLabVREventsVariable** dtj(CSimLabVREventsVariable** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dtk(hu* __unnamed000, CSimLabVREventsVariable** _Ptr, CSimLabVREventsVariable** f)
	{
		*(long*)_Ptr = *(long*)f;
	}

	internal unsafe static CSimLabVREventResponseSystem** dtl(CSimLabVREventResponseSystem** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dtm(hw* __unnamed000, CSimLabVREventResponseSystem** _Ptr, CSimLabVREventResponseSystem** f)
	{
		*(long*)_Ptr = *(long*)f;
	}

	internal unsafe static CSimLabVREventResponse** dtn(CSimLabVREventResponse** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dto(hy* __unnamed000, CSimLabVREventResponse** _Ptr, CSimLabVREventResponse** f)
	{
		*(long*)_Ptr = *(long*)f;
	}

	internal unsafe static CSimLabAction* dtp(CSimLabAction* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Unlike the plain pointer slots, an action slot is filled by calling eeh with the destination
	/// and the source, not by copying 8 bytes.
	/// </summary>
	internal unsafe static void dtq(ia* __unnamed000, CSimLabAction* _Ptr, CSimLabAction* f)
	{
		eeh(_Ptr, f);
	}

	internal unsafe static CSimLabID* dtr(CSimLabID* _Val)
	{
		return _Val;
	}

	internal unsafe static lz** dtt(lz** _Val)
	{
		return _Val;
	}

	internal unsafe static void* dtu(lz** _It)
	{
		return _It;
	}

	internal unsafe static lz** dtv(lz** _Arg)
	{
		return _Arg;
	}

	internal unsafe static ly** dtw(ly** _Val)
	{
		return _Val;
	}

	internal unsafe static void* dtx(ly** _It)
	{
		return _It;
	}

	internal unsafe static ly** dty(ly** _Arg)
	{
		return _Arg;
	}

	internal unsafe static lx** dtz(lx** _Val)
	{
		return _Val;
	}

	internal unsafe static void* dua(lx** _It)
	{
		return _It;
	}

	internal unsafe static lx** dub(lx** _Arg)
	{
		return _Arg;
	}

	internal unsafe static lw** duc(lw** _Val)
	{
		return _Val;
	}

	internal unsafe static void* dud(lw** _It)
	{
		return _It;
	}

	internal unsafe static lw** due(lw** _Arg)
	{
		return _Arg;
	}

	internal unsafe static lv** duf(lv** _Val)
	{
		return _Val;
	}

	internal unsafe static void* dug(lv** _It)
	{
		return _It;
	}

	internal unsafe static lv** duh(lv** _Arg)
	{
		return _Arg;
	}

	internal unsafe static lu** dui(lu** _Val)
	{
		return _Val;
	}

	internal unsafe static void* duj(lu** _It)
	{
		return _It;
	}

	internal unsafe static lu** duk(lu** _Arg)
	{
		return _Arg;
	}

	internal unsafe static lt** dul(lt** _Val)
	{
		return _Val;
	}

	internal unsafe static void* dum(lt** _It)
	{
		return _It;
	}

	internal unsafe static lt** dun(lt** _Arg)
	{
		return _Arg;
	}

	internal unsafe static ls** duo(ls** _Val)
	{
		return _Val;
	}

	internal unsafe static void* dup(ls** _It)
	{
		return _It;
	}

	internal unsafe static ls** duq(ls** _Arg)
	{
		return _Arg;
	}

	internal unsafe static lr** dur(lr** _Val)
	{
		return _Val;
	}

	internal unsafe static void* dus(lr** _It)
	{
		return _It;
	}

	internal unsafe static lr** dut(lr** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Runs the UUID destructor and frees the 24-byte block only when bit 0 of flags is set.
	/// Otherwise the memory stays with its owner, such as a container slot.
	/// </summary>
	internal unsafe static void* duu(mj* f, uint flags)
	{
		efz((CSimLabUUID*)f);
		// Example: flags 1 or 3 destroy and free the block, while flags 0 or 2 only destroy it.
		// duv through dvb behave identically.
		if ((flags & 1) != 0)
		{
			delete(f, 24uL);
		}
		return f;
	}

	internal unsafe static void* duv(mk* f, uint flags)
	{
		efz((CSimLabUUID*)f);
		if ((flags & 1) != 0)
		{
			delete(f, 24uL);
		}
		return f;
	}

	internal unsafe static void* dux(mm* f, uint flags)
	{
		efz((CSimLabUUID*)f);
		if ((flags & 1) != 0)
		{
			delete(f, 24uL);
		}
		return f;
	}

	internal unsafe static void* duy(mn* f, uint flags)
	{
		efz((CSimLabUUID*)f);
		if ((flags & 1) != 0)
		{
			delete(f, 24uL);
		}
		return f;
	}

	internal unsafe static void* duz(mo* f, uint flags)
	{
		efz((CSimLabUUID*)f);
		if ((flags & 1) != 0)
		{
			delete(f, 24uL);
		}
		return f;
	}

	internal unsafe static void* dva(mp* f, uint flags)
	{
		efz((CSimLabUUID*)f);
		if ((flags & 1) != 0)
		{
			delete(f, 24uL);
		}
		return f;
	}

	internal unsafe static void* dvb(mq* f, uint flags)
	{
		efz((CSimLabUUID*)f);
		if ((flags & 1) != 0)
		{
			delete(f, 24uL);
		}
		return f;
	}

	/// <summary>
	/// The same pattern for a 64-byte string: destroy it, then free the block only when bit 0 is
	/// set.
	/// </summary>
	internal unsafe static void* dvc(CSimLabString* f, uint flags)
	{
		egd(f);
		if ((flags & 1) != 0)
		{
			delete(f, 64uL);
		}
		return f;
	}

	/// <summary>
	/// Destroys without freeing, the same as duu with bit 0 clear. dve through dvk do the same for
	/// their UUID types.
	/// </summary>
	internal unsafe static void dvd(mj* f)
	{
		efz((CSimLabUUID*)f);
	}

	internal unsafe static void dve(mk* f)
	{
		efz((CSimLabUUID*)f);
	}

	internal unsafe static void dvg(mm* f)
	{
		efz((CSimLabUUID*)f);
	}

	internal unsafe static void dvh(mn* f)
	{
		efz((CSimLabUUID*)f);
	}

	internal unsafe static void dvi(mo* f)
	{
		efz((CSimLabUUID*)f);
	}

	internal unsafe static void dvj(mp* f)
	{
		efz((CSimLabUUID*)f);
	}

	internal unsafe static void dvk(mq* f)
	{
		efz((CSimLabUUID*)f);
	}

	internal unsafe static void dvl(gp* f, lr* _Ptr)
	{
	}

	internal unsafe static void dvm(gu* f, ls* _Ptr)
	{
	}

	internal unsafe static void dvn(gx* f, lt* _Ptr)
	{
	}

	internal unsafe static void dvo(ha* f, lu* _Ptr)
	{
	}

	internal unsafe static void dvp(hd* f, lv* _Ptr)
	{
	}

	internal unsafe static void dvq(hi* f, lw* _Ptr)
	{
	}

	internal unsafe static void dvr(hl* f, lx* _Ptr)
	{
	}

	internal unsafe static void dvs(ho* f, ly* _Ptr)
	{
	}

	internal unsafe static void dvt(hr* f, lz* _Ptr)
	{
	}

	internal unsafe static lr* dvu(ep* f, mj* n)
	{
		return dwk((gq*)f, (ulong)(*(long*)f), n);
	}

	/// <summary>
	/// Returns the address it was given, typed as void*. dwa, dwf, dwg, dwh and dwi do the same.
	/// </summary>
	internal unsafe static void* dvv(CSimLabVREventsDiagram** _It)
	{
		return _It;
	}

	internal unsafe static ls* dvw(er* f, mk* n)
	{
		return dwm((gv*)f, (ulong)(*(long*)f), n);
	}

	internal unsafe static lt* dvx(es* f, ml* n)
	{
		return dwo((gy*)f, (ulong)(*(long*)f), n);
	}

	internal unsafe static lu* dvy(et* f, mm* n)
	{
		return dwq((hb*)f, (ulong)(*(long*)f), n);
	}

	internal unsafe static lv* dvz(eu* f, mn* n)
	{
		return dws((he*)f, (ulong)(*(long*)f), n);
	}

	internal unsafe static void* dwa(CSimLabVREventResponseSystemGroup** _It)
	{
		return _It;
	}

	internal unsafe static lw* dwb(ew* f, mo* n)
	{
		return dwu((hj*)f, (ulong)(*(long*)f), n);
	}

	internal unsafe static lx* dwc(ex* f, mp* n)
	{
		return dww((hm*)f, (ulong)(*(long*)f), n);
	}

	internal unsafe static ly* dwd(ey* f, mq* n)
	{
		return dwy((hp*)f, (ulong)(*(long*)f), n);
	}

	internal unsafe static lz* dwe(ez* f, CSimLabString* n)
	{
		return dxa((hs*)f, (ulong)(*(long*)f), n);
	}

	internal unsafe static void* dwf(CSimLabVREventsVariable** _It)
	{
		return _It;
	}

	internal unsafe static void* dwg(CSimLabVREventResponseSystem** _It)
	{
		return _It;
	}

	internal unsafe static void* dwh(CSimLabVREventResponse** _It)
	{
		return _It;
	}

	internal unsafe static void* dwi(CSimLabAction* _It)
	{
		return _It;
	}

	internal unsafe static mj* dwj(mj* _Arg)
	{
		return _Arg;
	}

	internal unsafe static mk* dwl(mk* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ml* dwn(ml* _Arg)
	{
		return _Arg;
	}

	internal unsafe static mm* dwp(mm* _Arg)
	{
		return _Arg;
	}

	internal unsafe static mn* dwr(mn* _Arg)
	{
		return _Arg;
	}

	internal unsafe static mo* dwt(mo* _Arg)
	{
		return _Arg;
	}

	internal unsafe static mp* dwv(mp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static mq* dwx(mq* _Arg)
	{
		return _Arg;
	}

	internal unsafe static CSimLabString* dwz(CSimLabString* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void dyv(lr** _Obj, lr** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dyx(ls** _Obj, ls** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dyz(lt** _Obj, lt** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dzb(lu** _Obj, lu** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dzd(lv** _Obj, lv** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dzf(lw** _Obj, lw** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dzh(lx** _Obj, lx** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	internal unsafe static void dzj(ly** _Obj, ly** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	/// <summary>
	/// Fills the string slot at _Ptr by calling ega with the slot and the source string. It is the
	/// counterpart of dti.
	/// </summary>
	internal unsafe static void dzk(hs* __unnamed000, CSimLabString* _Ptr, CSimLabString* f)
	{
		ega(_Ptr, f);
	}

	internal unsafe static void dzl(lz** _Obj, lz** f)
	{
		*(long*)_Obj = *(long*)f;
	}

	/// <summary>
	/// Same exchange as doc, but with a void** source. dzn through dzu repeat it, and each returns
	/// the old pointer to the caller.
	/// </summary>
	internal unsafe static lz* dzm(lz** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lz*)oldValue;
	}

	internal unsafe static ly* dzn(ly** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (ly*)oldValue;
	}

	internal unsafe static lx* dzo(lx** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lx*)oldValue;
	}

	internal unsafe static lw* dzp(lw** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lw*)oldValue;
	}

	internal unsafe static lv* dzq(lv** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lv*)oldValue;
	}

	internal unsafe static lu* dzr(lu** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lu*)oldValue;
	}

	internal unsafe static lt* dzs(lt** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lt*)oldValue;
	}

	internal unsafe static ls* dzt(ls** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (ls*)oldValue;
	}

	internal unsafe static lr* dzu(lr** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (lr*)oldValue;
	}

	/// <summary>
	/// Returns the same address typed as void*. eaf through eat do the same for the other element
	/// types.
	/// </summary>
	internal unsafe static void* ead(mj* _It)
	{
		return _It;
	}

	internal unsafe static lr** eae(lr** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* eaf(mk* _It)
	{
		return _It;
	}

	internal unsafe static ls** eag(ls** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* eah(ml* _It)
	{
		return _It;
	}

	internal unsafe static lt** eai(lt** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* eaj(mm* _It)
	{
		return _It;
	}

	internal unsafe static lu** eak(lu** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* eal(mn* _It)
	{
		return _It;
	}

	internal unsafe static lv** eam(lv** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* ean(mo* _It)
	{
		return _It;
	}

	internal unsafe static lw** eao(lw** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* eap(mp* _It)
	{
		return _It;
	}

	internal unsafe static lx** eaq(lx** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* ear(mq* _It)
	{
		return _It;
	}

	internal unsafe static ly** eas(ly** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* eat(CSimLabString* _It)
	{
		return _It;
	}

	internal unsafe static lz** eau(lz** _Arg)
	{
		return _Arg;
	}

	internal static void eaw(Exception innerException, Exception nestedException)
	{
		// Always throws, carrying the original exception and the cleanup exception together. eca
		// calls this when undoing a failed load throws.
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void eax(string errorMessage)
	{
		// Both eax overloads always throw ModuleLoadException. ecd uses the two-argument overload
		// so that the original exception stays attached.
		throw new ModuleLoadException(errorMessage);
	}

	internal static void eax(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	internal static void eay(EventHandler handler)
	{
		// ebu registers ebz through this, which is how the unload cleanup is hooked up.
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Managed code must not run while the native DLL entry is handling process attach or detach,
	/// because the loader lock is held. Any other reason code counts as safe.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		const uint DllProcessDetach = 0;
		const uint DllProcessAttach = 1;
		switch (__scrt_native_dllmain_reason)
		{
		case DllProcessDetach:
		case DllProcessAttach:
			return false;
		default:
			return true;
		}
	}

	/// <summary>
	/// The empty try with work in the finally is the pattern that keeps the body from being
	/// interrupted by a thread abort.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static int ebc(void* cookie)
	{
		try
		{
		}
		finally
		{
			GC.KeepAlive(int.MaxValue);
		}
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ebf()
	{
		// True when ebd() holds and ced is false, or when ebe() holds, cej is false and native
		// startup has not begun. ebx clears ced and cej and can reset the startup state, which can
		// make this true again.
		return (ebd() && !ced) || (ebe() && !cej && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_not_started);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ebg()
	{
		// Reports ceb unchanged.
		return ceb;
	}

	internal static void ebi()
	{
		// With cef at 0, ebz skips its cleanup.
		cef = 0;
	}

	internal static void ebj()
	{
		// Clearing cdw re-arms the once-only guard in ebz.
		cdw = 0;
	}

	internal static void ebk()
	{
		ceh = false;
	}

	internal static void ebl()
	{
		// ebl, ebm, ebn and ebo each put one Progress field back to READY.
		cei = Progress.READY;
	}

	internal static void ebm()
	{
		cdy = Progress.READY;
	}

	internal static void ebn()
	{
		cek = Progress.READY;
	}

	internal static void ebo()
	{
		cea = Progress.READY;
	}

	[SecuritySafeCritical]
	internal unsafe static void ebq(LanguageSupport* f)
	{
		// The message is stored before ebh runs, so ece returns this text if ebh fails.
		ecf((qy*)f, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ebh();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void ebu(LanguageSupport* f)
	{
		ecf((qy*)f, "The C++ module failed to load during registration for the unload events.\n");
		// After storing its own message, this registers ebz so that unloading triggers the cleanup
		// path.
		eay(ebz);
	}

	[SecurityCritical]
	internal static void ebw()
	{
		// ebz and eca call this for each accepted unload or rollback, before checking whether cee
		// reached zero.
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callbacks, then resets the startup flags. It calls _cexit and resets the
	/// native startup state only when ceg shows native startup was done here, so a later load can
	/// initialize again.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int ebx(void* cookie)
	{
		_exit_callback();
		ced = false;
		if (ceg)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_not_started;
			ceg = false;
		}
		// ced and cej are cleared whether or not ceg was set. This lets the first branch of ebf
		// pass again, and the second branch too once the startup state is back to not started.
		cej = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[PrePrepareMethod]
	internal static void ebz(object sender, EventArgs e)
	{
		// Runs unload cleanup at most once. The Interlocked.Exchange on cdw admits only the first
		// caller, and cef must be nonzero to show that initialization finished.
		if (cef != 0 && Interlocked.Exchange(ref cdw, 1) == 0)
		{
			// The decrement is read before ebw runs, so only the caller that brings cee to zero
			// performs the final eby teardown.
			bool reachedZero = Interlocked.Decrement(ref cee) == 0;
			// ebw runs for every caller that passes the guard, whether or not cee reached zero.
			ebw();
			if (reachedZero)
			{
				eby();
			}
		}
	}

	/// <summary>
	/// Undoes a partial load. If cleanup itself throws, both exceptions are wrapped together so the
	/// original cause is not lost.
	/// </summary>
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void eca(LanguageSupport* f, Exception innerException)
	{
		try
		{
			// Uses the same decrement, ebw, eby order as ebz, but without the cdw or cef checks,
			// since it runs only after ecd's own increment.
			bool reachedZero = Interlocked.Decrement(ref cee) == 0;
			ebw();
			if (reachedZero)
			{
				eby();
			}
		}
		catch (Exception nestedException)
		{
			// Passing both exceptions keeps the cause of the load failure visible alongside the
			// cleanup failure.
			eaw(innerException, nestedException);
		}
	}

	[SecurityCritical]
	internal unsafe static LanguageSupport* ecb(LanguageSupport* f)
	{
		// Allocates the message handle slot. ecb must run before ecd, because the ecf calls in ecd
		// read that slot.
		ech((qy*)f);
		return f;
	}

	[SecurityCritical]
	internal unsafe static void ecc(LanguageSupport* f)
	{
		// Frees the handle through ecg. After this, ece and ecf can no longer be used on the same
		// slot.
		ecg((qy*)f);
	}

	/// <summary>
	/// Loads the module. The increment of cee sits inside a finally block so that it cannot be cut
	/// short halfway. incremented records that it happened, so a failure undoes it through eca exactly
	/// once before the load exception is rethrown.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void ecd(LanguageSupport* f)
	{
		bool incremented = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// Storing the general message first means that a failure before any step stores its
			// own message still reports this text.
			ecf((qy*)f, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref cee);
				incremented = true;
			}
			// ebv runs only after the increment, so any failure inside it reaches the catch with
			// incremented set.
			ebv(f);
		}
		catch (Exception innerException)
		{
			if (incremented)
			{
				// A failure before the increment skips eca, so cee is never decremented without a
				// matching increment.
				eca(f, innerException);
			}
			// The message is the one stored last by ecf, so it names the step that was running
			// when the load failed.
			eax(ece((qy*)f), innerException);
		}
	}

	/// <summary>
	/// The slot holds a GCHandle as a raw integer. ech must have filled it and ecg must not have
	/// run yet.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string ece(qy* f)
	{
		// Reads the raw value in the slot and converts it back to a GCHandle. A slot cleared by
		// ecg holds zero, and converting zero fails.
		IntPtr ptr = new IntPtr(*(long*)f);
		GCHandle gCHandle = (GCHandle)ptr;
		return (string)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static qy* ecf(qy* f, string t)
	{
		IntPtr ptr = new IntPtr(*(long*)f);
		GCHandle gCHandle = (GCHandle)ptr;
		// Changes the target of the existing handle, so the value in the slot stays the same
		// across calls.
		gCHandle.Target = t;
		return f;
	}

	/// <summary>
	/// Frees the handle and sets the slot to zero, so a second call fails instead of freeing a
	/// stale handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void ecg(qy* f)
	{
		IntPtr ptr = new IntPtr(*(long*)f);
		GCHandle gCHandle = (GCHandle)ptr;
		// Free releases the handle, and the slot is zeroed right after so that no stale value
		// remains.
		gCHandle.Free();
		*(long*)f = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static qy* ech(qy* f)
	{
		// GCHandle.Alloc without a type gives a normal handle. Its null target makes ece return
		// null until ecf stores a message.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)f = (long)intPtr.ToPointer();
		return f;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal unsafe static void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
	{
		// Widens count to ulong for the other overload. count must not be negative, because a
		// negative int converts to a value near 2^64.
		__ehvec_dtor(ptr, size, (ulong)count, destructor);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType ecj()
	{
		// cgm holds the raw handle value. A null cgm returns null instead of a boxed handle.
		if (cgm != null)
		{
			IntPtr value = new IntPtr(cgm);
			return (ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void eck(object value)
	{
		// cgm is cleared before ecl receives the new object.
		cgm = null;
		ecl(value);
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool eco()
	{
		int result;
		// The int and byte steps only turn the null check on ecm() into a bool.
		if (ecm() == null)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return (byte)result != 0;
	}

	/// <summary>
	/// Reference-counts the lock object. The first user creates it and resets cgn; ecq releases it
	/// through ecn when the count returns to zero.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ecp()
	{
		if (!eco())
		{
			// The first user creates the lock object and zeroes the count before the increment
			// below.
			eck(new object());
			cgn = 0;
		}
		// Example: two ecp calls leave cgn at 2. The first ecq brings it to 1 and the second to 0,
		// which calls ecn.
		cgn++;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ecq()
	{
		cgn--;
		// Only an exact zero releases the lock object, so each ecq must pair with an earlier ecp.
		if (cgn == 0)
		{
			ecn();
		}
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ecr()
	{
		// Locks on the object that ecm returns. ecs must run on the same thread to release the
		// lock, as Monitor requires.
		Monitor.Enter(ecm());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ecs()
	{
		Monitor.Exit(ecm());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ect()
	{
		bool result = false;
		// Enters the lock only when the lock object exists, and reports whether it did. A false
		// result means there is no lock to release with ecu.
		if (eco())
		{
			ecr();
			result = true;
		}
		return result;
	}

	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	[DebuggerStepThrough]
	internal static bool ecu()
	{
		bool result = false;
		// Mirror of ect: exits only when the lock object exists, and reports whether it did.
		if (eco())
		{
			ecs();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ecv()
	{
		// Adds a lock user first, which creates the object if needed, then reports whether the
		// object exists.
		ecp();
		return eco();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ecw()
	{
		// Undoes one ecv by removing one lock user.
		ecq();
	}

	/// <summary>
	/// Sets up a 256-byte block of exit callbacks, which holds 32 function pointers of 8 bytes
	/// each. The base pointer is stored encoded with EncodePointer and must be decoded before use.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		// ecv adds a lock user before the check, so each call raises cgn by one until a matching
		// ecq or ecw.
		if (ecv() == flag)
		{
			cgk = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
			// cgo starts with the same encoded value as cgk, so the list begins empty.
			cgo = (delegate*<void>*)(nint)cgk;
			// 32 entries, because the 256-byte block holds 32 pointers of 8 bytes each.
			cgl = 32uL;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// The app-domain exit list is sized the same way, 256 bytes for 32 entries. It returns 1 even
	/// when no list was created.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		bool flag = true;
		if (ecv() == flag)
		{
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle ecx()
	{
		// The module that defines ThisModule, the one whose metadata ecy resolves against.
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ecy(delegate*<void*> methodToken)
	{
		// The pointer value is read as a 32-bit metadata token, resolved to a method in this
		// module and replaced by that method's native entry point.
		IntPtr functionPointer = ecx().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
