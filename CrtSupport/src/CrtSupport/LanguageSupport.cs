/*
 * Declares an eight-byte value type that is tagged as a native C++ class.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CrtSupport
{

	[
	StructLayout(LayoutKind.Sequential, Size = 8),
	NativeCppClass
	]
	internal struct LanguageSupport
	{
		// Fields
		private long identwrapper;	// 0
	}
}
