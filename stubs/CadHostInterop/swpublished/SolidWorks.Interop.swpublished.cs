// Stand-in for the CAD host's interop types (swpublished): the add-in interface the host calls on connect and disconnect.
namespace SolidWorks.Interop.swpublished
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  /// <summary>
  /// InterfaceIsIUnknown makes this a vtable interface, so the members must stay in this order.
  /// </summary>
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("DA306A0D-EAC5-4406-8610-B1DA805D9270")]
  [ComImport]
  public interface ISwAddin
  {
    /// <summary>
    /// Cookie is the value the host gives on connect and then expects back in later calls.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    bool ConnectToSW([In, MarshalAs(UnmanagedType.IDispatch)] object ThisSW, [In] int Cookie);

    [MethodImpl(MethodImplOptions.InternalCall)]
    bool DisconnectFromSW();
  }
}
