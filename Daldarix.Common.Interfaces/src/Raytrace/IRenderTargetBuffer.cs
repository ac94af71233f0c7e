/*
 * Stores render-target data copied from a given IRenderTarget, so it can be read later through
 * IRenderTargetData.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Raytrace
{
    [Obfuscation(Exclude = true)]
    public interface IRenderTargetBuffer : IRenderTargetData
    {
        void StoreFromRenderTarget(IRenderTarget renderTarget);
    }
}
