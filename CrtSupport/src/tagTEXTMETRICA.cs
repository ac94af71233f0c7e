/*
 * Defines a 56-byte value type that names only its first four-byte field, tmHeight.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[
StructLayout(LayoutKind.Sequential, Size = 56),
UnsafeValueType,
NativeCppClass
]
internal struct tagTEXTMETRICA
{
	// Fields
	private int tmHeight;	// 0
}
