/*
 * Declares the COM interface the add-in uses to call the host application. The runtime forwards
 * each call to the host object behind it (ComImport with InternalCall), and every member carries
 * its dispatch id.
 */
namespace SolidWorks.Interop.sldworks
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("83A33D22-27C5-11CE-BFD4-00400513BB57"), ComImport]
    public interface ISldWorks
    {
        /// <summary>
        /// ActiveDoc comes back as an untyped object marshaled as IDispatch, and GetFirstDocument
        /// does the same.
        /// </summary>
        [DispId(1)]
        object ActiveDoc { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0x4c), MethodImpl(MethodImplOptions.InternalCall)]
        int SendMsgToUser2([In, MarshalAs(UnmanagedType.BStr)] string Message, [In] int Icon, [In] int Buttons);
        [DispId(0x55), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetFirstDocument();
        [DispId(0x5e), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCurrentLanguage();
        [DispId(0x92), MethodImpl(MethodImplOptions.InternalCall)]
        bool SetAddinCallbackInfo([In] int ModuleHandle, [In, MarshalAs(UnmanagedType.IDispatch)] object AddinCallbacks, [In] int Cookie);
        /// <summary>
        /// Command passes Args and returns its result as a VARIANT (UnmanagedType.Struct), so
        /// either side can hold any boxed value.
        /// </summary>
        [DispId(190), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Command([In] int Command, [In, MarshalAs(UnmanagedType.Struct)] object Args);
        /// <summary>
        /// ApplicationType is a plain int, not an enum type.
        /// </summary>
        [DispId(330)]
        int ApplicationType { [DispId(330), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}
