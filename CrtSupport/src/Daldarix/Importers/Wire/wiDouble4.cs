/*
 * Reserves 32 bytes, of which only the first eight hold the named double.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Daldarix.Importers.Wire
{

	[
	StructLayout(LayoutKind.Sequential, Size = 32),
	UnsafeValueType,
	NativeCppClass
	]
	internal struct wiDouble4
	{
		// Fields
		private double x;	// 0
	}
}
