/*
 * Builds the selection passes for a frame and exposes their render targets by integer index.
 */
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ISelectionPassGenerator
    {
        IPassSequence GeneratePasses(BaseFrameContext frame);
        RenderTarget GetSelectionRenderTargetByIndex(int index);
    }
}
