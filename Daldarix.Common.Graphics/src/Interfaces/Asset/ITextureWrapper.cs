namespace Daldarix.Common.Interfaces.Asset
{
	using global::System;
	using Daldarix.Common.Base.Types;
	using Daldarix.Common.Graphics.Direct3DWrapper;
	using Daldarix.Common.Interfaces.Draw;
	using Daldarix.Common.Graphics.Framework;
	using Daldarix.Exchange.Imaging.Types;

	/// <summary>
	/// Store a link to a texture.
	/// </summary>
	public interface ITextureWrapper : IAssetWrapper, IDisposable, ICloneable
	{
		/// <summary>
		/// after the image is loaded, do we use the settings to mark how to truly interpret the
		/// texture for normal mapping.  This eliminates the need for 2D and 3D texture coordinate
		/// transforms in the shaders
		/// </summary>
		Boolean DoNormalMapConversion { get; set; }

		/// <summary>
		/// Trigger a heuristic check against the fully loaded texture to see if it has the
		/// shape of a normal map.  This only runs the first time the texture is updated.
		/// </summary>
		Boolean DoNormalMapHeuristicCheck { get; set; }

		/// <summary>
		/// Gets the resolutions of the texture.	If unset, this throws.  Use HasTexture to verify someone
		/// has loaded a texture first.
		/// </summary>
		Int2 Resolution { get; }

		/// <summary>
		/// Gets the format of the texture if it has been resolved, otherwise it throws.  Use HasTexture
		/// to verify someone has loaded a texture first.
		/// </summary>
		Format Format { get; }

		/// <summary>
		/// Gets whether this texture is flagged formally as an RGBE texture.
		/// </summary>
		Boolean IsRgbe { get; }

		/// <summary>
		/// Gets how many mip maps can be generated, in all directions, evenly.  If unset, this throws.
		/// Use HasTexture to verify someone has loaded a texture first.
		/// 
		/// Note the W is currently the log of the LARGEST AXIS.  I had this as min in the prior implementation.
		/// </summary>
		Float4 ResolutionSpread { get; }

		/// <summary>
		/// Gets the aspect ratio of the texture's resolution.	If unset, this throws. Use HasTexture to
		/// verify someone has loaded a texture first.
		/// </summary>
		Single AspectRatio { get; }


		/// <summary>
		/// Gets the current underlying image.  This will be null if either the implementation strategy calls not
		/// just for a resolution or if it has been released manually.
		/// </summary>
		Image AssetImage { get; }

		/// <summary>
		/// Releases the raw image if it is around.
		/// </summary>
		void ReleaseImage();

		/// <summary>
		/// Gets the texture.	If unset, this throws.	Use HasTexture to verify someone has loaded a texture first.
		/// </summary>
		BaseTexture AssetTexture { get; }

		/// <summary>
		/// If true, don't attempt to resolve the input uri resource.
		/// </summary>
		Boolean DisallowResolutionAttempts { get; set; }

		/// <summary>
		/// Does the texture wrapper track against a valid image and texture.
		/// </summary>
		/// <returns>True if there is a valid image that has a valid texture, false otherwise.</returns>
		Boolean IsUsableTexture();

		/// <summary>
		/// Applies the new texture settings, rebuilding the texture as necessary.  Cube maps will
		/// just ignore this call.
		/// </summary>
		/// <param name="doNormalMapHeuristic">If true, doNormalMapHeuristic.</param>
		/// <param name="doNormalMapConversion">If true, doNormalMapConversion.</param>
		void ApplySettings( Boolean doNormalMapHeuristic, Boolean doNormalMapConversion );
	}
}
