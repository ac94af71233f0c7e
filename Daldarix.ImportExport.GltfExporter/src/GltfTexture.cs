/*
 * Describes one exported texture by the IDs of its sampler and image source. Every ID starts at -1
 * until it is assigned, and both flags start false.
 */
namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfTexture
    {
        public bool mWasBaked = false;
        public int mID { get; set; }
        public int mSamplerId { get; set; }
        public int mSourceId { get; set; }
        public bool mIsNormalMap { get; set; }
        public GltfTexture()
        {
            mID = -1;
            mSamplerId = -1;
            mSourceId = -1;
            mIsNormalMap = false;
            mWasBaked = false;
        }

    }
}
