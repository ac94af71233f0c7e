/*
 * Declares fixed-size, opaque value types that let managed code hold and pass native structures
 * without reading their members, plus three delegate signatures for background import work. Each
 * struct has one private field and a StructLayout Size. The runtime reserves exactly Size bytes
 * per instance, and the field's type sets the alignment: 4 for int, 8 for long. Explicit-layout
 * nested types put their only field at offset 0, giving a union shape. The file has no methods and
 * no shared state, and its types need no call order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// UnsafeValueType marks a type as holding a native buffer, so the runtime may add overrun checks
/// around stack instances; it does not change the size or the layout.
/// </summary>
[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct _DEVICE_MANAGE_DATA_SET_ATTRIBUTES
{
	/// <summary>
	/// The lone field fixes alignment and keeps the struct non-empty; bytes 4 to 27 have no managed
	/// name, so any contents come from native code writing through a pointer.
	/// </summary>
	private int storage;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct _DEVICE_MANAGE_DATA_SET_ATTRIBUTES_OUTPUT
{
	private int storage;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _EVENT_DATA_DESCRIPTOR
{
	private long storage;

	/// <summary>
	/// Explicit layout with the only field at offset 0 gives a 4-byte union; any field added at
	/// offset 0 would overlap this one rather than follow it.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	[NativeCppClass]
	internal struct EventDataUnionA
	{
		[FieldOffset(0)]
		private int storage;

		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 4)]
		internal struct EventDataUnionAShort
		{
			private short storage;
		}
	}

	/// <summary>
	/// Same layout as EventDataUnionA; all five union types in this struct are 4 bytes with an int
	/// at offset 0 and a nested 4-byte short struct, yet they stay distinct types that do not
	/// convert into one another.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	[NativeCppClass]
	internal struct EventDataUnionB
	{
		[FieldOffset(0)]
		private int storage;

		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[NativeCppClass]
		internal struct EventDataUnionBShort
		{
			private short storage;
		}
	}

	[StructLayout(LayoutKind.Explicit, Size = 4)]
	[NativeCppClass]
	internal struct EventDataUnionC
	{
		[FieldOffset(0)]
		private int storage;

		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[NativeCppClass]
		internal struct EventDataUnionCShort
		{
			private short storage;
		}
	}

	[StructLayout(LayoutKind.Explicit, Size = 4)]
	[NativeCppClass]
	internal struct EventDataUnionD
	{
		[FieldOffset(0)]
		private int storage;

		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[NativeCppClass]
		internal struct EventDataUnionDShort
		{
			private short storage;
		}
	}

	[StructLayout(LayoutKind.Explicit, Size = 4)]
	[NativeCppClass]
	internal struct EventDataUnionE
	{
		[FieldOffset(0)]
		private int storage;

		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[NativeCppClass]
		internal struct EventDataUnionEShort
		{
			private short storage;
		}
	}
}

/// <summary>
/// 16 bytes at 8-byte alignment: the long covers bytes 0 to 7 and the rest is padding.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
internal struct _EVENT_DESCRIPTOR
{
	private long storage;
}

/// <summary>
/// Same 16-byte, long-aligned layout as the struct above, but without UnsafeValueType, so no
/// overrun checks are requested for it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
	private long storage;
}

/// <summary>
/// The int field gives this 16-byte struct 4-byte alignment rather than 8, so an enclosing
/// sequential layout may place it at any 4-byte boundary.
/// </summary>
[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID
{
	private int storage;
}

/// <summary>
/// 4 bytes of int followed by 4 bytes of padding give 8 bytes at 4-byte alignment.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct _Mbstatet
{
	private int storage;
}

/// <summary>
/// Size 156 here against 284 for the next struct: passing one where native code expects the other
/// would leave a 128-byte gap or overrun.
/// </summary>
[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 156)]
internal struct _OSVERSIONINFOEXA
{
	private int storage;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 284)]
internal struct _OSVERSIONINFOEXW
{
	private int storage;
}

/// <summary>
/// 24 bytes at 8-byte alignment; only the first 8 have a managed field.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _SECURITY_ATTRIBUTES
{
	private long storage;
}

/// <summary>
/// The largest long-aligned struct in this group, at 72 bytes, which is nine 8-byte units.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct _TP_CALLBACK_ENVIRON_V3
{
	private long storage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct __crt_locale_data_public
{
	private long storage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct __crt_locale_pointers
{
	private long storage;
}

/// <summary>
/// Same size and alignment as _GUID, but a separate type, so values cannot be assigned across
/// without an explicit reinterpretation.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
internal struct __s_GUID
{
	private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct __std_exception_data
{
	private long storage;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct __std_type_info_data
{
	private long storage;
}

namespace msclr
{
	namespace interop
	{
		namespace details
		{
			/// <summary>
			/// Each handle struct is exactly one 8-byte long with no padding; A and B share a
			/// layout but are distinct types.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Size = 8)]
			[NativeCppClass]
			internal struct InteropHandleA
			{
				private long storage;
			}

			[StructLayout(LayoutKind.Sequential, Size = 8)]
			[NativeCppClass]
			internal struct InteropHandleB
			{
				private long storage;
			}
		}
	}
}

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	internal struct _Asan_aligned_pointers
	{
		private long storage;
	}

	/// <summary>
	/// Exactly 4 bytes: the int fills the struct, so there is no padding.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct WrappedIntA
	{
		private int storage;
	}

	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct WrappedLongA
	{
		private long storage;
	}

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct WrappedIntB
	{
		private int storage;
	}

	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct WrappedLongB
	{
		private long storage;
	}

	/// <summary>
	/// One 8-byte long with no padding, the same layout as the WrappedLong types.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Basic_container_proxy_ptr12
	{
		private long storage;
	}

	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct WrappedLongC
	{
		private long storage;
	}

	/// <summary>
	/// 32 bytes at 8-byte alignment: 8 bytes of field plus 24 of padding. All four AlignedBuffer
	/// types share this layout and carry UnsafeValueType.
	/// </summary>
	[UnsafeValueType]
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct AlignedBufferA
	{
		private long storage;
	}

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	[NativeCppClass]
	internal struct AlignedBufferB
	{
		private long storage;
	}

	[UnsafeValueType]
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct AlignedBufferC
	{
		private long storage;
	}

	/// <summary>
	/// 24 bytes, long-aligned, without UnsafeValueType, unlike the 32-byte buffers around it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	internal struct SizedBuffer
	{
		private long storage;
	}

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	[NativeCppClass]
	internal struct AlignedBufferD
	{
		private long storage;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct WrappedLongD
	{
		private long storage;
	}

	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Container_base12
	{
		private long storage;
	}
}

/// <summary>
/// 36 bytes at 4-byte alignment; the two following 36-byte int structs have the same layout but are
/// separate types.
/// </summary>
[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct _s__CatchableType
{
	private int storage;
}

[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct _s__RTTIBaseClassDescriptor
{
	private int storage;
}

/// <summary>
/// 20 bytes at 4-byte alignment, which is five int-sized units.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct _s__RTTIClassHierarchyDescriptor
{
	private int storage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct _s__RTTICompleteObjectLocator2
{
	private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct _s__ThrowInfo
{
	private int storage;
}

/// <summary>
/// 48 bytes, long-aligned; the stat struct further down has the same size and alignment.
/// </summary>
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
internal struct _stat64i32
{
	private long storage;
}

/// <summary>
/// 16 bytes, long-aligned, the same layout as timespec below.
/// </summary>
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _timespec64
{
	private long storage;
}

/// <summary>
/// 16 bytes at 4-byte alignment, which is four int-sized units, of which only the first is named.
/// </summary>
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct tagRECT
{
	private int storage;
}

/// <summary>
/// 56 bytes here against 60 for the next struct; the two differ by one 4-byte unit and are not
/// interchangeable.
/// </summary>
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 56)]
[NativeCppClass]
internal struct tagTEXTMETRICA
{
	private int storage;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 60)]
internal struct tagTEXTMETRICW
{
	private int storage;
}

namespace b
{
	/// <summary>
	/// One 8-byte long with no padding.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport
	{
		private long storage;
	}
}

/// <summary>
/// Outer size 24; the nested union types below are declarations only and add nothing to it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct tagPROPVARIANT
{
	private long storage;

	/// <summary>
	/// Each of the six PropVariantUnion types has the same three levels: a 24-byte explicit union,
	/// a 24-byte sequential inner struct, and a 16-byte explicit core, all with a long at offset 0.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct PropVariantUnionA
	{
		[FieldOffset(0)]
		private long storage;

		[StructLayout(LayoutKind.Sequential, Size = 24)]
		[NativeCppClass]
		internal struct PropVariantUnionAInner
		{
			private long storage;

			/// <summary>
			/// The core is 16 bytes, 8 fewer than its enclosing 24-byte types, so its size does not
			/// follow from theirs.
			/// </summary>
			[NativeCppClass]
			[StructLayout(LayoutKind.Explicit, Size = 16)]
			internal struct PropVariantUnionAInnerCore
			{
				[FieldOffset(0)]
				private long storage;
			}
		}
	}

	[UnsafeValueType]
	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[NativeCppClass]
	internal struct PropVariantUnionB
	{
		[FieldOffset(0)]
		private long storage;

		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 24)]
		internal struct PropVariantUnionBInner
		{
			private long storage;

			[StructLayout(LayoutKind.Explicit, Size = 16)]
			[NativeCppClass]
			internal struct PropVariantUnionBInnerCore
			{
				[FieldOffset(0)]
				private long storage;
			}
		}
	}

	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct PropVariantUnionC
	{
		[FieldOffset(0)]
		private long storage;

		[StructLayout(LayoutKind.Sequential, Size = 24)]
		[NativeCppClass]
		internal struct PropVariantUnionCInner
		{
			private long storage;

			[NativeCppClass]
			[StructLayout(LayoutKind.Explicit, Size = 16)]
			internal struct PropVariantUnionCInnerCore
			{
				[FieldOffset(0)]
				private long storage;
			}
		}
	}

	[NativeCppClass]
	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[UnsafeValueType]
	internal struct PropVariantUnionD
	{
		[FieldOffset(0)]
		private long storage;

		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 24)]
		internal struct PropVariantUnionDInner
		{
			private long storage;

			[StructLayout(LayoutKind.Explicit, Size = 16)]
			[NativeCppClass]
			internal struct PropVariantUnionDInnerCore
			{
				[FieldOffset(0)]
				private long storage;
			}
		}
	}

	[UnsafeValueType]
	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[NativeCppClass]
	internal struct PropVariantUnionE
	{
		[FieldOffset(0)]
		private long storage;

		[StructLayout(LayoutKind.Sequential, Size = 24)]
		[NativeCppClass]
		internal struct PropVariantUnionEInner
		{
			private long storage;

			[StructLayout(LayoutKind.Explicit, Size = 16)]
			[NativeCppClass]
			internal struct PropVariantUnionEInnerCore
			{
				[FieldOffset(0)]
				private long storage;
			}
		}
	}

	[NativeCppClass]
	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[UnsafeValueType]
	internal struct PropVariantUnionF
	{
		[FieldOffset(0)]
		private long storage;

		[StructLayout(LayoutKind.Sequential, Size = 24)]
		[NativeCppClass]
		internal struct PropVariantUnionFInner
		{
			private long storage;

			[NativeCppClass]
			[StructLayout(LayoutKind.Explicit, Size = 16)]
			internal struct PropVariantUnionFInnerCore
			{
				[FieldOffset(0)]
				private long storage;
			}
		}
	}
}

/// <summary>
/// Same 24-byte outer layout as tagPROPVARIANT, but each of the six nested unions has one more
/// level below its 16-byte core.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct tagVARIANT
{
	private long storage;

	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct VariantUnionA
	{
		[FieldOffset(0)]
		private long storage;

		[StructLayout(LayoutKind.Sequential, Size = 24)]
		[NativeCppClass]
		internal struct VariantUnionAInner
		{
			private long storage;

			[NativeCppClass]
			[StructLayout(LayoutKind.Explicit, Size = 16)]
			internal struct VariantUnionAInnerCore
			{
				[FieldOffset(0)]
				private long storage;

				/// <summary>
				/// The leaf is a sequential 16-byte struct, the same size as the explicit core it
				/// is declared in.
				/// </summary>
				[NativeCppClass]
				[StructLayout(LayoutKind.Sequential, Size = 16)]
				internal struct VariantUnionAInnerLeaf
				{
					private long storage;
				}
			}
		}
	}

	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct VariantUnionB
	{
		[FieldOffset(0)]
		private long storage;

		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 24)]
		internal struct VariantUnionBInner
		{
			private long storage;

			[StructLayout(LayoutKind.Explicit, Size = 16)]
			[NativeCppClass]
			internal struct VariantUnionBInnerCore
			{
				[FieldOffset(0)]
				private long storage;

				[NativeCppClass]
				[StructLayout(LayoutKind.Sequential, Size = 16)]
				internal struct VariantUnionBInnerLeaf
				{
					private long storage;
				}
			}
		}
	}

	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct VariantUnionC
	{
		[FieldOffset(0)]
		private long storage;

		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 24)]
		internal struct VariantUnionCInner
		{
			private long storage;

			[StructLayout(LayoutKind.Explicit, Size = 16)]
			[NativeCppClass]
			internal struct VariantUnionCInnerCore
			{
				[FieldOffset(0)]
				private long storage;

				[StructLayout(LayoutKind.Sequential, Size = 16)]
				[NativeCppClass]
				internal struct VariantUnionCInnerLeaf
				{
					private long storage;
				}
			}
		}
	}

	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[UnsafeValueType]
	[NativeCppClass]
	internal struct VariantUnionD
	{
		[FieldOffset(0)]
		private long storage;

		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 24)]
		internal struct VariantUnionDInner
		{
			private long storage;

			[NativeCppClass]
			[StructLayout(LayoutKind.Explicit, Size = 16)]
			internal struct VariantUnionDInnerCore
			{
				[FieldOffset(0)]
				private long storage;

				[NativeCppClass]
				[StructLayout(LayoutKind.Sequential, Size = 16)]
				internal struct VariantUnionDInnerLeaf
				{
					private long storage;
				}
			}
		}
	}

	[StructLayout(LayoutKind.Explicit, Size = 24)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct VariantUnionE
	{
		[FieldOffset(0)]
		private long storage;

		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 24)]
		internal struct VariantUnionEInner
		{
			private long storage;

			[StructLayout(LayoutKind.Explicit, Size = 16)]
			[NativeCppClass]
			internal struct VariantUnionEInnerCore
			{
				[FieldOffset(0)]
				private long storage;

				[NativeCppClass]
				[StructLayout(LayoutKind.Sequential, Size = 16)]
				internal struct VariantUnionEInnerLeaf
				{
					private long storage;
				}
			}
		}
	}

	[UnsafeValueType]
	[NativeCppClass]
	[StructLayout(LayoutKind.Explicit, Size = 24)]
	internal struct VariantUnionF
	{
		[FieldOffset(0)]
		private long storage;

		[StructLayout(LayoutKind.Sequential, Size = 24)]
		[NativeCppClass]
		internal struct VariantUnionFInner
		{
			private long storage;

			[StructLayout(LayoutKind.Explicit, Size = 16)]
			[NativeCppClass]
			internal struct VariantUnionFInnerCore
			{
				[FieldOffset(0)]
				private long storage;

				[StructLayout(LayoutKind.Sequential, Size = 16)]
				[NativeCppClass]
				internal struct VariantUnionFInnerLeaf
				{
					private long storage;
				}
			}
		}
	}
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct timespec
{
	private long storage;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct tm
{
	private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
[UnsafeValueType]
internal struct type_info
{
	private long storage;
}

namespace Daldarix.ImportExport.SpatialImporter
{
	/// <summary>
	/// U1 marshals the bool return as one byte, 0 or 1, rather than the 4-byte Win32 BOOL that is
	/// the default.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal delegate bool ImportBackgroundWorkerDelegate(Tuple<string, Daldarix.Exchange.Tessellation.Types.MeshRefinementData, Daldarix.Exchange.Common.Delegates.ProgressReportDelegate> @params);

	/// <summary>
	/// Takes no arguments and returns a one-byte bool marshalled like the import delegate.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal delegate bool UnloadBackgroundWorkerDelegate();

	[return: MarshalAs(UnmanagedType.U1)]
	internal delegate bool ShutdownBackgroundWorkerDelegate();
}

/// <summary>
/// 56 bytes, long-aligned; the three nested public structs are separate 8-byte types, not fields of
/// AnyValue.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 56)]
[NativeCppClass]
internal struct AnyValue
{
	private long storage;

	/// <summary>
	/// CLSCompliant(false) lets this public type skip CLS rules; because AnyValue is internal, the
	/// nested types are still reachable only inside the assembly.
	/// </summary>
	[CLSCompliant(false)]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	public struct to_boolean
	{
		private long storage;
	}

	[CLSCompliant(false)]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	public struct to_char
	{
		private long storage;
	}

	[CLSCompliant(false)]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	public struct to_octet
	{
		private long storage;
	}
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct OpaqueHandle
{
	private long storage;
}

/// <summary>
/// 152 bytes, long-aligned, which is nineteen 8-byte units.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 152)]
[NativeCppClass]
internal struct lconv
{
	private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct _iobuf
{
	private long storage;
}

/// <summary>
/// An int plus 4 bytes of padding gives 8 bytes at 4-byte alignment.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct _ldiv_t
{
	private int storage;
}

/// <summary>
/// 16 bytes at 8-byte alignment, twice the size of _ldiv_t and with stricter alignment.
/// </summary>
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _lldiv_t
{
	private long storage;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct stat
{
	private long storage;
}

/// <summary>
/// 48 bytes, long-aligned; only the first 8 bytes have a managed field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
internal struct tagMSG
{
	private long storage;
}
