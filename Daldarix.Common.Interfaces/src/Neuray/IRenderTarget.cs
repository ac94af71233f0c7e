/*
 * Writable image target: size, a descaling factor, and per-index buffer setup through
 * SetBufferTarget, ClearBuffer and Reset. Read access comes from IRenderTargetData.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true)]
    public interface IRenderTarget : IRenderTargetData, IDisposable
    {
        void SetSize(int width, int height);

        void SetDescaling(int factor);

        int GetDescaling();

        void SetBufferTarget(int bufferIndex, string bufferResult, int layerCount);

        void ClearBuffer(int bufferIndex);

        void Reset();
    }
}
