using System;
using Daldarix.Common.Asset;
using Asset = Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.General;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.Drawing.Low;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D9;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// Represents the use of an instance of an <see cref="ITextureWrapper"/> by a DrawableNode.
    /// </summary>
    public interface IAssetTextureWrapperUsage : ITextureUsage, IDisposable
    {
        /// <summary>
        /// Allow the resolution of the texture to be attempted
        /// </summary>
        bool DisallowResolutionAttempts { get; }

        /// <summary>
        /// Retrieves the initialization parameters of the texture for use in constructing new textures.
        /// </summary>
        Asset.TextureConstructionInfo TextureConstructionInfo { get; }

        /// <summary>
        /// Sets the internal texture and the associated texture settings and operations
        /// </summary>
        void Initialize( ITextureWrapper tex, TextureOperations textureOps, TextureSettings textureSettings );

        /// <summary>
        /// Sets the internal texture with construction info
        /// </summary>
        void Initialize( ITextureWrapper tex, Asset.TextureConstructionInfo textureConstructionInfo );
    }
}
