/*
 * One animated property of one target node: the path it drives, its interpolation and its
 * keyframes. It defaults to linear interpolation and the translation path.
 */
using System.Collections.Generic;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfAnimationChannel
    {

        public enum PathType
        {
            PATH_TRANSLATION,
            PATH_ROTATION,
            PATH_SCALE
        }

        public enum InterpolationType
        {
            INTERPOLATION_LINEAR,
            INTERPOLATION_STEP,
            INTERPOLATION_CATMULLROMSPLINE,
            INTERPOLATION_CUBICSPLINE
        }

        public int mTargetId;
        public PathType mPath;
        public InterpolationType mInterpolation;
        /// <summary>
        /// Both accessor ids stay -1 until WriteAnimationToFile adds accessors; mKeyAccessorId then
        /// points at the times and mAccessorId at the values.
        /// </summary>
        public int mAccessorId;
        public int mKeyAccessorId;
        public List<GltfAnimationKeyframe> mKeyframes = new List<GltfAnimationKeyframe>();


        public GltfAnimationChannel()
        {
            mTargetId = -1;
            mAccessorId = -1;
            mKeyAccessorId = -1;
            mPath = PathType.PATH_TRANSLATION;
            mInterpolation = InterpolationType.INTERPOLATION_LINEAR;
        }
    }
}
