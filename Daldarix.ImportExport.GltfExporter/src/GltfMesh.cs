/*
 * Groups the primitives of one exported mesh with a buffer; the ID stays -1 and the buffer stays
 * null until assigned.
 */
using System.Collections.Generic;

namespace Daldarix.ImportExport.GltfExporter {
    public class GltfMesh {
        public int mID { get; set; }
        public List<GltfPrimitive> mPrimitives;
        public GltfBuffer mBuffer;

        public GltfMesh() {
            mPrimitives = new List<GltfPrimitive>();
            mID = -1;
            mBuffer = null;
        }
    }
}
