/*
 * Keeps a list of texture-coordinate mappings and, for each channel, an index into that list, so
 * several channels can share one mapping slot. The index array holds one entry per channel enum
 * value plus one, and every entry starts at -1 (unassigned). Adding a mapping reuses a slot that
 * already holds the same mapping, else the first null slot, else appends a new one. Removal never
 * shrinks the list but sets slots to null, so the indices other channels hold stay valid.
 * CheckMappingsForRemoval nulls every slot that no channel refers to, and it ignores the
 * PreScreenVertex channel, as the clearing code also does.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TextureCoordinateMappingSet : Daldarix.Common.Interfaces.Draw.ITextureCoordinateMappingSet, ICloneable
    {
        // index of which mappings correspond to each channel
        int[] channelIndices = Enumerable.Repeat<int>(-1, Enum.GetValues(typeof(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel)).Length + 1).ToArray();
        /// <summary>
        /// Slots may be null after removal, and their positions are what channelIndices refers to;
        /// entries must not be removed or reordered while channels point at later slots.
        /// </summary>
        List<Daldarix.Common.Interfaces.Draw.TextureCoordinateMapping> mappings = new List<Daldarix.Common.Interfaces.Draw.TextureCoordinateMapping>();

        /// <summary>
        /// Counts slots, null ones included, so it is not the number of mappings in use.
        /// </summary>
        [XmlIgnore]
        public int NumberOfChannels
            => mappings.Count;

        public List<Daldarix.Common.Interfaces.Draw.TextureCoordinateMapping> ChannelMappings
        {
            get => mappings;
            set => mappings = value;
        }
        /// <summary>
        /// Copies element by element into the existing array rather than replacing it, so the
        /// array's length stays fixed: extra input values are ignored, and a shorter input leaves
        /// the remaining entries unchanged.
        /// </summary>
        public int[] ChannelIndices
        {
            get => channelIndices;
            set
            {
                for (int i = 0; (i < value.Length) && (i < channelIndices.Length); ++i)
                    channelIndices[i] = value[i];
            }
        }

        public TextureCoordinateMappingSet()
        {

        }

        public void AddMappingToAllChannels(Daldarix.Common.Interfaces.Draw.TextureCoordinateMapping map, bool checkForRemoval = true)
        {
            // ischecked ends up false in both cases (true becomes false, false stays false), so
            // none of the per-channel calls below prune. Pruning runs once at the end, if
            // requested, after every channel points at map.
            bool ischecked = checkForRemoval;

            if (checkForRemoval == true)
                ischecked = false;

            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.SpecularSurfaceTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.TransparencyMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.BumpMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.AnisotropicMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.AnisotropicRotationMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.MetallicMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.RoughnessMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.ClearCoatMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.ClearCoatRoughnessTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.ClearCoatNormalTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.EmissiveMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.FlakeColorMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.FlakeSizeMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.FlakeCoverageMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.FlakeRoughnessMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.FlipFlopAmountMapTextureCoordinateChannel, map, ischecked);
            AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.FlipFlopColorMapTextureCoordinateChannel, map, ischecked);

            if (checkForRemoval)
                CheckMappingsForRemoval();
        }
        /// <summary>
        /// Points one channel at map. The slot used is the last existing slot equal (==) to map,
        /// else the first null slot, else a new slot at the end. Example: with mappings [A, null,
        /// B], adding C fills slot 1, and adding B reuses slot 2.
        /// </summary>
        public void AddMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel channel, Daldarix.Common.Interfaces.Draw.TextureCoordinateMapping map, bool checkForRemoval = true)
        {
            int newindex = -1;

            for (int i = 0; i < mappings.Count; ++i)
            {
                if (mappings[i] == map)
                {
                    newindex = i;
                    ConsoleOutput.Verbose("TCMS: Mapping already in use, assigning to " + newindex);
                }
            }

            if (newindex == -1)
            {
                //try to find a null position to reuse
                int nullindex = -1;
                for (int i = 0; i < mappings.Count; ++i)
                {
                    if (mappings[i] == null)
                    {
                        nullindex = i;
                        break;
                    }
                }
                if (nullindex != -1)
                {
                    ConsoleOutput.Verbose("TCMS: Null mapping found, reusing slot " + nullindex);
                    mappings[nullindex] = map;
                    newindex = nullindex;
                }
                else
                {
                    ConsoleOutput.Verbose("TCMS: No null found, adding mapping to slot " + mappings.Count);
                    mappings.Add(map);
                    newindex = mappings.Count - 1;
                }
            }

            // Only this channel changes; if it was on another slot, that slot may now be
            // referenced by no channel until CheckMappingsForRemoval runs.
            channelIndices[(int)channel] = newindex;  //update map

            // When the map landed in slot 0, every still-unassigned channel except PreScreenVertex
            // is pointed at slot 0 too. A first mapping added to an empty set therefore becomes
            // the default for all channels.
            if (newindex == 0)                          //update any gaps so they also point to the first channel by default (should be removed if checkForRemoval==true)
            {
                for (int i = 0; i < channelIndices.Length; ++i)
                {
                    if (i == (int)Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.PreScreenVertexTextureCoordinateChannel)
                        continue;
                    if (channelIndices[i] == -1)
                    {
                        channelIndices[i] = newindex;
                    }
                }
            }

            if (checkForRemoval)
                CheckMappingsForRemoval();
        }

        /// <summary>
        /// Assigns a mapping to an existing mapping for a given channel
        /// </summary>
        public void AssignMappingToChannel(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel map, int mappingindex)
        {
            // Stores the index as given. An index outside the list makes lookups for this channel
            // report -1 or null, and the prune then nulls any slot left unreferenced.
            this.channelIndices[(int)map] = mappingindex;
            this.CheckMappingsForRemoval();
        }

        /// <summary>
        /// Clears all maps
        /// </summary>
        public void ClearMappings()
        {
            // channelIndices[(int)TextureCoordinateChannel.PreScreenVertexTextureCoordinateChannel] should not be -1
            for (int i = 0; i < channelIndices.Length; ++i)
            {
                // PreScreenVertex keeps whatever index it had. No prune is needed here because the
                // list is cleared outright.
                if (i == (int)Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.PreScreenVertexTextureCoordinateChannel)
                    continue;

                channelIndices[i] = -1;
            }

            mappings.Clear();
        }

        /// <summary>
        /// Clears a specific map
        /// </summary>
        public void ClearMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel channel)
        {
            // Unassigns one channel. The following prune nulls its old slot only if no other
            // channel, PreScreenVertex aside, still uses it.
            channelIndices[(int)channel] = -1;
            CheckMappingsForRemoval();
        }

        /// <summary>
        /// Remove the supplied mapping object from the mapping list.
        /// </summary>
        public void RemoveMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateMapping mapping)
        {
            //first find the index of the mapping we want to remove
            int foundindex = -1;
            // The loop has no break, so if the mapping appears more than once the last equal slot
            // wins.
            for (int i = 0; i < mappings.Count; ++i)
            {
                if (mappings[i] == mapping)
                    foundindex = i;
            }

            //no, set all channels pointing to it to -1
            if (foundindex != -1)
            {
                for (int i = 0; i < channelIndices.Length; ++i)
                {
                    if (i == (int)Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.PreScreenVertexTextureCoordinateChannel)
                        continue;

                    if (channelIndices[i] == foundindex)
                    {
                        channelIndices[i] = -1;
                    }
                }
            }

            // The prune runs even when the mapping was not found. It also nulls any other slot
            // that has become unreferenced, not only the removed one.
            CheckMappingsForRemoval();
        }

        /// <summary>
        /// Removes a particular mapping object from the mapping list and nullifys any channels pointing to it
        /// by not removing it from the list completely we preserve the index from the 
        /// </summary>
        public void RemoveParticularMapping(Daldarix.Common.Interfaces.Draw.TextureCoordinateMapping mapping)
        {
            //first find the index of the mapping we want to remove
            int foundindex = -1;
            for (int i = 0; i < mappings.Count; ++i)
            {
                if (mappings[i] == mapping)
                    foundindex = i;
            }

            //no, set all channels pointing to it to -1
            if (foundindex != -1)
            {
                for (int i = 0; i < channelIndices.Length; ++i)
                {
                    if (i == (int)Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.PreScreenVertexTextureCoordinateChannel)
                        continue;

                    if (channelIndices[i] == foundindex)
                    {
                        channelIndices[i] = -1;
                    }
                }

                ConsoleOutput.Verbose("TCMS: Slot " + foundindex + " is no longer in use. NULLifying.");
                // Unlike RemoveMapping, this nulls only the found slot and does not prune the
                // others. The slot is nulled even if PreScreenVertex still points at it.
                mappings[foundindex] = null;
            }
        }

        /// <summary>
        /// Transforms all procedural maps by the supplied matrix
        /// Used mostly for transforming cameras in a local space
        /// </summary>
        public void TransformAllProcedurals(Daldarix.Common.Base.Types.Matrix34 matrix)
        {
            foreach (var map in mappings)
            {
                // Null slots are skipped because the as cast yields null; only procedural mappings
                // change.
                var proc = map as Daldarix.Common.Interfaces.Draw.TextureCoordinateMappingProcedural;
                if (proc != null)
                {
                    var inv = proc.TexGenTransformInverse;
                    // The supplied matrix is the second operand, Multiply(inv, matrix); swapping
                    // the operands would give a different result whenever the two matrices do not
                    // commute.
                    inv = Daldarix.Common.Base.Types.Matrix34.Multiply(inv, matrix);
                    proc.TexGenTransformInverse = inv;
                }
            }
        }

        /// <summary>
        /// For each slot, looks for any channel other than PreScreenVertex that holds its index;
        /// slots with none are set to null rather than removed, so later adds can reuse them.
        /// Example: with three slots and indices diffuse=0, specular=0, bump=2, only slot 1 is
        /// nulled.
        /// </summary>
        protected void CheckMappingsForRemoval()
        {
            for (int i = 0; i < mappings.Count; ++i)
            {
                bool found = false;
                for (int j = 0; j < channelIndices.Length; ++j)
                {
                    if (j == (int)Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel.PreScreenVertexTextureCoordinateChannel)
                        continue;

                    if (channelIndices[j] == i)
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    // not in use so NULL it out so it can be reused
                    ConsoleOutput.Verbose("TCMS: Slot " + i + " is no longer in use. NULLifying.");
                    mappings[i] = null;
                }
            }
        }

        public Daldarix.Common.Interfaces.Draw.TextureCoordinateMapping this[Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel textype]
        {
            get
            {
                // GetChannelData has already turned unassigned or out-of-range indices into -1,
                // which fails the range test and yields null. A valid index can still return null
                // if its slot was nulled.
                int channel = GetChannelData(textype);
                if (channel >= 0 && channel < mappings.Count)
                {
                    return mappings[channel];
                }

                return null;
            }
        }
        /// <summary>
        /// Takes a raw slot index rather than a channel; out-of-range indices return null instead
        /// of throwing.
        /// </summary>
        public Daldarix.Common.Interfaces.Draw.TextureCoordinateMapping GetChannel(int channel)
        {
            if (channel >= 0 && channel < mappings.Count)
            {
                return mappings[channel];
            }

            return null;
        }

        /// <summary>
        /// Gets the mapping index for the supplied channel
        /// </summary>
        public int GetChannelData(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel textype)
        {
            // long form of int casting
            int index = channelIndices[(int)textype];
            // Example: with two slots, a stored index of 3 and a stored index of -1 both come back
            // as -1.
            if (index < 0 || index >= mappings.Count)
                return -1;

            return index;
        }

        /// <summary>
        /// Checks for the existence of a texture coordinate in the set
        /// </summary>
        public bool HasChannelData(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel textype)
        {
            // Only the index range is tested, so this is also true for a channel whose slot has
            // been nulled.
            return this.GetChannelData(textype) != -1;
        }

        /// <summary>
        /// Trys to get data from the set, sets "channel" param to -1 if not found
        /// </summary>
        public bool TryGetChannelData(Daldarix.Common.Interfaces.Draw.TextureCoordinateChannel textype, out int channel)
        {
            // long form of int casting
            channel = channelIndices[(int)textype];

            // Same range rule as GetChannelData; the out parameter is -1 whenever false is
            // returned.
            if (channel < 0 || channel >= mappings.Count)
            {
                channel = -1;
            }

            return channel != -1;
        }

        public object Clone()
        {
            TextureCoordinateMappingSet ret = new TextureCoordinateMappingSet();
            ret.mappings = new List<Common.Interfaces.Draw.TextureCoordinateMapping>();
            // Each mapping is cloned through its own Clone, and null slots stay null, so slot
            // positions and the copied channel indices keep lining up.
            foreach (var map in mappings)
                ret.mappings.Add(map?.Clone() as Daldarix.Common.Interfaces.Draw.TextureCoordinateMapping);

            if (channelIndices != null)
            {
                // Replaces the new set's -1-filled array with a same-length copy of this set's
                // indices.
                ret.channelIndices = new int[channelIndices.Length];
                for (int i = 0; i < channelIndices.Length; ++i)
                    ret.channelIndices[i] = channelIndices[i];
            }

            return ret;
        }
    }
}
