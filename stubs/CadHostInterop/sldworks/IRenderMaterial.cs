// Stand-in for the CAD host's interop types: a render material (appearance or decal) as the add-in embedded it.
namespace SolidWorks.Interop.sldworks
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The host looks this interface up by its GUID, and each member by its DispId. These numbers
    /// must match the host's, and they skip values, so a new member needs its host number, not the
    /// next free one.
    /// </summary>
    [Guid("D3BD935B-DFB4-4EDA-B03A-DA4EB2024F3F"), ComImport]
    public interface IRenderMaterial
    {
        /// <summary>
        /// Each accessor repeats the property's DispId, so the getter and setter reach the same
        /// host member.
        /// </summary>
        [DispId(2)]
        double XPosition { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(3)]
        double YPosition { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(4)]
        double RotationAngle { [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(5)]
        double Direction1RotationAngle { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(6)]
        double Direction2RotationAngle { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(7)]
        double Width { [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(8)]
        double Height { [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(9)]
        bool WidthMirror { [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(10)]
        bool HeightMirror { [DispId(10), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(10), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// Strings cross as BSTRs, which the marshaller converts on every get and set.
        /// </summary>
        [DispId(14)]
        string FileName { [DispId(14), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(14), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(15)]
        string TextureFilename { [DispId(15), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(15), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(19)]
        double Emission { [DispId(19), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(19), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(20)]
        int MappingType { [DispId(20), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(20), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// Returned as a VARIANT, so the caller gets a boxed object and must cast it to its actual
        /// runtime type.
        /// </summary>
        [DispId(30), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetEntities();
        [DispId(36)]
        double Reflectivity { [DispId(36), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(36), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(37)]
        double IndexOfRefraction { [DispId(37), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(37), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(57)]
        string BumpTextureFilename { [DispId(57), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(57), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(59)]
        int PrimaryColor { [DispId(59), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(59), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(60)]
        int SecondaryColor { [DispId(60), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(60), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// The entity is passed as IDispatch, so it must be a COM object that exposes that
        /// interface. The host's result comes back as a bool.
        /// </summary>
        [DispId(63), MethodImpl(MethodImplOptions.InternalCall)]
        bool AddEntity([In, MarshalAs(UnmanagedType.IDispatch)] object Entity);
        /// <summary>
        /// Both ids come back through out parameters in one call.
        /// </summary>
        [DispId(78), MethodImpl(MethodImplOptions.InternalCall)]
        void GetMaterialIds(out int PWMaterialId1, out int PWMaterialId2);
        /// <summary>
        /// The three components come back as separate out values in X, Y, Z order, as with
        /// GetVDirection2 and GetCenterPoint2.
        /// </summary>
        [DispId(79), MethodImpl(MethodImplOptions.InternalCall)]
        void GetUDirection2(out double UDir_X, out double UDir_Y, out double UDir_Z);
        [DispId(81), MethodImpl(MethodImplOptions.InternalCall)]
        void GetVDirection2(out double VDir_X, out double VDir_Y, out double VDir_Z);
        [DispId(83), MethodImpl(MethodImplOptions.InternalCall)]
        void GetCenterPoint2(out double CenterPt_X, out double CenterPt_Y, out double CenterPt_Z);
        [DispId(89)]
        int SurfaceFinishShaderType { [DispId(89), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(89), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(93)]
        double KnurlHeightCap { [DispId(93), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(93), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(94)]
        double DimpleSize { [DispId(94), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(94), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// Numbering switches to hex here. 0x5f is 95, then 0x60, 0x61 and 0x63 follow, then
        /// decimal 100 and 0x65. Hex and decimal values share one sequence.
        /// </summary>
        [DispId(0x5f)]
        string CustomHoleMeshFile { [DispId(0x5f), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x5f), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x60)]
        double FaceWidth { [DispId(0x60), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x60), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(0x61)]
        double BumpStrength { [DispId(0x61), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x61), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(0x63)]
        double OffsetLatitude { [DispId(0x63), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x63), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(100)]
        double OffsetLongitude { [DispId(100), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(100), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(0x65)]
        double AlongAxis { [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(0x66)]
        double AboutAxis { [DispId(0x66), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x66), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// Only a getter is declared, so assigning this property does not compile.
        /// </summary>
        [DispId(0x67)]
        bool HasDSPBRProperties { [DispId(0x67), MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Returned as IDispatch, so the result is a late-bound COM object.
        /// </summary>
        [DispId(0x68), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetDSPBRMaterial();
    }
}
