/*
 * Names the texture coordinate channels that a mapping can target. Only the first member has an
 * explicit value of 0, so each later member is one more than the member before it. DiffuseSurface
 * is 0 and Lightmap is 21.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
	/// <summary>
	/// represents the different texture coordinate channels that can be
	/// mapped
	/// </summary>
	[Obfuscation( Exclude = true )]
	public enum TextureCoordinateChannel
	{
		DiffuseSurfaceTextureCoordinateChannel = 0,
		SpecularSurfaceTextureCoordinateChannel,
		BumpMapTextureCoordinateChannel,
		TransparencyMapTextureCoordinateChannel,
		AnisotropicMapTextureCoordinateChannel,
		AnisotropicRotationMapTextureCoordinateChannel,
		FlakeColorMapTextureCoordinateChannel,
		FlakeCoverageMapTextureCoordinateChannel,
		FlakeRoughnessMapTextureCoordinateChannel,
		FlakeSizeMapTextureCoordinateChannel,
		FlipFlopAmountMapTextureCoordinateChannel,
		FlipFlopColorMapTextureCoordinateChannel,
		MetallicMapTextureCoordinateChannel,
		RoughnessMapTextureCoordinateChannel,
		ClearCoatMapTextureCoordinateChannel,
		ClearCoatRoughnessTextureCoordinateChannel,
		ClearCoatNormalTextureCoordinateChannel,
        EmissiveMapTextureCoordinateChannel,
		PreScreenVertexTextureCoordinateChannel,
		/// <summary>
		/// Undefined is 19, so AmbientOcclusion (20) and Lightmap (21) come after it. Adding a
		/// member above any line shifts the value of every member below it.
		/// </summary>
		Undefined,
		AmbientOcclusion,
		Lightmap,
	}
}
