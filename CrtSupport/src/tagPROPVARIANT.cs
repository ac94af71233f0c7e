/*
 * Defines a 24-byte value type whose only field is an eight-byte vt at offset zero. It also
 * declares two nested layout trees, Storage and AltStorage, which mirror each other. Each is a
 * 24-byte explicit layout holding a 24-byte record, and that record's nested 16-byte type puts one
 * long at offset zero.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// The nested types are only declarations, so an instance holds just vt plus 16 unnamed bytes.
/// </summary>
[
StructLayout(LayoutKind.Sequential, Size = 24),
NativeCppClass
]
internal struct tagPROPVARIANT
{
	// Fields
	private long vt;	// 0

	// Nested Types
	[
	StructLayout(LayoutKind.Explicit, Size = 24),
	NativeCppClass,
	UnsafeValueType
	]
	internal struct Storage
	{
		// Fields
		[FieldOffset(0)]
		private long identity;	// 0

		// Nested Types
		[
		StructLayout(LayoutKind.Sequential, Size = 24),
		NativeCppClass
		]
		internal struct Fields
		{
			// Fields
			private long blob;	// 0

			// Nested Types
			[
			StructLayout(LayoutKind.Explicit, Size = 16),
			NativeCppClass
			]
			internal struct Value
			{
				// Fields
				[FieldOffset(0)]
				private long value;	// 0
			}
		}
	}

	// Nested Types
	[
	StructLayout(LayoutKind.Explicit, Size = 24),
	NativeCppClass,
	UnsafeValueType
	]
	internal struct AltStorage
	{
		// Fields
		[FieldOffset(0)]
		private long data;	// 0

		// Nested Types
		[
		StructLayout(LayoutKind.Sequential, Size = 24),
		NativeCppClass
		]
		internal struct AltFields
		{
			// Fields
			private long blob;	// 0

			// Nested Types
			[
			StructLayout(LayoutKind.Explicit, Size = 16),
			NativeCppClass
			]
			internal struct AltValue
			{
				// Fields
				[FieldOffset(0)]
				private long value;	// 0
			}
		}
	}
}
