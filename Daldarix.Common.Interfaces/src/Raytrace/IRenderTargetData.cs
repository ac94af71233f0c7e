/*
 * Exposes rendered pixels per canvas and layer: size, canvas and layer counts, component layout,
 * pixel format and HDR flag. The data itself comes as a raw pointer or as a Direct3D 11 texture. A
 * per-layer ulong acquire value, together with one shared lock object, supports coordinating
 * stores and reads.
 */
using System;
using System.Reflection;
using SharpDX.Direct3D11;

namespace Daldarix.Common.Interfaces.Raytrace
{
    [Obfuscation(Exclude = true)]
    public interface IRenderTargetData : IDisposable
    {
        // SIZE
        int Width { get; }
        int Height { get; }

        // LAYERS
        int CanvasCount { get; }
        int GetLayerCount(int canvasIndex);

        // DATA TYPES
        int GetComponentsPerPixel(int canvasIndex);

        int GetBytesPerComponent(int canvasIndex);
        
        PixelFormats GetPixelFormat(int canvasIndex);
        
        bool IsHdr { get; }

        // GET DATA
        IntPtr GetData(int canvasIndex, int layerIndex);
        Texture2D GetGpuData(int canvasIndex, int layerIndex);

        // MUTEX SUPPORT FOR STORE AND GET DATA
        ulong GetMutexAcquire(int canvasIndex, int layerIndex);
        object GetMutexLockObject();
        void SetMutexAcquire(ulong acquire, int canvasIndex, int layerIndex);
    }
}
