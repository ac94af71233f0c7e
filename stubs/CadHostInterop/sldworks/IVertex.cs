// Stand-in for the CAD host's interop types: a vertex of a facet as the add-in embedded it.
namespace SolidWorks.Interop.sldworks
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("83A33D63-27C5-11CE-BFD4-00400513BB57"), ComImport]
    public interface IVertex
    {
        /// <summary>
        /// The point comes back as a VARIANT, so the caller must cast it to its actual type.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetPoint();
    }
}
