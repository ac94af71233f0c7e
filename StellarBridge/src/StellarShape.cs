using System;
using System.Runtime.InteropServices;


// This class is the wrapper for the C interface of the renderer (that C++ library)
public class StellarShape : StellarShapeHandleBase
{
    private bool _visible;
    private bool _faded;

    /// <summary>
    /// The flags are stored so that visibility and fading can each be reapplied whenever the other
    /// one changes.
    /// </summary>
    public unsafe void SetVisibilty([MarshalAs(UnmanagedType.U1)]bool visible)
    {
        _visible = visible;
        if (visible)
        {
            Module1.stlShape_setVisible((Stellar.NativeNode*)_unmanaged);
            // Order matters here. The CameraRays flag is cleared after setVisible, so fading is
            // applied on top of it.
            if(_faded)
            {
                // if the shape was already faded (before it had been visible) then set the visibilty flag again
                Module1.stlShape_setVisibilityFlag((Stellar.NativeNode*)_unmanaged, Stellar.Visibility.CameraRays, false);
            }
        }
        else
        {
            Module1.stlShape_setHidden((Stellar.NativeNode*)_unmanaged);
        }

        // Keeps this wrapper reachable until the native call returns, so _unmanaged cannot be
        // released while it is in use.
        GC.KeepAlive(this);
    }

    public unsafe void SetFaded([MarshalAs(UnmanagedType.U1)]bool faded)
    {
        _faded = faded;
        // While the shape is hidden, only the fade state is recorded. It takes effect on the next
        // SetVisibilty(true).
        if (_visible)
        {
            Module1.stlShape_setVisible((Stellar.NativeNode*)_unmanaged);
            if (_faded)
            {
                // if the shape was already faded (before it had been visible) then set the visibilty flag again
                Module1.stlShape_setVisibilityFlag((Stellar.NativeNode*)_unmanaged, Stellar.Visibility.CameraRays, false);
            }
            GC.KeepAlive(this);
        }

    }

    public unsafe void CutPlaneCaps([MarshalAs(UnmanagedType.U1)]bool enable)
    {
        Module1.stlShape_setFlag((Stellar.NativeNode*)_unmanaged, Stellar.ShapeFlag.CutPlaneCap, enable);
        GC.KeepAlive(this);
    }
    
    public unsafe void Matte([MarshalAs(UnmanagedType.U1)]bool enable)
    {
        Module1.stlShape_setFlag((Stellar.NativeNode*)_unmanaged, Stellar.ShapeFlag.Matte, enable);
        GC.KeepAlive(this);
    }
}
