/*
 * Builds a Direct3D 9Ex render-target texture for each WPF D3DImage entry and sets the texture's
 * first surface as that image's back buffer. SetupD3DImageDX9Side creates the device only when
 * none exists, so later calls reuse it. Shutdown releases the device and then the Direct3D object
 * and clears both fields, so the next setup call creates them again.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using SharpDX.Direct3D9;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    /// <summary>
    /// A WPF D3DImage shows only Direct3D 9 surfaces, so each image target is a shared Direct3D
    /// 9Ex render target texture that the Direct3D 11 device opens by its shared handle. One
    /// Direct3D 9Ex device, made on first use, serves every image.
    /// </summary>
    public class WPFInteropImageManager : IWPFInteropImageManager
    {
        private Direct3DEx direct3D;
        private DeviceEx device;

        public void SetupD3DImageDX9Side(D3DImageEntry d3dImage, Int2 size, Format format)
        {
            if (device == null)
            {
                direct3D = new Direct3DEx();
                var presentParameters = new PresentParameters
                {
                    Windowed = true,
                    SwapEffect = SwapEffect.Discard,
                    DeviceWindowHandle = NativeMethods.GetDesktopWindow()
                };
                // Multithreaded makes device calls safe from several threads, and FpuPreserve
                // stops Direct3D from changing the floating-point mode of the calling thread.
                device = new DeviceEx(direct3D, 0, DeviceType.Hardware, IntPtr.Zero,
                    CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve, presentParameters);
            }

            // A zero handle asks Direct3D to create a new shared resource and write its handle
            // back through the ref argument.
            IntPtr sharedHandle = IntPtr.Zero;
            d3dImage.SharedTexture = new Texture(device, size.x, size.y, 1, Usage.RenderTarget, format, Pool.Default, ref sharedHandle);
            d3dImage.SharedHandle = sharedHandle;

            using (Surface surface = d3dImage.SharedTexture.GetSurfaceLevel(0))
            {
                // WPF requires the D3DImage to be locked while SetBackBuffer runs.
                d3dImage.D3DImage.Lock();
                d3dImage.D3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, surface.NativePointer);
                d3dImage.D3DImage.Unlock();
            }
        }

        public void Shutdown()
        {
            // The device is released before the Direct3DEx object that created it.
            device?.Dispose();
            device = null;
            direct3D?.Dispose();
            direct3D = null;
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            internal static extern IntPtr GetDesktopWindow();
        }
    }
}
