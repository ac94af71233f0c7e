namespace Daldarix.Common.Graphics.Interfaces.Draw
{
	/// <summary>
	/// State enumeration for D3D9 sampler state, which is per Texture object rather than
	/// per texture index as with the next generation SM4 interfaces.
	/// </summary>
	public enum SamplerStateEnum
	{
		/// <summary>
		/// Texture address mode for the u-coordinate. The default value is TextureAddressWrap.
		/// </summary>
		AddressU,

		/// <summary>
		/// Texture address mode for the v-coordinate. The default value is TextureAddressWrap.
		/// </summary>
		AddressV,

		/// <summary>
		/// Texture address mode for the w-coordinate. The default value is TextureAddressWrap.
		/// </summary>
		AddressW,

		/// <summary>
		/// Texture filter method to use for both magnification and minification filters. The filter type is eMinPoint, eMinLinear, eMinAnisotropic, or eMinFlatケ Cubic. If you are using SetTextureStageState, this renderstate is D3DTSS_MINFILTER in the D3DTEXTURESTAGESTATETYPE enumerated type. The default value is eMinPoint.
		/// </summary>
		Filter,

		/// <summary>
		/// Border color. For SetTexture, this renderstate is D3DTSS_BORDERCOLOR in the D3DTEXTURESTAGESTATETYPE enumerated type. The default value is 0.
		/// </summary>
		BorderColor,

		/// <summary>
		/// Texture level-of-detail bias. For SetTexture, this renderstate is D3DTSS_MIPMAPLODBIAS. The default value is 0.0f.
		/// </summary>
		MipMapLodBias
	}
}
