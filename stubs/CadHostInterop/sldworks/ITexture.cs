// Stand-in for the CAD host's interop types: the texture mapping of an entity as the add-in embedded it.
namespace SolidWorks.Interop.sldworks
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("B81F43F1-8F16-4482-BF05-8BEE973B6CE8"), ComImport]
    public interface ITexture
    {
        /// <summary>
        /// Only ScaleFactor can be set. VScale, TransX and TransY are read-only in this
        /// declaration.
        /// </summary>
        [DispId(2)]
        double ScaleFactor { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(6)]
        double VScale { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(9)]
        double TransX { [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(10)]
        double TransY { [DispId(10), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}
