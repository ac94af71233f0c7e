/*
 * Draco compression extension for a primitive, reported under the glTF name
 * KHR_draco_mesh_compression. It records a buffer view index and attribute name/id pairs.
 */
using Daldarix.Exchange.Scene.Types;
using System;
using System.Collections.Generic;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfPrimitiveDracoExtension : GltfExtension
    {
        public List<Tuple<string, int>> mAttributes = new List<Tuple<string, int>>();
        public int mBufferView;

        public override string mName { get => "KHR_draco_mesh_compression"; }

        public GltfPrimitiveDracoExtension()
        {
            // -1 marks a buffer view that has not been assigned yet.
            mBufferView = -1;
        }

        /// <summary>
        /// Builds a new attribute list with new tuples, so adding to the copy's list does not
        /// affect the source.
        /// </summary>
        public override GltfExtension Clone()
        {
            var ret = new GltfPrimitiveDracoExtension();

            ret.mBufferView = this.mBufferView;
            foreach (var attr in mAttributes)
            {
                ret.mAttributes.Add(new Tuple<string, int>(attr.Item1, attr.Item2));
            }

            return ret;
        }
    }
}
