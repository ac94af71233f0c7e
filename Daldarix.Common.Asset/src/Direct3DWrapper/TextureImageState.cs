using System.Reflection;

namespace Daldarix.Common.Asset.Direct3DWrapper
{
	/// <summary>
	/// Summary description for TextureImageState.
	/// </summary>
	[Obfuscation( Exclude = true )]
	public enum TextureImageState
	{
		/// <summary>
		/// Tracks a texture image through its load and build steps.
		/// </summary>
		NoHandle    ,

		TextureBased,

		Built       ,

		NotBuilt    ,

		Building    ,

		BuildFailed
	}
}
