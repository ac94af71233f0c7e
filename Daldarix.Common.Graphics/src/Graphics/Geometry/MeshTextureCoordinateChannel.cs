/*
 * Holds one texture coordinate channel whose entries are either all two-component or all
 * three-component, chosen once by the constructor. The constructor creates exactly one of the two
 * lists, and every other member checks or uses that list. NumberOfComponents reads back which list
 * exists. Adds return the new entry's index, and the length methods pad or check the list against
 * an outside count, such as the vertex count. DuplicateIndexIntoChannel copies a single entry into
 * another channel of the same width.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class MeshTextureCoordinateChannel : IMeshTextureCoordinateChannel
    {
        #region Private Data

        /// <summary>
        /// After a valid construction only one of these two lists is non-null, and that list
        /// decides NumberOfComponents.
        /// </summary>
        private readonly List<Float2> tex2;
        private readonly List<Float3> tex3;

        #endregion

        #region Public Properties

        public List<Float2> Tex2 => tex2;

        public List<Float3> Tex3 => tex3;

        /// <summary>
        /// Checks tex2 first. Gives 0 when the constructor got a count other than 2 or 3.
        /// </summary>
        public int NumberOfComponents
        {
            get
            {
                if (tex2 != null)
                {
                    return 2;
                }
                if (tex3 != null)
                {
                    return 3;
                }
                return 0;
            }
        }

        #endregion

        #region Construction and Destruction

        public MeshTextureCoordinateChannel(int numcomponents)
        {
            switch (numcomponents)
            {
                case 2:
                    {
                        tex2 = new List<Float2>();
                        break;
                    }
                case 3:
                    {
                        tex3 = new List<Float3>();
                        break;
                    }
                default:
                    {
                        // Only logs the error. Both lists stay null, so the channel reports 0
                        // components.
                        ConsoleOutput.Error("Number of componenets in a texture coordinate channel MUST be 2 or 3.");
                        break;
                    }
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Drops the components the channel can't hold: (1, 2, 3, 4) is stored as (1, 2) in a
        /// two-component channel. Returns -1 and adds nothing when the channel has no list.
        /// </summary>
        public int AddTextureCoordinate(Float4 tc)
        {
            if (NumberOfComponents == 2)
            {
                return AddTextureCoordinate(new Float2(tc.X, tc.Y));
            }
            else if (NumberOfComponents == 3)
            {
                return AddTextureCoordinate(new Float3(tc.X, tc.Y, tc.Z));
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Requires a two-component channel, because tex2 is null otherwise. Returns the new
        /// entry's index: with 3 entries already present it returns 3.
        /// </summary>
        public int AddTextureCoordinate(Float2 tc)
        {
            tex2.Add(tc);
            return tex2.Count - 1;
        }

        public void AddTextureCoordinates(IEnumerable<Float2> tcs)
        {
            tex2.AddRange(tcs);
        }

        /// <summary>
        /// Requires a three-component channel, because tex3 is null otherwise.
        /// </summary>
        public int AddTextureCoordinate(Float3 tc)
        {
            tex3.Add(tc);
            return tex3.Count - 1;
        }

        public void AddTextureCoordinates(IEnumerable<Float3> tcs)
        {
            tex3.AddRange(tcs);
        }

        /// <summary>
        /// Only appends origin values until the list reaches length. A longer list is left as it
        /// is.
        /// </summary>
        public void EnforceArrayLengthMatching(int length)
        {
            if (tex2 != null)
            {
                while (tex2.Count < length)
                {
                    tex2.Add(Float2.Origin);
                }
            }
            if (tex3 != null)
            {
                while (tex3.Count < length)
                {
                    tex3.Add(Float3.Origin);
                }
            }
        }

        /// <summary>
        /// A channel with 0 components always counts as matching.
        /// </summary>
        public bool CheckArrayLengthMatching(int length)
        {
            if (NumberOfComponents == 2)
            {
                return tex2.Count == length;
            }
            if (NumberOfComponents == 3)
            {
                return tex3.Count == length;
            }
            return true;
        }

        /// <summary>
        /// Appends this channel's entry at index to the target's list of the same width. The target
        /// must already have that list, and index must be within this channel's list.
        /// </summary>
        public void DuplicateIndexIntoChannel(int index, IMeshTextureCoordinateChannel meshTextureCoordinateChannel)
        {
            if (NumberOfComponents == 2)
            {
                meshTextureCoordinateChannel.Tex2.Add(tex2[index]);
            }
            if (NumberOfComponents == 3)
            {
                meshTextureCoordinateChannel.Tex3.Add(tex3[index]);
            }
        }
        #endregion
    }
}
