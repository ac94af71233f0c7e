namespace Daldarix.Common.Graphics.Direct3DWrapper 
{
	using System;
	using System.Reflection;

		/// <summary>
	/// Types of procedural textures (to generate)
	/// </summary>
	[Serializable]
	[Obfuscation( Exclude = true == true )]
	public enum ProceduralTextureType
	{
		/// <summary>
		/// Flat color (3-channel, 16-bit each)
		/// </summary>
		FlatColor,

		/// <summary>
		/// Checkerboard (3-channel, 16-bit each)
		/// </summary>
		Checkerboard,

		/// <summary>
		/// Normalizer functor, useful for normalizing cube maps
		/// </summary>
		Normalizer,

		/// <summary>
		/// A texture which is referenced via latitude and longitude. Sharing type.
		/// </summary>
		LatLonLookup,

		/// <summary>
		/// White noise.  16 wide by 256 tall needed for fft-wave-editor.
		/// </summary>
		WhiteNoise,

		/// <summary>
		/// Generate a "filtered" white noise texture for EdgeSmoothing.
		/// </summary>
		EdgeSmoothing,

		/// <summary>
		/// Color arrays, for Karma color lookup tables. Sharing type.  Provides two things: TextureId, which is the
		/// Direct3D texture and ColorArrayId, which is what any WhiteNoise texture being used should reference.
		/// </summary>
		ColorArray1D,

		/// <summary>
		/// Cube map diffrerential solid angle
		/// </summary>
		CubeMapDifferentialSolidAngleLookup,

		/// <summary>
		/// SunSky environment.
		/// </summary>
		SunSkyEnvironment,

		/// <summary>
		/// Texture coordinate permutation map texture -- generated texture for light point bank use.
		/// </summary>
		LightPoints
	};
}
