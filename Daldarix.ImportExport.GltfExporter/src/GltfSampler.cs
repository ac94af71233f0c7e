/*
 * glTF texture sampler whose enum values are the OpenGL/WebGL constants that glTF uses for filter
 * and wrap modes. It defaults to linear filtering, repeat wrapping on both axes and an id of -1.
 */
namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfSampler
    {
        public enum EMagFilter
        {
            NEAREST = 0x2600,
            LINEAR = 0x2601
        }

        /// <summary>
        /// Adds the four mipmap modes to the magnification choices; the LINEAR default does not
        /// sample mipmaps.
        /// </summary>
        public enum EMinFilter
        {
            NEAREST = 0x2600,
            LINEAR = 0x2601,
            NEAREST_MIMAP_NEAREST = 0x2700,
            LINEAR_MIMMAP_NEAREST = 0x2701,
            NEAREST_MIPMAP_LINEAR = 0x2702,
            LINEAR_MIMMAP_LINEAR = 0x2703
        }

        /// <summary>
        /// S and T wrap modes are set separately, and both default to REPEAT.
        /// </summary>
        public enum EWrap
        {
            CLAMP_TO_EDGE = 0x812F,
            MIRRORED_REPEAT = 0x8370,
            REPEAT = 0x2901
        }

        public int mID { get; set; }
        public EMagFilter mMagFilter { get; set; }
        public EMinFilter mMinFilter { get; set; }
        public EWrap mWrapS { get; set; }
        public EWrap mWrapT { get; set; }

        public GltfSampler()
        {
            mID = -1;
            mMagFilter = EMagFilter.LINEAR;
            mMinFilter = EMinFilter.LINEAR;
            mWrapS = EWrap.REPEAT;
            mWrapT = EWrap.REPEAT;
        }
    }
}
