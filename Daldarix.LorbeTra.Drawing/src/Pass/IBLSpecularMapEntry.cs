/*
 * Holds one gloss cube map, either as a render target or as a loaded asset texture, with its
 * roughness key. A value of -1 marks a number as unset, matching the values EnvironmentMapSet
 * resets to.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Pass;

public class IBLSpecularMapEntry
{
    public RenderTarget RenderTarget { get; set; }

    public TextureWrapper AssetTextureWrapper { get; set; }

    public TextureOperations AssetTextureOperations { get; set; } = new TextureOperations();


    public TextureSettings AssetTextureSettings { get; set; } = new TextureSettings();


    public float Roughness { get; set; } = -1f;


    public int VersionNumber { get; set; } = -1;


    public int LastUsedFrameNumber { get; set; } = -1;

}
