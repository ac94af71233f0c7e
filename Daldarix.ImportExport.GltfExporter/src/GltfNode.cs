/*
 * Scene-graph node that holds a transform, visibility, a name and indices into the mesh, camera
 * and light arrays, with -1 meaning none. Parent and child links are kept in both directions by
 * CloneAsChild.
 */
using System.Collections.Generic;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{ 
    public class GltfNode
    {
        public int mID { get; set; }
        public string mName { get; set; }
        public bool mVisible { get; set; }
        public int mMeshID { get; set; }
        public int mCameraID { get; set; }
        public int mLightID { get; set; }
        public Matrix34 mTM;
        public GltfNode mParent;
        public List<GltfNode> mChildren;

        public GltfNode()
        {
            mID = -1;
            mChildren = new List<GltfNode>();
            mVisible = true;
            mMeshID = -1;
            mCameraID = -1;
            mLightID = -1;
            mTM = Matrix34.Identity;
            mParent = null;
        }

        /// <summary>
        /// The copy gets a fresh id of -1, no parent and an empty child list, and its name gains
        /// the "_clonedChild" suffix.
        /// </summary>
        public GltfNode Clone()
        {
            GltfNode ret = new GltfNode()
            {
                mTM = this.mTM,
                mName = this.mName + "_clonedChild",
                mVisible = this.mVisible,
                mMeshID = this.mMeshID,
                mCameraID = this.mCameraID,
                mLightID = this.mLightID
            };
            return ret;
        }

        /// <summary>
        /// Links the copy in both directions and resets its transform to identity, so its placement
        /// comes only from this node.
        /// </summary>
        public GltfNode CloneAsChild()
        {
            GltfNode child = Clone();
            child.mTM = Matrix34.Identity;
            child.mParent = this;
            mChildren.Add(child);

            return child;
        }
    }

}
