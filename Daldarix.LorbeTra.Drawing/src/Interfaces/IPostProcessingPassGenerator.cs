/*
 * Builds full-screen post-processing and white-balance pass sequences for a frame, with the
 * white-balance one also at a given size. It exposes the white-balance source target and
 * post-process maps by index, and PostProcessEnabled is a settable switch.
 */
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IPostProcessingPassGenerator
    {
        bool PostProcessEnabled { get; set; }

        IPassSequence GenerateFullscreenPasses(BaseFrameContext frame);
        IPassSequence GenerateFullscreenWhiteBalancePasses(BaseFrameContext frame);

        IPassSequence GenerateSizedWhiteBalancePasses(BaseFrameContext frame, Int2 size);

        ITextureUsage GetPostProcessMapByIndex(int index);

        RenderTarget GetWhiteBalanceSourceRenderTarget(BaseFrameContext frame, Int2 size);

        void FlushPostProcesses();
    }
}
