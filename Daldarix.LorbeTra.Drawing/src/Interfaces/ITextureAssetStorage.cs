/*
 * Maps a generic texture wrapper to its DirectX counterpart, checks whether that counterpart is
 * valid, and can release loaded images.
 */
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ITextureAssetStorage
    {
        void ReleaseLoadedImages();

        bool IsDirectXTextureWrapperValid(ITextureWrapper texture);
        DirectXTextureWrapper AcquireDirectXTextureWrapper(ITextureWrapper texture);
    }
}
