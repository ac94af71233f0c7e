/*
 * Controls how a native renderer shape is shown by passing the pointer held in _unmanaged to
 * Module1 calls, one call per setting.
 */
using System;
using System.Runtime.InteropServices;


// This class is the wrapper for the C interface of the renderer (that C++ library)
public class StellarGround : StellarGroundHandleBase
{
    public unsafe void SetVisibilty([MarshalAs(UnmanagedType.U1)]bool visible)
    {
        if (visible)
            Module1.stlShape_setVisible((Stellar.NativeNode*)_unmanaged);
        else
            Module1.stlShape_setHidden((Stellar.NativeNode*)_unmanaged);

        // Keeps this wrapper reachable until the native call has returned, so it cannot be
        // collected while its pointer is in use.
        GC.KeepAlive(this);
    }

    public unsafe void SetFaded([MarshalAs(UnmanagedType.U1)]bool faded)
    {
        // The flag is inverted, so faded true turns the CameraRays visibility off and faded false
        // turns it back on.
        Module1.stlShape_setVisibilityFlag((Stellar.NativeNode*)_unmanaged, Stellar.Visibility.CameraRays, !faded);
        GC.KeepAlive(this);
    }

    public unsafe void SetVisibilityToRefraction([MarshalAs(UnmanagedType.U1)]bool visible)
    {
        Module1.stlShape_setVisibilityFlag((Stellar.NativeNode*)_unmanaged, Stellar.Visibility.Refraction, visible);
        GC.KeepAlive(this);
    }

    public unsafe void SetVisibilityToReflection([MarshalAs(UnmanagedType.U1)]bool visible)
    {
        Module1.stlShape_setVisibilityFlag((Stellar.NativeNode*)_unmanaged, Stellar.Visibility.Reflection, visible);
        GC.KeepAlive(this);
    }

}
