/*
 * Names the kinds of texture input a lookup can target, from color and bump to terrain values and
 * the ...Lookup forms. Its 27 members take the values 0 to 26 in declaration order.
 */
using System.Windows;
using System.Windows.Media;

namespace Daldarix.Common.Interfaces.Texture
{
	public enum TextureLookupType
	{
		Color,
		Specular,
		Bump,
		Alpha,
		Anisotropy,
		AnisotropyRotation,
		Metallic,
		Roughness,
		Mono,
		Tint,
		NormalState,
		Diffuse,
		Opacity,
		BumpMap,
		Normal,
		Metalness,
		Emissive,
		IsLandVariance,
		GroundTerrainBrightness,
		SurfaceTerrainRoughness,
		DiffuseLookup,
		SpecularLookup,
		BumpLookup,
		AlphaLookup,
		RoughLookup,
		AnisotropyLookup,
		AnisotropyRotationLookup
	}
}
