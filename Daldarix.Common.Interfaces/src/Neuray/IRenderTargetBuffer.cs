/*
 * Copies a render target's data into a standalone buffer, optionally swapping the red and blue
 * channels.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true)]
    public interface IRenderTargetBuffer : IRenderTargetData, IDisposable
    {
        void StoreFromRenderTarget(IRenderTarget renderTarget, bool swapRedAndBlue);
    }
}
