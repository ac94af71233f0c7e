// Stand-in for the ProRender framework's motion-blur transforms (LANLETRA.ProRender.Framework.Data.MotionData).
using Daldarix.Common.Base.Types;
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Framework.Data
{
    public class MotionData
    {
        /// <summary>
        /// No motion: the transform holds for the whole exposure.
        /// </summary>
        public MotionData(Matrix transform)
        {
            Start = transform;
            End = transform;
        }

        public MotionData(float time, Matrix start, Matrix end, Matrix[] intermediate)
        {
            Time = time;
            Start = start;
            End = end;
            Intermediate = intermediate;
        }

        public float Time { get; }
        public Matrix Start { get; }
        public Matrix End { get; }
        public Matrix[] Intermediate { get; }
        public Matrix34[] ClampTransforms { get; private set; }

        public void SetClampTransforms(Matrix34[] transforms, int count)
        {
            ClampTransforms = new Matrix34[count];
            System.Array.Copy(transforms, ClampTransforms, count);
        }
    }
}
