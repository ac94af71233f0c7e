/*
 * Read side of rendered images: a raw IntPtr per buffer and layer, buffer and layer counts, HDR
 * and float flags, and the image width and height.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true)]
    public interface IRenderTargetData : IDisposable
    {
        IntPtr GetData(int bufferIndex, int layerCount);
        int GetBufferCount();
        int GetLayerCount(int bufferIndex);

        bool IsHDR { get; }
        bool IsFloat { get; }

        int Width { get; }
        int Height { get; }
    }
}
