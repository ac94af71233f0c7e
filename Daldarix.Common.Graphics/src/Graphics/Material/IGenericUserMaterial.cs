namespace Daldarix.Common.Graphics.Material
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// An interface to allow the common properties of generic materials to be accessed. This is both simple generic materials
	/// and user materials.
	/// </summary>
	public interface IGenericUserMaterial : ICloneable
	{
		/// <summary>
		/// Gets/sets the material parameters and properties.
		/// </summary>
		List<MaterialParameterItem> MaterialParameterItemList { get; set; }

		/// <summary>
		/// Returns true/false depending on whether the texture parameter can use the color gain and brightness channels
		/// or not.  For example:  bump maps can't, but base color maps can.
		/// </summary>
		/// <param name="parameter">The parameter to check.</param>
		/// <returns></returns>
		bool CanTextureParameterUseColorGain( String parameter );

		/// <summary>
		/// Returns true/false depending on whether the texture parameter can use the color gain and brightness channels
		/// or not.  For example:  bump maps can't, but base color maps can.
		/// </summary>
		/// <param name="parameter">The parameter to check.</param>
		/// <returns></returns>
		bool CanTextureParameterUseBrightness( String parameter );

		/// <summary>
		/// True if the texture parameter is a bump texture that is also allowed to use the normal map setting,
		/// false otherwise.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <returns>Whether the texture parameter is a bump texture.</returns>
		bool IsTextureParameterBumpTexture( string parameter );
	}
}
