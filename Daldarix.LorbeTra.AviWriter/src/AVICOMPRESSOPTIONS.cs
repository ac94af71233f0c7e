/*
 * Reserves a 56-byte sequential memory block for native interop, holding one long field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Daldarix.LorbeTra.AviWriter
{
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    internal struct AVICOMPRESSOPTIONS
    {
        private long jk;
    }
}
