using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D9;

namespace Daldarix.LorbeTra.Drawing.Pass
{
	/// <summary>
	/// An environment map entry: its render target and the texture data that backs it
	/// </summary>
	public class EnvironmentMapEntry
	{
		public Low.RenderTarget RenderTarget { get; set; }

		public TextureWrapper AssetTextureWrapper { get; set; }

		/// <summary>
		/// Created by default, so this is never null unless a caller sets it.
		/// </summary>
		public TextureOperations AssetTextureOperations { get; set; } = new TextureOperations();

		/// <summary>
		/// Created by default, so this is never null unless a caller sets it.
		/// </summary>
		public TextureSettings AssetTextureSettings { get; set; } = new TextureSettings();

		/// <summary>
		/// The version number of the envmap; -1 until one is set.
		/// </summary>
		public int VersionNumber { get; set; } = -1;
	}
}
