/*
 * Defines a 16-byte value type that names only its first int.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[
StructLayout(LayoutKind.Sequential, Size = 16),
UnsafeValueType,
NativeCppClass
]
internal struct tagRECT
{
	// Fields
	private int left;	// 0
}
