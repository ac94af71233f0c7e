/*
 * Forwards a managed request to tessellate a Brep into a native geometry kernel, and supplies the
 * managed-side helpers that the native structures rely on. TeltaZoBrepTessellator.Tessellate
 * unwraps the Brep into its native pointer and passes it, with the settings, part name and
 * progress range, to another Tessellate overload. Module1 gathers extern imports for freeing
 * native memory and releasing attributes, trim loops and loggers, and pointer-based helpers built
 * on them. These helpers cover linear index searches and copy and clear wrappers over native
 * lists, fixed type ids and flags per attribute kind, one-byte flags, and owning pointer slots
 * with set, take, replace and reset operations. Scene-node ids and message delegates sit behind
 * GCHandles whose raw value is kept in a native slot, so Alloc must come before Set or Get, and
 * Free ends the handle's use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Tessellation;
using Daldarix.Tessellators.TeltaZo;

using Microsoft.VisualC;

namespace Daldarix.Tessellators.TeltaZo
{
	public partial class TeltaZoBrepTessellator
	{
		public TeltaZoBrepTessellator()
		{
		}

		/// <summary>
		/// Does no work of its own: it swaps the managed Brep for the pointer from brep.GetIwBrep()
		/// and passes the progress delegate and the initialProgress to finalProgress range through
		/// unchanged.
		/// </summary>
		public unsafe Daldarix.Exchange.Scene.Types.MeshData Tessellate(Brep brep, Exchange.Tessellation.NurbsSurfaceDataTessellationSettings settings, string partName, ProgressReportDelegate progressReportDelegate, float initialProgress, float finalProgress)
		{
			return Tessellate(brep.GetIwBrep(), settings, partName, progressReportDelegate, initialProgress, finalProgress);
		}
	}
	/// <summary>
	/// Declares only an empty parameterless constructor, as do the two translator classes that
	/// follow.
	/// </summary>
	internal class IwNurbsCurveTranslator
	{
		public IwNurbsCurveTranslator()
		{
		}
	}
	internal class IwNurbsSurfaceTranslator
	{
		public IwNurbsSurfaceTranslator()
		{
		}
	}
	internal class IwMeshTranslator
	{
		public IwMeshTranslator()
		{
		}
	}
}

/// <summary>
/// Has no fields of its own; CopyAssign hands both pointers to Module1.evx in the order given, so
/// callers must keep the argument order that evx expects.
/// </summary>
[NativeCppClass]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct NativeCopyable
{
	[SpecialName]
	public unsafe static void CopyAssign(NativeCopyable* a, NativeCopyable* b)
	{
		Module1.evx(a, b);
	}
}
/// <summary>
/// SwapWith passes its two pointers to Module1.ilb unchanged.
/// </summary>
[DebugInfoInPDB]
[NativeCppClass]
[MiscellaneousBits(64)]
internal struct NativeSwappable
{
	[SpecialName]
	public unsafe static void SwapWith(NativeSwappable* a, NativeSwappable* b)
	{
		Module1.ilb(a, b);
	}
}

/// <summary>
/// StructLayout fixes the size at 24 bytes, room for three doubles, while only one double field is
/// declared, so the other 16 bytes are reachable only through raw pointers or the native helpers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
[NativeCppClass]
internal struct IwVector3d
{
	/// <summary>
	/// Occupies the first 8 bytes of the 24-byte block.
	/// </summary>
	private double storage;

	/// <summary>
	/// CopyFrom forwards a, then b, to Module1.eyu, and Reset hands the vector to Module1.eyv.
	/// </summary>
	[SpecialName]
	public unsafe static void CopyFrom(IwVector3d* a, IwVector3d* b)
	{
		Module1.eyu(a, b);
	}

	[SpecialName]
	public unsafe static void Reset(IwVector3d* a)
	{
		Module1.eyv(a);
	}
}

internal partial class Module1
{
	/// <summary>
	/// DestroySewCallBack, DestroySew and DestroySingularity call this after their cleanup step,
	/// but only when bit 0 of their flag argument is set.
	/// </summary>
	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void delete(void* p0);

	/// <summary>
	/// Called here only by DestroyOrTyList, which uses it instead of delete to release the list's
	/// memory.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void FreeRaw(void* p0);

	/// <summary>
	/// Common release entry for attribute kinds; ReleaseDoubleAttribute and
	/// ReleaseTransformAttribute cast their typed pointers to IwAttribute* before calling it.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void ReleaseAttribute(IwAttribute* p0);

	/// <summary>
	/// DestroyTrimLoop calls this first and only afterwards, if asked, frees the memory through
	/// FreeRawHandle.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void ReleaseTrimLoop(HwTSLibTrimLoop2d* p0);

	/// <summary>
	/// Takes the condition as an int; the managed bool overload further down converts true to 1 and
	/// false to 0 before calling it.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void hw_assert(int p0, sbyte* p1, uint p2);

	/// <summary>
	/// ReleaseNullLogger reaches this through a cast to the abstract logger pointer.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void ReleaseLogger(HwAbstractMessageLogger* p0);

	/// <summary>
	/// Frees memory for DestroyTrimLoop and DestroyTessSurface.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void FreeRawHandle(void* p0);

	/// <summary>
	/// Linear search by pointer identity. hnc(a) is read again as the bound on every pass, and each
	/// element from hni(a, index) is compared with pObjToFind. On the first match the index is
	/// written to *nFoundIndex and 1 is returned. Otherwise 0 is returned and *nFoundIndex is left
	/// unchanged, so callers must check the result before reading it. Example: in a three-element
	/// list whose second entry matches, indexes 0 and 1 are tested and 1 is written.
	/// </summary>
	internal unsafe static int FindTrimSurfaceIndex(TrimSurfaceCacheList* a, IwTrimSrfCache* pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < hnc(a))
			{
				IwTrimSrfCache* element = hni(a, index);
				// Only addresses are compared, so two distinct objects with equal contents never
				// match.
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	/// <summary>
	/// Passes 0 to hof; it takes a PolyFaceListHandle, not the PolyFaceList that ClearPolyFaceList
	/// uses.
	/// </summary>
	internal unsafe static void ClearPolyFaces(PolyFaceListHandle* a)
	{
		hof(a, 0u);
	}

	/// <summary>
	/// Runs hpf on a before hpo(a, src), and returns a so the call can be chained like an
	/// assignment; every Copy helper below follows this two-step order.
	/// </summary>
	internal unsafe static PolyFaceList* CopyPolyFaces(PolyFaceList* a, PolyFaceList* src)
	{
		hpf(a);
		hpo(a, src);
		return a;
	}

	internal unsafe static void ClearPolyFaceList(PolyFaceList* a)
	{
		hpd(a, 0u);
	}

	/// <summary>
	/// Same pointer-identity search as FindTrimSurfaceIndex, with hpb as the bound and hph fetching
	/// elements.
	/// </summary>
	internal unsafe static int FindPolyFaceIndex(PolyFaceList* a, IwPolyFace* pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < hpb(a))
			{
				IwPolyFace* element = hph(a, index);
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	internal unsafe static PolyBrepList* CopyPolyBreps(PolyBrepList* a, PolyBrepList* src)
	{
		hqi(a);
		hqr(a, src);
		return a;
	}

	internal unsafe static void ClearPolyBreps(PolyBrepList* a)
	{
		hqg(a, 0u);
	}

	/// <summary>
	/// Same search, bounded by hqe with elements from hqk.
	/// </summary>
	internal unsafe static int FindPolyBrepIndex(PolyBrepList* a, IwPolyBrep* pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < hqe(a))
			{
				IwPolyBrep* element = hqk(a, index);
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	internal unsafe static TriangleList* CopyTriangles(TriangleList* a, TriangleList* src)
	{
		hrl(a);
		hru(a, src);
		return a;
	}

	internal unsafe static void ClearTriangles(TriangleList* a)
	{
		hrj(a, 0u);
	}

	/// <summary>
	/// Same search over triangles, bounded by hrh with elements from hrn.
	/// </summary>
	internal unsafe static int FindTriangleIndex(TriangleList* a, IwTriangle* pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < hrh(a))
			{
				IwTriangle* element = hrn(a, index);
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	internal unsafe static PolyEdgeList* CopyPolyEdges(PolyEdgeList* a, PolyEdgeList* src)
	{
		hso(a);
		hsx(a, src);
		return a;
	}

	internal unsafe static void ClearPolyEdges(PolyEdgeList* a)
	{
		hsm(a, 0u);
	}

	/// <summary>
	/// Same search, bounded by hsk with elements from hsq.
	/// </summary>
	internal unsafe static int FindPolyEdgeIndex(PolyEdgeList* a, IwPolyEdge* pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < hsk(a))
			{
				IwPolyEdge* element = hsq(a, index);
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	internal unsafe static PolyLoopList* CopyPolyLoops(PolyLoopList* a, PolyLoopList* src)
	{
		htr(a);
		hua(a, src);
		return a;
	}

	internal unsafe static void ClearPolyLoops(PolyLoopList* a)
	{
		htp(a, 0u);
	}

	/// <summary>
	/// Same search, bounded by htn with elements from htt.
	/// </summary>
	internal unsafe static int FindPolyLoopIndex(PolyLoopList* a, IwPolyLoop* pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < htn(a))
			{
				IwPolyLoop* element = htt(a, index);
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	internal unsafe static PolyVertexList* CopyPolyVertices(PolyVertexList* a, PolyVertexList* src)
	{
		huu(a);
		hvd(a, src);
		return a;
	}

	internal unsafe static void ClearPolyVertices(PolyVertexList* a)
	{
		hus(a, 0u);
	}

	/// <summary>
	/// Same search, bounded by huq with elements from huw.
	/// </summary>
	internal unsafe static int FindPolyVertexIndex(PolyVertexList* a, IwPolyVertex* pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < huq(a))
			{
				IwPolyVertex* element = huw(a, index);
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	internal unsafe static EdgeList* CopyEdges(EdgeList* a, EdgeList* src)
	{
		hvx(a);
		hwg(a, src);
		return a;
	}

	internal unsafe static void ClearEdges(EdgeList* a)
	{
		hvv(a, 0u);
	}

	/// <summary>
	/// Same search, bounded by hvt with elements from hvz.
	/// </summary>
	internal unsafe static int FindEdgeIndex(EdgeList* a, IwEdge* pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < hvt(a))
			{
				IwEdge* element = hvz(a, index);
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	internal unsafe static EdgeuseList* CopyEdgeuses(EdgeuseList* a, EdgeuseList* src)
	{
		hxa(a);
		hxj(a, src);
		return a;
	}

	internal unsafe static void ClearEdgeuses(EdgeuseList* a)
	{
		hwy(a, 0u);
	}

	/// <summary>
	/// Same search, bounded by hww with elements from hxc.
	/// </summary>
	internal unsafe static int FindEdgeuseIndex(EdgeuseList* a, IwEdgeuse* pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < hww(a))
			{
				IwEdgeuse* element = hxc(a, index);
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	/// <summary>
	/// Returns the fixed id 12040 without reading a; GetOrTyTypeId returns the same value.
	/// </summary>
	internal unsafe static int GetTessSurfaceCacheTypeId(TessSurfaceCacheList* a)
	{
		return 12040;
	}

	/// <summary>
	/// Gives 1 at once when t is 12040; any other id is passed to exb with the list viewed as an
	/// IwObject.
	/// </summary>
	internal unsafe static int IsTessSurfaceCacheType(TessSurfaceCacheList* a, int t)
	{
		return (12040 == t) ? 1 : exb((IwObject*)a, t);
	}

	/// <summary>
	/// Same pointer-identity search, bounded by hyt with elements from hzh.
	/// </summary>
	internal unsafe static int FindTessSurfaceCacheIndex(TessSurfaceCacheList* a, IwTessSrfCache* pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < hyt(a))
			{
				IwTessSrfCache* element = hzh(a, index);
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	/// <summary>
	/// Placement form: it ignores the size and returns _Where unchanged, so nothing is allocated
	/// here and the caller must supply a large enough buffer.
	/// </summary>
	internal unsafe static void* @new(ulong __unnamed000, void* _Where)
	{
		return _Where;
	}

	/// <summary>
	/// Returns a and never reads b.
	/// </summary>
	internal unsafe static IwSewCallBack* SelectSewCallBack(IwSewCallBack* a, IwSewCallBack* b)
	{
		return a;
	}

	/// <summary>
	/// Runs hzm on the object, then frees it with delete only when bit 0 of b is set: b = 0 leaves
	/// the memory to its owner, b = 1 releases it. The pointer is returned in both cases, so once
	/// freed it must not be dereferenced.
	/// </summary>
	internal unsafe static void* DestroySewCallBack(IwSewCallBack* a, uint b)
	{
		hzm(a);
		if ((b & 1) != 0)
		{
			delete(a);
		}
		return a;
	}

	/// <summary>
	/// Same pattern as DestroySewCallBack, with hzr as the cleanup step.
	/// </summary>
	internal unsafe static void* DestroySew(IwSew* a, uint b)
	{
		hzr(a);
		if ((b & 1) != 0)
		{
			delete(a);
		}
		return a;
	}

	/// <summary>
	/// The MarshalAs U1 attribute marks the parameter as a one-byte bool.
	/// </summary>
	internal unsafe static void hw_assert([MarshalAs(UnmanagedType.U1)] bool should_be_true, sbyte* file, uint line)
	{
		hw_assert(should_be_true ? 1 : 0, file, line);
	}

	/// <summary>
	/// Ignores its argument and returns 1000. The int, bool, double, IwBSplineCurve* and
	/// HwTSLibTrimLoop2d* overloads all do this, the ascii input, ascii output and face sorter
	/// overloads return 1, and the HwStdString overload returns whatever hzw gives.
	/// </summary>
	internal static int HwFOIsOkay(int a)
	{
		return 1000;
	}

	/// <summary>
	/// Also returns 1000, whatever the argument.
	/// </summary>
	internal static int GetDefaultOkayCode(int a)
	{
		return 1000;
	}

	internal static int HwFOIsOkay([MarshalAs(UnmanagedType.U1)] bool a)
	{
		return 1000;
	}

	internal static int HwFOIsOkay(double a)
	{
		return 1000;
	}

	/// <summary>
	/// The only overload whose result depends on its input.
	/// </summary>
	internal unsafe static int HwFOIsOkay(HwStdString* x)
	{
		return hzw(x);
	}

	/// <summary>
	/// Returns 1 rather than the 1000 of the scalar overloads, so callers must not assume one
	/// success value across all overloads.
	/// </summary>
	internal unsafe static int HwFOIsOkay(HwLowLevelAsciiInput* x)
	{
		return 1;
	}

	internal unsafe static int HwFOIsOkay(HwTSLibSimpleReceptacleFaceSorter* x)
	{
		return 1;
	}

	internal unsafe static int HwFOIsOkay(HwLowLevelAsciiOutput* x)
	{
		return 1;
	}

	internal unsafe static int HwFOIsOkay(IwBSplineCurve* x)
	{
		return 1000;
	}

	/// <summary>
	/// Calls iii with zero for all three extra arguments; ClearOrTyList uses iim with a single 0
	/// instead.
	/// </summary>
	internal unsafe static void ClearOrTys(OrTyList* a)
	{
		iii(a, 0, 0L, 0u);
	}

	/// <summary>
	/// Runs ijj, then releases the memory through FreeRaw rather than delete when bit 0 of b is
	/// set.
	/// </summary>
	internal unsafe static void* DestroyOrTyList(OrTyList* a, uint b)
	{
		ijj(a);
		if ((b & 1) != 0)
		{
			FreeRaw(a);
		}
		return a;
	}

	internal unsafe static int HwFOIsOkay(HwTSLibTrimLoop2d* x)
	{
		return 1000;
	}

	/// <summary>
	/// The string attribute kind gives fixed answers: both flags are 0 and the int and double
	/// arrays are null, so callers must test for null before indexing.
	/// </summary>
	internal unsafe static uint GetStringAttributeFlagA(HwTSLibStringAttribute* a)
	{
		return 0u;
	}

	internal unsafe static uint GetStringAttributeFlagB(HwTSLibStringAttribute* a)
	{
		return 0u;
	}

	internal unsafe static int* GetStringAttributeInts(HwTSLibStringAttribute* a)
	{
		return null;
	}

	internal unsafe static double* GetStringAttributeDoubles(HwTSLibStringAttribute* a)
	{
		return null;
	}

	/// <summary>
	/// Constant type id; the seven attribute kinds here use consecutive ids from 12951 to 12957.
	/// </summary>
	internal unsafe static int GetStringAttributeTypeId(HwTSLibStringAttribute* a)
	{
		return 12951;
	}

	/// <summary>
	/// An exact match on 12951 gives 1. Any other t goes to IsAttributeOfType on the base
	/// IwAttribute view, so t = 12952, for example, is decided there and not here.
	/// </summary>
	internal unsafe static int IsStringAttributeType(HwTSLibStringAttribute* a, int t)
	{
		return (12951 == t) ? 1 : IsAttributeOfType((IwAttribute*)a, t);
	}

	/// <summary>
	/// FlagB is the only flag set to 1 for this kind, and the int array and string are null.
	/// </summary>
	internal unsafe static uint GetDoubleAttributeFlagA(HwTSLibDoubleAttribute* a)
	{
		return 0u;
	}

	internal unsafe static uint GetDoubleAttributeFlagB(HwTSLibDoubleAttribute* a)
	{
		return 1u;
	}

	internal unsafe static uint GetDoubleAttributeFlagC(HwTSLibDoubleAttribute* a)
	{
		return 0u;
	}

	internal unsafe static int* GetDoubleAttributeInts(HwTSLibDoubleAttribute* a)
	{
		return null;
	}

	internal unsafe static sbyte* GetDoubleAttributeString(HwTSLibDoubleAttribute* a)
	{
		return null;
	}

	internal unsafe static int GetDoubleAttributeTypeId(HwTSLibDoubleAttribute* a)
	{
		return 12952;
	}

	internal unsafe static int IsDoubleAttributeType(HwTSLibDoubleAttribute* a, int t)
	{
		return (12952 == t) ? 1 : IsAttributeOfType((IwAttribute*)a, t);
	}

	/// <summary>
	/// Casts to the base pointer so the shared ReleaseAttribute import can take it.
	/// </summary>
	internal unsafe static void ReleaseDoubleAttribute(HwTSLibDoubleAttribute* a)
	{
		ReleaseAttribute((IwAttribute*)a);
	}

	/// <summary>
	/// Every accessor of the longs kind is constant: flags 0, doubles and string null, type id
	/// 12953.
	/// </summary>
	internal unsafe static uint GetLongsAttributeFlagA(HwTSLibLongsAttribute* a)
	{
		return 0u;
	}

	internal unsafe static uint GetLongsAttributeFlagB(HwTSLibLongsAttribute* a)
	{
		return 0u;
	}

	internal unsafe static double* GetLongsAttributeDoubles(HwTSLibLongsAttribute* a)
	{
		return null;
	}

	internal unsafe static sbyte* GetLongsAttributeString(HwTSLibLongsAttribute* a)
	{
		return null;
	}

	internal unsafe static int GetLongsAttributeTypeId(HwTSLibLongsAttribute* a)
	{
		return 12953;
	}

	internal unsafe static int IsLongsAttributeType(HwTSLibLongsAttribute* a, int t)
	{
		return (12953 == t) ? 1 : IsAttributeOfType((IwAttribute*)a, t);
	}

	/// <summary>
	/// FlagA is 1 and FlagB is 0, and the string accessor gives null.
	/// </summary>
	internal unsafe static uint GetIgesDoublesFlagA(HwTSLibIgesDoublesAttribute* a)
	{
		return 1u;
	}

	internal unsafe static uint GetIgesDoublesFlagB(HwTSLibIgesDoublesAttribute* a)
	{
		return 0u;
	}

	internal unsafe static sbyte* GetIgesDoublesString(HwTSLibIgesDoublesAttribute* a)
	{
		return null;
	}

	internal unsafe static int GetIgesDoublesTypeId(HwTSLibIgesDoublesAttribute* a)
	{
		return 12954;
	}

	internal unsafe static int IsIgesDoublesType(HwTSLibIgesDoublesAttribute* a, int t)
	{
		return (12954 == t) ? 1 : IsAttributeOfType((IwAttribute*)a, t);
	}

	internal unsafe static uint GetTransformFlagA(HwTSLibTransformAttribute* a)
	{
		return 0u;
	}

	/// <summary>
	/// Returns a fixed count of 12 regardless of a.
	/// </summary>
	internal unsafe static uint GetTransformCount(HwTSLibTransformAttribute* a)
	{
		return 12u;
	}

	internal unsafe static uint GetTransformFlagB(HwTSLibTransformAttribute* a)
	{
		return 0u;
	}

	internal unsafe static int* GetTransformInts(HwTSLibTransformAttribute* a)
	{
		return null;
	}

	internal unsafe static sbyte* GetTransformString(HwTSLibTransformAttribute* a)
	{
		return null;
	}

	internal unsafe static int GetTransformTypeId(HwTSLibTransformAttribute* a)
	{
		return 12955;
	}

	internal unsafe static int IsTransformType(HwTSLibTransformAttribute* a, int t)
	{
		return (12955 == t) ? 1 : IsAttributeOfType((IwAttribute*)a, t);
	}

	internal unsafe static void ReleaseTransformAttribute(HwTSLibTransformAttribute* a)
	{
		ReleaseAttribute((IwAttribute*)a);
	}

	/// <summary>
	/// FlagA is 1 here, as for the IGES doubles kind, and the double array is null.
	/// </summary>
	internal unsafe static uint GetStringAndIntFlagA(HwTSLibStringAndIntAttribute* a)
	{
		return 1u;
	}

	internal unsafe static uint GetStringAndIntFlagB(HwTSLibStringAndIntAttribute* a)
	{
		return 0u;
	}

	internal unsafe static double* GetStringAndIntDoubles(HwTSLibStringAndIntAttribute* a)
	{
		return null;
	}

	internal unsafe static int GetStringAndIntTypeId(HwTSLibStringAndIntAttribute* a)
	{
		return 12956;
	}

	internal unsafe static int IsStringAndIntType(HwTSLibStringAndIntAttribute* a, int t)
	{
		return (12956 == t) ? 1 : IsAttributeOfType((IwAttribute*)a, t);
	}

	/// <summary>
	/// Every accessor of the id kind yields 0 or null; only the type id, 12957, carries a value.
	/// </summary>
	internal unsafe static uint GetIdFlagA(HwTSLibIdAttribute* a)
	{
		return 0u;
	}

	internal unsafe static uint GetIdFlagB(HwTSLibIdAttribute* a)
	{
		return 0u;
	}

	internal unsafe static uint GetIdFlagC(HwTSLibIdAttribute* a)
	{
		return 0u;
	}

	internal unsafe static int* GetIdInts(HwTSLibIdAttribute* a)
	{
		return null;
	}

	internal unsafe static double* GetIdDoubles(HwTSLibIdAttribute* a)
	{
		return null;
	}

	internal unsafe static sbyte* GetIdString(HwTSLibIdAttribute* a)
	{
		return null;
	}

	internal unsafe static int GetIdTypeId(HwTSLibIdAttribute* a)
	{
		return 12957;
	}

	internal unsafe static int IsIdAttributeType(HwTSLibIdAttribute* a, int t)
	{
		return (12957 == t) ? 1 : IsAttributeOfType((IwAttribute*)a, t);
	}

	internal unsafe static void ReleaseNullLogger(HwNullLogger* a)
	{
		ReleaseLogger((HwAbstractMessageLogger*)a);
	}

	/// <summary>
	/// With no trim regions the whole surface goes to idp, and settings is not passed on. Otherwise
	/// ids is called once per region, in list order, each time with false and true as its last two
	/// arguments. Example: two regions give two ids calls and no idp call. A null TrimRegions
	/// throws at the Count check.
	/// </summary>
	internal unsafe static void BuildNurbsSurfaceRegions(IwBrepBuilder* a, NurbsSurfaceData nurbsSurface, IwBrep* brep, NurbsSurfaceDataTessellationSettings settings)
	{
		NurbsSurfaceData.TrimRegionData trimRegionData = null;
		if (nurbsSurface.TrimRegions.Count == 0)
		{
			idp(a, nurbsSurface, brep);
			return;
		}
		// The using block disposes the enumerator even if ids throws, and changing TrimRegions
		// during the loop makes MoveNext throw InvalidOperationException.
		using (List<NurbsSurfaceData.TrimRegionData>.Enumerator enumerator = nurbsSurface.TrimRegions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				trimRegionData = enumerator.Current;
				ids(a, nurbsSurface, trimRegionData, brep, settings, false, true);
			}
		}
	}

	/// <summary>
	/// Performs no initialisation and returns a as given.
	/// </summary>
	internal unsafe static NativeHandleRef* InitNativeHandleRef(NativeHandleRef* a)
	{
		return a;
	}

	/// <summary>
	/// Zeroes only the first byte at a, after which IsNativeByteFlagSet returns false.
	/// </summary>
	internal unsafe static NativeByteFlag* InitNativeByteFlag(NativeByteFlag* a)
	{
		*(sbyte*)a = 0;
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNativeByteFlagSet(NativeByteFlag* a)
	{
		// Any nonzero byte counts as set, not only 1.
		return *(byte*)a != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNativeByteFlagBSet(NativeByteFlagB* a)
	{
		return *(byte*)a != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNativeByteFlagCSet(NativeByteFlagC* a)
	{
		return *(byte*)a != 0;
	}

	/// <summary>
	/// Same one-byte reset as InitNativeByteFlag; the E through H flag types follow this pattern
	/// too.
	/// </summary>
	internal unsafe static NativeByteFlagD* InitNativeByteFlagD(NativeByteFlagD* a)
	{
		*(sbyte*)a = 0;
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNativeByteFlagDSet(NativeByteFlagD* a)
	{
		return *(byte*)a != 0;
	}

	internal unsafe static NativeByteFlagE* InitNativeByteFlagE(NativeByteFlagE* a)
	{
		*(sbyte*)a = 0;
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNativeByteFlagESet(NativeByteFlagE* a)
	{
		return *(byte*)a != 0;
	}

	internal unsafe static NativeByteFlagF* InitNativeByteFlagF(NativeByteFlagF* a)
	{
		*(sbyte*)a = 0;
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNativeByteFlagFSet(NativeByteFlagF* a)
	{
		return *(byte*)a != 0;
	}

	internal unsafe static NativeByteFlagG* InitNativeByteFlagG(NativeByteFlagG* a)
	{
		*(sbyte*)a = 0;
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNativeByteFlagGSet(NativeByteFlagG* a)
	{
		return *(byte*)a != 0;
	}

	internal unsafe static NativeByteFlagH* InitNativeByteFlagH(NativeByteFlagH* a)
	{
		*(sbyte*)a = 0;
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNativeByteFlagHSet(NativeByteFlagH* a)
	{
		return *(byte*)a != 0;
	}

	/// <summary>
	/// Reads the 8-byte slot at the address jyx returns and treats it as the curve pointer. The
	/// holder is reinterpreted as a BSplineCurveListRef, so the list must start at the holder's own
	/// address.
	/// </summary>
	internal unsafe static IwBSplineCurve* GetBSplineCurve(BSplineCurveHolder* a, uint index)
	{
		return (IwBSplineCurve*)(*(long*)jyx((BSplineCurveListRef*)a, index));
	}

	internal unsafe static BSplineCurveListRef* GetBSplineCurveList(BSplineCurveHolder* a)
	{
		return (BSplineCurveListRef*)a;
	}

	internal unsafe static void ReleaseBSplineCurves(BSplineCurveHolder* a)
	{
		ihp((BSplineCurveListRef*)a);
	}

	/// <summary>
	/// Reads the curve pointer from the slot iho(list, index) addresses, then writes 0 into that
	/// slot, so the holder no longer refers to the curve and the caller takes charge of it. iho is
	/// called twice and must address the same slot both times.
	/// </summary>
	internal unsafe static IwBSplineCurve* TakeBSplineCurve(BSplineCurveHolder* a, uint index)
	{
		IwBSplineCurve* curve = (IwBSplineCurve*)(*(long*)iho((BSplineCurveListRef*)a, index));
		*(long*)iho((BSplineCurveListRef*)a, index) = 0L;
		return curve;
	}

	/// <summary>
	/// Returns ihn's count as uint, while GetBSplineCurveCount returns ihm's result as int.
	/// </summary>
	internal unsafe static uint GetBSplineCurveHolderSize(BSplineCurveHolder* a)
	{
		return ihn((BSplineCurveListRef*)a);
	}

	/// <summary>
	/// Stores p as a raw 8-byte value and does nothing with any pointer already held; ResetSurface
	/// goes through ihq instead.
	/// </summary>
	internal unsafe static SurfaceHandle* SetSurface(SurfaceHandle* a, IwSurface* p)
	{
		*(long*)a = (long)p;
		return a;
	}

	internal unsafe static void ResetSurface(SurfaceHandle* a)
	{
		ihq(a, null);
	}

	/// <summary>
	/// Returns whatever iiw reports for the added element.
	/// </summary>
	internal unsafe static uint AddOrTy(OrTyList* a, IwOrTy pNewElement)
	{
		return iiw(a, pNewElement);
	}

	internal unsafe static int GetOrTyTypeId(OrTyList* a)
	{
		return 12040;
	}

	internal unsafe static int IsOrTyType(OrTyList* a, int t)
	{
		return (12040 == t) ? 1 : exb((IwObject*)a, t);
	}

	/// <summary>
	/// Overwrites the slot without destroying the old surface; use ReplaceTessSurface when the old
	/// one must be released.
	/// </summary>
	internal unsafe static TessSurfaceHandle* SetTessSurface(TessSurfaceHandle* a, HwTSLibSurface* p)
	{
		*(long*)a = (long)p;
		return a;
	}

	/// <summary>
	/// Destroys the surface held, if any, and leaves the slot null.
	/// </summary>
	internal unsafe static void ResetTessSurface(TessSurfaceHandle* a)
	{
		ReplaceTessSurface(a, null);
	}

	/// <summary>
	/// Reads the pointer without changing ownership.
	/// </summary>
	internal unsafe static HwTSLibSurface* GetTessSurface(TessSurfaceHandle* a)
	{
		return (HwTSLibSurface*)(*(long*)a);
	}

	/// <summary>
	/// Zeroes the slot after reading it, so a later Reset or Replace cannot destroy the surface now
	/// owned by the caller.
	/// </summary>
	internal unsafe static HwTSLibSurface* TakeTessSurface(TessSurfaceHandle* a)
	{
		HwTSLibSurface* surface = (HwTSLibSurface*)(*(long*)a);
		*(long*)a = 0L;
		return surface;
	}

	internal unsafe static BrepHandle* SetBrep(BrepHandle* a, IwBrep* p)
	{
		*(long*)a = (long)p;
		return a;
	}

	/// <summary>
	/// Goes through ihs with null rather than writing the slot directly as TakeBrep does.
	/// </summary>
	internal unsafe static void ResetBrep(BrepHandle* a)
	{
		ihs(a, null);
	}

	internal unsafe static IwBrep* TakeBrep(BrepHandle* a)
	{
		IwBrep* brep = (IwBrep*)(*(long*)a);
		*(long*)a = 0L;
		return brep;
	}

	/// <summary>
	/// Allocates a normal GCHandle with a null target and stores its IntPtr in the native slot;
	/// SetSceneNodeId fills in the target later. Each Alloc needs exactly one Free, or the handle
	/// stays allocated.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static SceneNodeIdHandle* AllocSceneNodeIdHandle(SceneNodeIdHandle* a)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(long*)a = (long)handle;
		return a;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeSceneNodeIdHandle(SceneNodeIdHandle* a)
	{
		// Rebuilds the GCHandle from the stored IntPtr, frees it and zeroes the slot. A second
		// call would rebuild a handle from zero, and GCHandle throws InvalidOperationException for
		// that.
		GCHandle handle = (GCHandle)new IntPtr(*(long*)a);
		handle.Free();
		*(long*)a = 0L;
	}

	/// <summary>
	/// Changes the target of the existing handle without allocating a new one, keeping the
	/// SceneNodeId reachable from native memory until it is replaced or freed.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static SceneNodeIdHandle* SetSceneNodeId(SceneNodeIdHandle* a, SceneNodeId t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)a);
		handle.Target = t;
		return a;
	}

	internal unsafe static SceneNodeId GetSceneNodeId(SceneNodeIdHandle* a)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)a);
		return (SceneNodeId)handle.Target;
	}

	/// <summary>
	/// Uses the same GCHandle pattern as the scene-node id helpers, here holding a
	/// MessageReportDelegate so a native slot can keep a reference to it.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static MessageDelegateHandle* AllocMessageDelegateHandle(MessageDelegateHandle* a)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(long*)a = (long)handle;
		return a;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeMessageDelegateHandle(MessageDelegateHandle* a)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)a);
		handle.Free();
		*(long*)a = 0L;
	}

	[DebuggerStepThrough]
	internal unsafe static MessageDelegateHandle* SetMessageDelegate(MessageDelegateHandle* a, MessageReportDelegate t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)a);
		handle.Target = t;
		return a;
	}

	internal unsafe static MessageReportDelegate GetMessageDelegate(MessageDelegateHandle* a)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)a);
		return (MessageReportDelegate)handle.Target;
	}

	/// <summary>
	/// Overwrites the slot without releasing the previous loop, unlike ReplaceTrimLoop.
	/// </summary>
	internal unsafe static TrimLoopHandle* SetTrimLoop(TrimLoopHandle* a, HwTSLibTrimLoop2d* p)
	{
		*(long*)a = (long)p;
		return a;
	}

	internal unsafe static void ResetTrimLoop(TrimLoopHandle* a)
	{
		ReplaceTrimLoop(a, null);
	}

	internal unsafe static HwTSLibTrimLoop2d* GetTrimLoop(TrimLoopHandle* a)
	{
		return (HwTSLibTrimLoop2d*)(*(long*)a);
	}

	/// <summary>
	/// Returns the same value as GetTrimLoop.
	/// </summary>
	internal unsafe static HwTSLibTrimLoop2d* GetTrimLoopTarget(TrimLoopHandle* a)
	{
		return (HwTSLibTrimLoop2d*)(*(long*)a);
	}

	/// <summary>
	/// Zeroes the slot so the loop is not destroyed later by Reset or Replace.
	/// </summary>
	internal unsafe static HwTSLibTrimLoop2d* TakeTrimLoop(TrimLoopHandle* a)
	{
		HwTSLibTrimLoop2d* trimLoop = (HwTSLibTrimLoop2d*)(*(long*)a);
		*(long*)a = 0L;
		return trimLoop;
	}

	/// <summary>
	/// ReleaseTrimLoop runs first, then FreeRawHandle when bit 0 of b is set. ReplaceTrimLoop
	/// passes 1, so a replaced loop is both released and freed.
	/// </summary>
	internal unsafe static void* DestroyTrimLoop(HwTSLibTrimLoop2d* a, uint b)
	{
		ReleaseTrimLoop(a);
		if ((b & 1) != 0)
		{
			FreeRawHandle(a);
		}
		return a;
	}

	/// <summary>
	/// Destroys the current surface with flag 1 (cleanup plus free) only when the slot is non-null,
	/// then stores p. p must differ from the pointer already held, because the old one is destroyed
	/// before p is stored.
	/// </summary>
	internal unsafe static void ReplaceTessSurface(TessSurfaceHandle* a, HwTSLibSurface* p)
	{
		HwTSLibSurface* oldSurface = (HwTSLibSurface*)(*(long*)a);
		if (oldSurface != null)
		{
			DestroyTessSurface(oldSurface, 1u);
		}
		*(long*)a = (long)p;
	}

	internal unsafe static void ReplaceTrimLoop(TrimLoopHandle* a, HwTSLibTrimLoop2d* p)
	{
		HwTSLibTrimLoop2d* oldTrimLoop = (HwTSLibTrimLoop2d*)(*(long*)a);
		if (oldTrimLoop != null)
		{
			DestroyTrimLoop(oldTrimLoop, 1u);
		}
		*(long*)a = (long)p;
	}

	/// <summary>
	/// Runs iia, then frees the memory through FreeRawHandle when bit 0 of b is set.
	/// </summary>
	internal unsafe static void* DestroyTessSurface(HwTSLibSurface* a, uint b)
	{
		iia(a);
		if ((b & 1) != 0)
		{
			FreeRawHandle(a);
		}
		return a;
	}

	internal unsafe static OrTyList* CopyOrTys(OrTyList* a, OrTyList* src)
	{
		iio(a);
		iix(a, src);
		return a;
	}

	internal unsafe static void ClearOrTyList(OrTyList* a)
	{
		iim(a, 0u);
	}

	/// <summary>
	/// Elements here are IwOrTy values, not pointers, so the match uses IwOrTy's == instead of
	/// comparing addresses; the bound comes from iik and elements from iiq.
	/// </summary>
	internal unsafe static int FindOrTyIndex(OrTyList* a, IwOrTy pObjToFind, uint* nFoundIndex)
	{
		uint index = 0u;
		while (true)
		{
			if (index < iik(a))
			{
				IwOrTy element = iiq(a, index);
				if (element == pObjToFind)
				{
					*nFoundIndex = index;
					return 1;
				}
				index++;
				continue;
			}
			return 0;
		}
	}

	internal unsafe static int GetBSplineCurveCount(BSplineCurveListRef* x)
	{
		return ihm(x);
	}

	/// <summary>
	/// Returns ijt's result for the singularity list.
	/// </summary>
	internal unsafe static int GetSingularityCount(SingularityRef* x)
	{
		return ijt(x);
	}

	/// <summary>
	/// Runs ijs, then frees with delete only when bit 0 of b is set, returning the pointer either
	/// way.
	/// </summary>
	internal unsafe static void* DestroySingularity(HwSingularity* a, uint b)
	{
		ijs(a);
		if ((b & 1) != 0)
		{
			delete(a);
		}
		return a;
	}
}
