using System.Collections.Generic;

using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Draw
{
	/// <summary>
	/// Represents a single texture coordinate channel in a mesh. A channel can either have
	/// 2 components or 3 components. It is an error to create a channel with a different
	/// number and nothing prevents mixing of 2 and 3 components in a single channel (of course).
	/// Typically, 2-component textures are for uv-mapping while 3-component textures are often used
	/// for cubemapping or volumetric (3d lut) textures.
	/// </summary>
	public interface IMeshTextureCoordinateChannel
	{
		/// <summary>
		/// Gets the 2-component texture coordinates as Float2's. This will return null if the
		/// number of components is not set to 2.
		/// </summary>
		List<Float2> Tex2 { get; }

		/// <summary>
		/// Gets the 3-component texture coordinates as Float3's. This will return null if the
		/// number of components is not set to 3.
		/// </summary>
		List<Float3> Tex3 { get; }

		/// <summary> number of components in each texture coordinate entry </summary>
		int NumberOfComponents { get; }

		/// <summary>
		/// Adds the texture coordinate to end of the array, WITHOUT TESTING if the array length is the same!
		/// </summary>
		/// <param name="tc">The tc.</param>
		int AddTextureCoordinate(Float4 tc);

		/// <summary>
		/// Adds the texture coordinate to end of the array, WITHOUT TESTING if the array length is the same!
		/// </summary>
		/// <param name="tc">The tc.</param>
		int AddTextureCoordinate(Float2 tc);

		/// <summary>
		/// Adds the texture coordinates to the array, WITHOUT TESTING if the array length is the same!
		/// </summary>
		void AddTextureCoordinates(IEnumerable<Float2> tcs);

		/// <summary>
		/// Adds the texture coordinate to end of the array, WITHOUT TESTING if the array length is the same!
		/// </summary>
		/// <param name="tc">The tc.</param>
		int AddTextureCoordinate(Float3 tc);

		/// <summary>
		/// Adds the texture coordinates to the array, WITHOUT TESTING if the array length is the same!
		/// </summary>
		void AddTextureCoordinates(IEnumerable<Float3> tcs);

		/// <summary>
		/// Call only from Mesh module, giving the list to the user can
		/// compromise the entire system. Use this method to enforce all vertex attribute
		/// arrays being the same length.
		/// </summary>
		void EnforceArrayLengthMatching(int length);

		/// <summary>
		/// Call only from Mesh module, giving the list to the user can
		/// compromise the entire system.
		///  Returns a boolean indicating whether or not the calculated count
		/// for the individual arrays, including the texture coordinate array, are aligned.
		/// </summary>
		bool CheckArrayLengthMatching(int length);

		/// <summary>
		/// This copies the entry at index into the given channel. Tex2 is null unless a channel has
		/// 2 components and Tex3 is null unless it has 3, so the source and target channels should
		/// agree on NumberOfComponents. Appending one entry to a single channel can leave that
		/// channel's length out of step with the vertex count. CheckArrayLengthMatching(length)
		/// tests for that, and EnforceArrayLengthMatching(length) brings the channel back to the
		/// expected length.
		/// </summary>
		void DuplicateIndexIntoChannel(int index, IMeshTextureCoordinateChannel meshTextureCoordinateChannel);
	}
}
