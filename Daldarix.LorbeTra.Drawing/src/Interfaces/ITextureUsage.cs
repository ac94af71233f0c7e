/*
 * Wraps one texture for rendering. It reports its resolution and settings, can be built on a
 * device context, and binds itself to a texture slot and a sampler slot. It is IDisposable, so the
 * holder must dispose it.
 */
using System;

using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Base.Types;

using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    public interface ITextureUsage : IDisposable
    {
        Int2 Resolution { get; }
        Float4 ResolutionSpread { get; }
        TextureOperations TextureOperations { get; }
        TextureSettings TextureSettings { get; }

        bool IsInitialized();

        bool IsUsableTexture();

        void BuildTexture(IDeviceContext deviceContext);

        void ActivateTexture(IDeviceContext deviceContext, int textureslot, int samplerslot);
    }
}
