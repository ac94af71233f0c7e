using System;
using System.Linq;
using Daldarix.Common.Base.Types;
using static System.Math;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// FIR transform list. SrtCount indicates the number of instances in list, and SrtData indictes what each particular SRT data is
    /// at that point
    /// </summary>
    public class InstanceTransform
    {
        /// <summary>
        /// Each SRT record takes 11 doubles in SrtData: time, translation xyz, unit axis xyz,
        /// angle, then scale xyz. SrtCount records give 11 * SrtCount entries, so 3 records use 33.
        /// </summary>
        public int SrtCount { get; set; }
        public double[] SrtData { get; set; }

        /// <summary>
        /// Used in writing out a serialized BVH only, not used in any other part of the app. This information is also baked into the
        /// SrtData array, however we need it to be present in the serialized bvh for shutters.
        /// </summary>
        public Matrix34[] MotionTransforms { get; set; }

        public Matrix34 Transform { get; set; }

        public InstanceTransform()
        {
            SrtCount = 0;
            SrtData = null;
            Transform = Matrix34.Identity;
        }

        /// <summary>
        /// Create the FIR transform data from an array of matrices
        /// </summary>
        public void BuildFromMatrices(Matrix34[] matrices)
        {
            // A time step of 1.0 puts record i at time i.
            BuildFromMatrices(matrices, 1.0f);
        }

        /// <summary>
        /// Create the FIR transform data from an array of matrices, which are separated in time by some value
        /// </summary>
        public void BuildFromMatrices(Matrix34[] matrices, float timeBetween)
        {
            // Throws when matrices is empty, because matrices[0] is read before any length check.
            double[] data;

            // Set the base transform to the first matrix
            Transform = matrices[0];

            // If only a single matrix is specified, don't bother any more.
            if (matrices.Length == 1)
            {
                // A single matrix means no motion, so only Transform is set and the SRT data is
                // cleared.
                SrtCount = 0;
                SrtData = null;
                MotionTransforms = null;
                return;
            }

            // Extract and decompose the data from the matrix
            var lastAxis = Float3.Origin;
            var lastTheta = 0f;
            SrtCount = matrices.Length;
            data = new double[11 * matrices.Length];
            for (var i = 0; i < SrtCount; i++)
            {
                // Decompose the matrix to SRT form
                data[i * 11 + 0] = i * timeBetween;

                // The rotation comes from ToAxisAngleVector, so the rotation out value is
                // discarded here.
                Matrix34.Decompose(matrices[i], out var translation, out var scale, out _);
                var axis = Matrix34.ToAxisAngleVector(matrices[i]);
                var theta = axis.Magnitude();
                // A zero angle has no axis of its own, so the Y axis is used. This keeps the axis
                // a unit vector.
                var unitAxis = theta > 0 ? axis.Normalize() : Float3.YAxis;

                // Collapse bad axis/angle
                if (Float3.Dot(unitAxis, lastAxis) < 0)
                {
                    // Negating both the axis and the angle gives the same rotation. It keeps each
                    // axis on the same side as the one before, so interpolation does not flip.
                    unitAxis  = -unitAxis;
                    theta = -theta;
                }

                // Mask erratic rotation
                if (Float3.Dot(unitAxis, lastAxis) > 0.9f)
                {
                    // When the axes are nearly the same, the angle is moved by 2π so it stays
                    // within π of the previous angle. For example, 3.0 after -3.0 becomes about
                    // -3.28.
                    if (theta < (lastTheta - (float)PI)) theta += (2 * (float)PI);
                    if (theta > (lastTheta + (float)PI)) theta -= (2 * (float)PI);
                }

                // When the previous record had no rotation, its axis is overwritten with this one.
                // Interpolation then turns about a single axis.
                if (i > 0 && Abs(lastAxis.Magnitude()*lastTheta) < 0.0001f)
                {
                    data[(i - 1) * 11 + 4] = unitAxis.x;
                    data[(i - 1) * 11 + 5] = unitAxis.y;
                    data[(i - 1) * 11 + 6] = unitAxis.z;
                }

                // The values are stored inverted (negated translation and angle, reciprocal
                // scale). A zero scale component gives infinity.
                data[i * 11 + 1] = -translation.x;
                data[i * 11 + 2] = -translation.y;
                data[i * 11 + 3] = -translation.z;
                data[i * 11 + 4] = unitAxis.x;
                data[i * 11 + 5] = unitAxis.y;
                data[i * 11 + 6] = unitAxis.z;
                data[i * 11 + 7] = -theta;
                data[i * 11 + 8] = 1.0 / scale.x;
                data[i * 11 + 9] = 1.0 / scale.y;
                data[i * 11 + 10] = 1.0 / scale.z;

                lastAxis = unitAxis;
                lastTheta = theta;
            }

            SrtData = data;
        }

        public void BuildFromMatrixAndDiff(Matrix34 src, Matrix34 diff, float diffTime, float diffMultiplier)
        {
            // Set the base
            Transform = src;

            // Setup output data
            SrtCount = 2;
            // This always writes two records (22 doubles): the base at time 0, then the base plus
            // the scaled diff at diffTime * diffMultiplier.
            SrtData = new double[(SrtCount) * 11];

            // SRT 1 is the base matrix with it's transform
            SrtData[0] = 0.0;
            // Unlike BuildFromMatrices, this takes the inverse matrix first and stores its values
            // without negating them.
            Matrix34.Decompose(src.Invert(), out var p1, out var s1, out var r1);
            var a1 = Matrix34.ToAxisAngleVector(Matrix34.Compose(Float3.Origin, new Float3(1.0f, 1.0f, 1.0f), r1));
            var theta1 = a1.Magnitude();
            var ca1 = theta1 > 0.0 ? a1.Normalize() : Float3.YAxis;

            SrtData[1] = p1.x;
            SrtData[2] = p1.y;
            SrtData[3] = p1.z;
            SrtData[4] = ca1.x;
            SrtData[5] = ca1.y;
            SrtData[6] = ca1.z;
            SrtData[7] = theta1;
            SrtData[8] = s1.x;
            SrtData[9] = s1.y;
            SrtData[10] = s1.z;

            // SRT 2 is either the base (no movement) or the movement
            SrtData[11] = diffTime * diffMultiplier;

            Matrix34.Decompose(diff.Invert(), out var p2, out var s2, out var r2);
            var a2 = Matrix34.ToAxisAngleVector(Matrix34.Compose(Float3.Origin, new Float3(1.0f, 1.0f, 1.0f), r2));
            var theta2 = a2.Magnitude();
            var ca2 = theta2 > 0.0 ? a2.Normalize() : Float3.YAxis;

            SrtData[12] = SrtData[1] + (p2.x * diffMultiplier);
            SrtData[13] = SrtData[2] + (p2.y * diffMultiplier);
            SrtData[14] = SrtData[3] + (p2.z * diffMultiplier);
            // The axis components are added, not multiplied by diffMultiplier, so the summed axis
            // is not normalized.
            SrtData[15] = SrtData[4] + ca2.x;
            SrtData[16] = SrtData[5] + ca2.y;
            SrtData[17] = SrtData[6] + ca2.z;
            SrtData[18] = SrtData[7] + (theta2 * diffMultiplier);
            // Scales multiply while the other fields add. diffMultiplier does not affect scale.
            SrtData[19] = SrtData[8] * s2.x;
            SrtData[20] = SrtData[9] * s2.y;
            SrtData[21] = SrtData[10] * s2.z;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is InstanceTransform r))
                return false;
            if (SrtCount != r.SrtCount)
                return false;
            // SrtData is compared element by element, and Transform is compared within a 0.00001
            // tolerance.
            if ((SrtData == null && r.SrtData != null) || (SrtData != null && (r.SrtData == null || !SrtData.SequenceEqual(r.SrtData))))
                return false;
            if (!Transform.Matches(r.Transform, 0.00001f))
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = SrtCount;
                // The array contents are hashed. Transform is left out because Equals compares it
                // within a tolerance.
                if (SrtData != null)
                    foreach (var d in SrtData)
                        hashCode = (hashCode * 397) ^ d.GetHashCode();
                return hashCode;
            }
        }
    }
}
