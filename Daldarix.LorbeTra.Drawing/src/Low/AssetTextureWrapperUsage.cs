/*
 * Holds one texture and the settings it is drawn with. Initialize stores both, and until it is
 * called the resolution getters report zeros. BuildTexture and ActivateTexture each hand the
 * stored texture to the storage's acquire call, and ActivateTexture then binds the result.
 * Initialize should come first, since the texture is passed to the storage as stored.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Low
{
    /// <summary>
    /// One use of a texture asset: the adapter's texture storage holds the GPU texture of the
    /// asset, built on demand, and this usage adds the operations and sampler settings it is drawn
    /// with. Disposing a usage leaves the shared texture alone.
    /// </summary>
    public class AssetTextureWrapperUsage : IAssetTextureWrapperUsage
    {
        private readonly ITextureAssetStorage textureAssetStorage;
        private ITextureWrapper textureWrapper;
        private TextureConstructionInfo textureConstructionInfo = new TextureConstructionInfo();

        public AssetTextureWrapperUsage(ITextureAssetStorage textureAssetStorage)
        {
            this.textureAssetStorage = textureAssetStorage;
        }

        public bool DisallowResolutionAttempts
        {
            // This is true until Initialize supplies a texture, and true again if a later
            // Initialize passes null.
            get { return textureWrapper == null; }
        }

        public TextureConstructionInfo TextureConstructionInfo
        {
            get { return textureConstructionInfo; }
        }

        public Int2 Resolution
        {
            // The zero fallback stands until a texture is set; once set, the size is read from the
            // texture on every call rather than cached.
            get { return textureWrapper != null ? textureWrapper.Resolution : new Int2(0, 0); }
        }

        public Float4 ResolutionSpread
        {
            get { return textureWrapper != null ? textureWrapper.ResolutionSpread : new Float4(0.0f, 0.0f, 0.0f, 0.0f); }
        }

        public TextureOperations TextureOperations
        {
            get { return textureConstructionInfo.TextureOperations; }
        }

        public TextureSettings TextureSettings
        {
            get { return textureConstructionInfo.TextureSettings; }
        }

        public void Initialize(ITextureWrapper tex, TextureOperations textureOps, TextureSettings textureSettings)
        {
            // A null operations or settings argument is replaced by a new default object. This
            // overload therefore always stores non-null parts.
            Initialize(tex, new TextureConstructionInfo
            {
                TextureOperations = textureOps ?? new TextureOperations(),
                TextureSettings = textureSettings ?? new TextureSettings()
            });
        }

        public void Initialize(ITextureWrapper tex, TextureConstructionInfo textureConstructionInfo)
        {
            textureWrapper = tex;
            // Any construction info stored by an earlier call is replaced outright, not merged.
            this.textureConstructionInfo = textureConstructionInfo;
        }

        public bool IsInitialized()
        {
            return textureWrapper != null;
        }

        public bool IsUsableTexture()
        {
            return textureAssetStorage.IsDirectXTextureWrapperValid(textureWrapper);
        }

        public void BuildTexture(IDeviceContext deviceContext)
        {
            textureAssetStorage.AcquireDirectXTextureWrapper(textureWrapper);
        }

        public void ActivateTexture(IDeviceContext deviceContext, int textureslot, int samplerslot)
        {
            // The sampler description is rebuilt from the current TextureSettings on each call, so
            // settings changed by a later Initialize apply at the next activation.
            textureAssetStorage.AcquireDirectXTextureWrapper(textureWrapper).ActivateTexture(textureslot, samplerslot, deviceContext,
                RenderTarget.CreateSamplerStateDescription(TextureSettings));
        }

        public void Dispose()
        {
        }
    }
}
