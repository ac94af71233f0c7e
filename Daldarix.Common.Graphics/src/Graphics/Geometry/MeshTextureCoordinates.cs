/*
 * Keeps an ordered set of texture coordinate channels and a map from each TextureCoordinateChannel
 * data type to a channel index. CreateTextureCoordinateChannel appends channels, and creating the
 * first one points every still-unassigned type except Undefined at channel 0. AssignDataToChannel
 * later redirects a type to another channel. The add and length methods pass through to the
 * channel chosen by index. The copy methods rebuild the channel layout from another
 * IMeshTextureCoordinates, either with or without its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class MeshTextureCoordinates : IMeshTextureCoordinates
    {
        #region Private Data

        /// <summary>
        /// One slot per enum value plus one extra, read by casting the enum to int, so each value
        /// used must fall inside the array. -1 means no channel is assigned.
        /// </summary>
        private readonly int[] channelIndices = System.Linq.Enumerable.ToArray<int>(System.Linq.Enumerable.Repeat(-1, Enum.GetValues(typeof(TextureCoordinateChannel)).Length + 1));
        private readonly List<MeshTextureCoordinateChannel> channels = new List<MeshTextureCoordinateChannel>();

        #endregion
        
        
        #region Public Properties

        public int NumberOfChannels => channels.Count;

        #endregion

        #region Construction and Destruction

        public MeshTextureCoordinates()
        {
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Returns the new channel's index. Only the first creation fills the map. For example,
        /// creating a 2-component and then a 3-component channel returns 0 and 1, and every type
        /// except Undefined maps to 0 until AssignDataToChannel changes it.
        /// </summary>
        public int CreateTextureCoordinateChannel(int numcomponents)
        {
            MeshTextureCoordinateChannel texturechannel = new MeshTextureCoordinateChannel(numcomponents);
            int newtextureindex = channels.Count;
            channels.Add(texturechannel);
            if (newtextureindex == 0)
            {
                for (int i = 0; i < channelIndices.Length; i++)
                {
                    if (i != (int)TextureCoordinateChannel.Undefined)
                    {
                        if (channelIndices[i] == -1)
                        {
                            channelIndices[i] = newtextureindex;
                        }
                    }
                }
            }
            return newtextureindex;
        }

        /// <summary>
        /// Overwrites the mapping without checking channel. An out-of-range value makes the type
        /// indexer return null.
        /// </summary>
        public void AssignDataToChannel(TextureCoordinateChannel data, int channel)
        {
            channelIndices[(int)data] = channel;
        }

        /// <summary>
        /// channel must be a valid index, and that channel's width must match the coordinate type.
        /// </summary>
        public int AddTextureCoordinate(int channel, Float2 tc)
        {
            return channels[channel].AddTextureCoordinate(tc);
        }

        public void AddTextureCoordinates(int channel, List<Float2> tcs)
        {
            channels[channel].AddTextureCoordinates(tcs);
        }

        public void AddTextureCoordinates(int channel, Float2[] tcs)
        {
            channels[channel].AddTextureCoordinates(tcs);
        }

        public int AddTextureCoordinate(int channel, Float3 tc)
        {
            return channels[channel].AddTextureCoordinate(tc);
        }

        public void AddTextureCoordinates(int channel, List<Float3> tcs)
        {
            channels[channel].AddTextureCoordinates(tcs);
        }

        public void AddTextureCoordinates(int channel, Float3[] tcs)
        {
            channels[channel].AddTextureCoordinates(tcs);
        }

        /// <summary>
        /// Pads every channel to length, for example to keep each one as long as the vertex list.
        /// </summary>
        public void EnforceArrayLengthMatching(int length)
        {
            for (int i = 0; i < channels.Count; i++)
            {
                channels[i].EnforceArrayLengthMatching(length);
            }
        }

        /// <summary>
        /// Returns false at the first channel whose length differs. A mesh with no channels gives
        /// true.
        /// </summary>
        public bool CheckArrayLengthMatching(int length)
        {
            for (int i = 0; i < channels.Count; i++)
            {
                if (!channels[i].CheckArrayLengthMatching(length))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends to any existing channels without clearing them. Source channels with 0
        /// components are skipped, so later channels can land at lower indices than in src.
        /// </summary>
        public void CopyChannelTypesOnly(IMeshTextureCoordinates src)
        {
            for (int i = 0; i < src.NumberOfChannels; i++)
            {
                if (src.GetChannel(i).NumberOfComponents == 2)
                {
                    CreateTextureCoordinateChannel(2);
                }
                else if (src.GetChannel(i).NumberOfComponents == 3)
                {
                    CreateTextureCoordinateChannel(3);
                }
            }
        }

        /// <summary>
        /// Pairs channels by position up to the smaller channel count. index must be valid in each
        /// source channel.
        /// </summary>
        public void DuplicateIndexIntoMesh(int index, IMeshTextureCoordinates meshTextureCoordinates)
        {
            int totalchannels = Math.Min(meshTextureCoordinates.NumberOfChannels, NumberOfChannels);
            for (int i = 0; i < totalchannels; i++)
            {
                GetChannel(i).DuplicateIndexIntoChannel(index, meshTextureCoordinates.GetChannel(i));
            }
        }

        /// <summary>
        /// Clears the channels but not channelIndices, so earlier type assignments survive and the
        /// new channel 0 fills only slots still at -1. Every source channel creates one channel, so
        /// i stays aligned, and a 0-component source channel gets an empty channel.
        /// </summary>
        public void CopyChannelsFrom(IMeshTextureCoordinates inputcoordinates)
        {
            channels.Clear();
            for (int i = 0; i < inputcoordinates.NumberOfChannels; i++)
            {
                CreateTextureCoordinateChannel(inputcoordinates[i].NumberOfComponents);
                switch (inputcoordinates[i].NumberOfComponents)
                {
                    default:
                        break;
                    case 2:
                        AddTextureCoordinates(i, inputcoordinates[i].Tex2);
                        break;
                    case 3:
                        AddTextureCoordinates(i, inputcoordinates[i].Tex3);
                        break;
                }
            }
        }

        public IMeshTextureCoordinateChannel this[int channelindex] => GetChannel(channelindex);

        /// <summary>
        /// An unmapped type gives -1, which GetChannel turns into null.
        /// </summary>
        public IMeshTextureCoordinateChannel this[TextureCoordinateChannel textype] => GetChannel(GetDataChannel(textype));

        /// <summary>
        /// Returns null, not an exception, for an index outside the channel list.
        /// </summary>
        public IMeshTextureCoordinateChannel GetChannel(int channelindex)
        {
            if (channelindex >= 0 && channelindex < channels.Count)
            {
                return channels[channelindex];
            }
            return null;
        }

        public int GetDataChannel(TextureCoordinateChannel textype)
        {
            return channelIndices[(int)textype];
        }

        /// <summary>
        /// True once the type has a channel index, even one that no longer exists after
        /// CopyChannelsFrom.
        /// </summary>
        public bool HasDataChannel(TextureCoordinateChannel textype)
        {
            return channelIndices[(int)textype] != -1;
        }
        #endregion
    }
}
