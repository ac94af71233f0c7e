using System.Collections.Generic;

using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Draw
{
	/// <summary>
	/// Represents an interface to the collection of texture coordinates. A mesh may have zero to any
	/// number of channels. Individual channels can be specified in a sparse fashion,
	/// without the need to initialize all intermediate channels.
	/// </summary>
	public interface IMeshTextureCoordinates
	{
		/// <summary> number of channels that are valid in this instance of coordinates
		/// </summary>
		int NumberOfChannels { get; }

		/// <summary>
		/// Creates a new texture coordinate channel, returns the index of the channel being created
		/// </summary>
		int CreateTextureCoordinateChannel(int numcomponents);

		/// <summary>
		/// Assigns the data to a specific channel
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="channel">The channel.</param>
		void AssignDataToChannel(TextureCoordinateChannel data, int channel);

		/// <summary>
		///  Adds the texture coordinate to end of the specified channel array, WITHOUT TESTING if the array length is the same!
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="tc">The tc.</param>
		int AddTextureCoordinate(int channel, Float2 tc);

		/// <summary>
		/// Adds the texture coordinate to the specified channel, WITHOUT TESTING if the array length is the same!
		/// </summary>
		void AddTextureCoordinates(int channel, List<Float2> tcs);

		/// <summary>
		/// Adds the texture coordinate to the specified channel, WITHOUT TESTING if the array length is the same!
		/// </summary>
		void AddTextureCoordinates(int channel, Float2[] tcs);

		/// <summary>
		///  Adds the texture coordinate to end of the specified channel array, WITHOUT TESTING if the array length is the same!
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="tc">The tc.</param>
		int AddTextureCoordinate(int channel, Float3 tc);

		/// <summary>
		/// Adds the texture coordinate to the specified channel, WITHOUT TESTING if the array length is the same!
		/// </summary>
		void AddTextureCoordinates(int channel, List<Float3> tcs);

		/// <summary>
		/// Adds the texture coordinate to the specified channel, WITHOUT TESTING if the array length is the same!
		/// </summary>
		void AddTextureCoordinates(int channel, Float3[] tcs);

		/// <summary>
		/// Call only from Mesh module, giving the list to the user can
		/// compromise the entire system. Use this method to enforce all vertex attribute
		/// arrays being the same length.
		/// </summary>
		void EnforceArrayLengthMatching(int length);

		/// <summary> call only from Mesh module, giving the list to the user can
		/// compromise the entire system.
		///  Returns a boolean indicating whether or not the calculated count
		/// for the individual arrays, including the normal array, are aligned.
		/// </summary>
		bool CheckArrayLengthMatching(int length);

		/// <summary>
		/// Copies the channels from passed in descriptor. Data arrays are not copied,
		/// only the channel arrays are created, with the right number of components.
		/// </summary>
		void CopyChannelTypesOnly(IMeshTextureCoordinates src);

		/// <summary> 
		/// Duplicates an index (from this meshes channel array) to a compatible index in the meshtexture arrays.
		/// </summary>
		/// <param name="meshTextureCoordinates">The mesh texture coordinates.</param>
		/// <param name="index">The index.</param>
		void DuplicateIndexIntoMesh(int index, IMeshTextureCoordinates meshTextureCoordinates);
		/// <summary>
		/// Copies the channels from passed in descriptor. If any data is found in the 
		/// channels they are overwritten, but the channels that are not specified
		/// are left intact
		/// </summary>
		void CopyChannelsFrom(IMeshTextureCoordinates inputcoordinates);

		/// <summary>
		/// gets a particular texture coordinate channel by channel index
		/// </summary>
		IMeshTextureCoordinateChannel this[int channelindex] { get; }

		/// <summary>
		/// gets a particular texture coordinate channel by type
		/// </summary>
		IMeshTextureCoordinateChannel this[TextureCoordinateChannel textype] { get; }

		/// <summary>
		/// gets a texture coordinate channel by index
		/// </summary>
		IMeshTextureCoordinateChannel GetChannel(int channelindex);

		/// <summary>
		/// gets a texture coordinate channel by type
		/// </summary>
		int GetDataChannel(TextureCoordinateChannel textype);

		/// <summary>
		/// query if a texture coordinate channel by type has been added to this mesh
		/// </summary>
		bool HasDataChannel(TextureCoordinateChannel textype);
	}
}
