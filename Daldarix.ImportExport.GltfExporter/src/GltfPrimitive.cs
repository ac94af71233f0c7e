/*
 * Describes one glTF mesh primitive through integer ids for its index, position, normal, two UV
 * and vertex-color data and its material, with -1 meaning absent. It also carries a list of
 * extensions.
 */
using System.Collections.Generic;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfPrimitive
    {
        public int mIndicesID { get; set; }
        public int mPositionID { get; set; }
        public int mNormalID { get; set; }
        public int mTexUVID { get; set; }
        public int mTexUV2ID { get; set; }
        public int mMaterialID { get; set; }
        public int mVertexColorsID { get; set; }

        public List<GltfExtension> mExtensions { get; set; }

        public GltfPrimitive()
        {
            mIndicesID = -1;
            mPositionID = -1;
            mNormalID = -1;
            mTexUVID = -1;
            mTexUV2ID = -1;
            mMaterialID = -1;
            mVertexColorsID = -1;

            mExtensions = new List<GltfExtension>();
        }

        /// <summary>
        /// The ids are copied and each extension is copied through its own Clone, so changing the
        /// copy's extension list or entries leaves the original untouched.
        /// </summary>
        public GltfPrimitive Clone()
        {
            GltfPrimitive ret = new GltfPrimitive();
            ret.mIndicesID = this.mIndicesID;
            ret.mPositionID = this.mPositionID;
            ret.mNormalID = this.mNormalID;
            ret.mTexUVID = this.mTexUVID;
            ret.mTexUV2ID = this.mTexUV2ID;
            ret.mMaterialID = this.mMaterialID;
            ret.mVertexColorsID = this.mVertexColorsID;

            foreach(GltfExtension extension in mExtensions)
            {
                ret.mExtensions.Add(extension.Clone());
            }

            return ret;
        }
    }
}
