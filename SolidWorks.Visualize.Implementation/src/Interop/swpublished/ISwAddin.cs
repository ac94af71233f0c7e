/*
 * Add-in contract that the host calls: ConnectToSW receives the host object as IDispatch together
 * with an int cookie. Because the interface is IUnknown-based, it binds by vtable slot, so the
 * order of its members must stay as it is.
 */
namespace SolidWorks.Interop.swpublished
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("DA306A0D-EAC5-4406-8610-B1DA805D9270"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ISwAddin
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool ConnectToSW([In, MarshalAs(UnmanagedType.IDispatch)] object ThisSW, [In] int Cookie);
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool DisconnectFromSW();
    }
}
