/*
 * Defines a 24-byte value type whose sole field is an eight-byte vt at offset zero, alongside two
 * parallel nested layout trees, Storage and AltStorage. Each tree nests a 24-byte explicit union,
 * a 24-byte sequential record and a 16-byte explicit union. Each ends in a 16-byte sequential
 * struct with one long named low. The two trees differ only in their type names.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Only vt is an instance field; the nested types add no bytes, so 16 bytes stay unnamed.
/// </summary>
[
StructLayout(LayoutKind.Sequential, Size = 24),
NativeCppClass
]
internal struct tagVARIANT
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

				// Nested Types
				[
				StructLayout(LayoutKind.Sequential, Size = 16),
				NativeCppClass
				]
				internal struct Hyper
				{
					// Fields
					private long low;	// 0
				}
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
		private long identity;	// 0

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

				// Nested Types
				[
				StructLayout(LayoutKind.Sequential, Size = 16),
				NativeCppClass
				]
				internal struct AltHyper
				{
					// Fields
					private long low;	// 0
				}
			}
		}
	}
}
