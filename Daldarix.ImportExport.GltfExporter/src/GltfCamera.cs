/*
 * Camera settings for export, defaulting to perspective with vertical FOV 0.7, aspect 1.44 and
 * both magnifications 1. IsValid is false until mID is set to zero or more.
 */
namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfCamera
    {
        public int mID { get; set; }
        public bool mIsPerspective { get; set; }
        public float mVertFOV { get; set; }
        public float mAspectRatio { get; set; }
        public float mXmag { get; set; }
        public float mYmag { get; set; }

        public bool IsValid()
        {
            return mID >= 0;
        }

        public GltfCamera()
        {
            mID = -1;
            mIsPerspective = true;
            mVertFOV = 0.7f;
            mAspectRatio = 1.44f;
            mXmag = 1.0f;
            mYmag = 1.0f;
        }
    }
}
