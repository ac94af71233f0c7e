/*
 * Exposes queries and conversions on a native texture held by TextureHandleBase. Each method casts
 * the stored pointer to Stellar.Texture, calls one Module1 function and captures the result. Only
 * then does it call GC.KeepAlive, so the object stays reachable until the native call has
 * returned. The three Convert methods differ only in the target TextureType they pass to mtw.
 */
using System;

public class StellarTexture : TextureHandleBase
{
    public unsafe Stellar.Texture* GetUnmanaged()
    {
        return (Stellar.Texture*)(_unmanaged);
    }

    public unsafe void ConvertToFloat()
    {
        Module1.mtw((Stellar.Texture*)(_unmanaged), Stellar.TextureType.Float);
        System.GC.KeepAlive(this);
    }

    public unsafe void ConvertToNormal()
    {
        Module1.mtw((Stellar.Texture*)(_unmanaged), Stellar.TextureType.Normal);
        System.GC.KeepAlive(this);
    }

    public unsafe void ConvertToSphere()
    {
        Module1.mtw((Stellar.Texture*)(_unmanaged), Stellar.TextureType.Sphere);
        System.GC.KeepAlive(this);
    }

    public unsafe StellarTextureType Type()
    {
        // The native integer result is cast directly to the managed enum, so the two enums must
        // keep matching values.
        StellarTextureType result = ((StellarTextureType)Module1.mtq((Stellar.Texture*)(_unmanaged)));
        System.GC.KeepAlive(this);
        return result;
    }

    public unsafe StellarTextureFormat Format()
    {
        StellarTextureFormat result = ((StellarTextureFormat)Module1.mtr((Stellar.Texture*)(_unmanaged)));
        System.GC.KeepAlive(this);
        return result;
    }

    public unsafe int Width()
    {
        int result = Module1.mto((Stellar.Texture*)(_unmanaged));
        System.GC.KeepAlive(this);
        return result;
    }

    public unsafe int Height()
    {
        int result = Module1.mtp((Stellar.Texture*)(_unmanaged));
        System.GC.KeepAlive(this);
        return result;
    }

    public unsafe System.IntPtr Read()
    {
        System.IntPtr result;
        // Passes 0, 0 as the extra arguments to mtv and wraps the returned address without copying
        // any pixels.
        result = new System.IntPtr((void*)Module1.mtv((Stellar.Texture*)(_unmanaged), 0, 0));
        System.GC.KeepAlive(this);
        return result;
    }

    public unsafe int PixelSize()
    {
        int result = Module1.mtt((Stellar.Texture*)(_unmanaged));
        System.GC.KeepAlive(this);
        return result;
    }
};
