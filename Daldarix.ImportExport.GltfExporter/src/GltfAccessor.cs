/*
 * Holds one glTF accessor's fields and can track per-component bounds of the values it covers. Ids
 * default to -1 and the other fields to zero or Unknown until a writer fills them, as
 * GltfAnimation does after adding the accessor to the scene. InstrumentMinMax must run before any
 * UpdateMin or UpdateMax call, because both read mMin or mMax, which stay null after construction.
 * Each overload touches only as many leading slots as its input has components, so slots beyond
 * that keep their seed values.
 */
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfAccessor
    {
        //
        // Data type of this accessor
        public enum DataType
        {
            Unknown,
            Scalar,
            Vec2,
            Vec3,
            Vec4
        }

        // Gltf Specification properties.
        public int mID { get; set; }
        public long mByteOffset { get; set; }
        public long mCount { get; set; }
        public int mBufferViewID { get; set; }
        /// <summary>
        /// Numeric glTF component type code, 0 when unset; GltfAnimation uses 5126 for floats.
        /// </summary>
        public int mComponentType { get; set; }
        public DataType mType { get; set; }
        public float[] mMin { get; set; }
        public float[] mMax { get; set; }

        public GltfAccessor()
        {
            mID = -1;
            mByteOffset = 0;
            mCount = 0;
            mBufferViewID = -1;
            mComponentType = 0;
            mType = DataType.Unknown;
            mMin = null;
            mMax = null;
        }

        /// <summary>
        /// Seeds 16 slots with MaxValue for minima and MinValue for maxima, so the first value seen
        /// replaces each slot; calling it again discards bounds gathered so far.
        /// </summary>
        public void InstrumentMinMax()
        {
            mMin = new float[] { float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue };
            mMax = new float[] { float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue, float.MinValue };
        }

        /// <summary>
        /// Works per component: X, Y, Z and W each lower only their own slot, so the resulting
        /// minimum may mix components from different inputs.
        /// </summary>
        public void UpdateMin(Float4 v)
        {
            if (v.X < mMin[0])
                mMin[0] = v.X;
            if (v.Y < mMin[1])
                mMin[1] = v.Y;
            if (v.Z < mMin[2])
                mMin[2] = v.Z;
            if (v.W < mMin[3])
                mMin[3] = v.W;
        }

        public void UpdateMin(Float3 v)
        {
            if (v.X < mMin[0])
                mMin[0] = v.X;
            if (v.Y < mMin[1])
                mMin[1] = v.Y;
            if (v.Z < mMin[2])
                mMin[2] = v.Z;
        }

        public void UpdateMin(Float2 v)
        {
            if (v.X < mMin[0])
                mMin[0] = v.X;
            if (v.Y < mMin[1])
                mMin[1] = v.Y;
        }

        public void UpdateMin(float v)
        {
            if (v < mMin[0])
                mMin[0] = v;
        }

        /// <summary>
        /// The int is widened to float, which rounds values beyond 2^24, so 16777217 is compared as
        /// 16777216.
        /// </summary>
        public void UpdateMin(int i)
        {
            float v = i;
            if (v < mMin[0])
                mMin[0] = v;
        }


        public void UpdateMax(Float4 v)
        {
            if (v.X > mMax[0])
                mMax[0] = v.X;
            if (v.Y > mMax[1])
                mMax[1] = v.Y;
            if (v.Z > mMax[2])
                mMax[2] = v.Z;
            if (v.W > mMax[3])
                mMax[3] = v.W;
        }

        public void UpdateMax(Float3 v)
        {
            if (v.X > mMax[0])
                mMax[0] = v.X;
            if (v.Y > mMax[1])
                mMax[1] = v.Y;
            if (v.Z > mMax[2])
                mMax[2] = v.Z;
        }

        public void UpdateMax(Float2 v)
        {
            if (v.X > mMax[0])
                mMax[0] = v.X;
            if (v.Y > mMax[1])
                mMax[1] = v.Y;
        }

        public void UpdateMax(float v)
        {
            if (v > mMax[0])
                mMax[0] = v;
        }

        public void UpdateMax(int i)
        {
            float v = i;
            if (v > mMax[0])
                mMax[0] = v;
        }
    }
}
