using System;

using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Draw
{
	/// <summary>
	/// represents a set of texture coordinate mapping types and channels.
	/// use this interface to get or set a specific mapping block that is described
	/// by a particular TextureCoordinateChannel (CurrentTextureCoordinateChannel)
	/// and associate that mapping with a channel that describes where the texture
	/// is to be applied.
	/// </summary>
	public interface ITextureCoordinateMappingSet : ICloneable
	{
		/// <summary>
		/// gets the number of non-null channels in ChannelIndices that describe 
		/// where a texture coordinate mapping is to be applied, during chaining
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnore]
		int NumberOfChannels { get; }

		/// <summary>
		/// ChannelIndices[i] specifies an index into the array of coordinates
		/// that are associated with a mesh, during chaining of the mapping system
		/// when a null is encountered, no more mesh channels are processed.
		/// </summary>
		int[] ChannelIndices { get; set; }

		/// <summary> adds a texture coordinate mapping to all channels
		/// </summary>
		void AddMappingToAllChannels( TextureCoordinateMapping map, bool checkForRemoval = true );

		/// <summary> adds a texture coordinate mapping to a specific channel,
		/// </summary>
		void AddMapping( TextureCoordinateChannel channel, TextureCoordinateMapping map, bool checkForRemoval = true );

		/// <summary> assigns a mapping to a particular texture coordinate mapping type
		/// </summary>
		void AssignMappingToChannel( TextureCoordinateChannel map, int mappingindex );

		/// <summary> sets all channels to null
		/// </summary>
		void ClearMappings();

		/// <summary> clears a particular channel
		/// </summary>
		void ClearMapping( TextureCoordinateChannel channel );

		/// <summary> removes all copies of this mapping maintained in this class
		/// </summary>
		void RemoveMapping( TextureCoordinateMapping mapping );

		/// <summary>
		/// This removes all references to this object from this map set. It should only be
		/// used by trained professionals.
		/// </summary>
		void RemoveParticularMapping( TextureCoordinateMapping mapping );

		/// <summary>
		/// gets a particular texture coordinate mapping by type
		/// </summary>
		TextureCoordinateMapping this[TextureCoordinateChannel textype] { get; }

		/// <summary>
		/// gets a particular channel (a little obscure sometimes to use this one!)
		/// </summary>
		TextureCoordinateMapping GetChannel( int channel );

		/// <summary>
		/// gets channel data index (also kind of useless for this implementation since
		/// it is a one to one mapping with the mapping types themselves
		/// </summary>
		int GetChannelData( TextureCoordinateChannel textype );

		/// <summary>
		/// query if we have a particular texture coordinate mapping channel already
		/// </summary>
		bool HasChannelData( TextureCoordinateChannel textype );

		/// <summary>
		/// tries to get the channel data index of a particular texture coordinate mapping type
		/// </summary>
		bool TryGetChannelData( TextureCoordinateChannel textype, out int channel );

		/// <summary>
		/// transforms all texture coordinate mappings with the indicated 
		/// procedural geometry transform
		/// </summary>
		void TransformAllProcedurals( Matrix34 matrix );
	}
}
