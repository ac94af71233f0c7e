/*
 * Describes a rotation animation: axis, center, total rotation, time range, ease in and out, and
 * whether to rotate around the aim target.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Project.Animation
{
    [System.Serializable]
    public class RotationAnimationData : System.ICloneable
    {
        public Float3 AxisOfRotation { get; set; }
        public Float3 CenterOfRotation { get; set; }
        public float TotalRotation { get; set; }
        public float MinTime { get; set; }
        public float MaxTime { get; set; }
        public float EaseIn { get; set; }
        public float EaseOut { get; set; }
        public bool RotateAroundAimTarget { get; set; }
        
        /// <summary>
        /// Defaults to the Y axis through the origin, a TotalRotation of MathConstants.PiTwo, a
        /// zero time range and no easing.
        /// </summary>
        public RotationAnimationData()
        {
            AxisOfRotation = new Float3(0, 1, 0);
            CenterOfRotation = Float3.Origin;
            TotalRotation = MathConstants.PiTwo;
            MinTime = 0;
            MaxTime = 0;
            EaseIn = 0;
            EaseOut = 0;
            RotateAroundAimTarget = false;
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares any objects the fields refer
        /// to.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
