/*
 * Holds the radius and angle range for a procedural arc. The defaults are radius 1 and angles from
 * -Pi to Pi, a full 2π span.
 */
using System;
using Daldarix.Common.Base.GeometryMath;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralArcData : ProceduralMeshData
    {
        #region Private Data

        private float radius = 1;
        private float angleMin = -MathConstants.Pi;
        private float angleMax = MathConstants.Pi;

        #endregion

        #region Construction and Destruction

        public ProceduralArcData() { }

        /// <summary>
        /// Stores the values as given, with no check that min is below max.
        /// </summary>
        public ProceduralArcData(float r, float min, float max)
        {
            radius = r;
            angleMin = min;
            angleMax = max;
        }

        #endregion

        public float Radius { get => radius; set => radius = value; }

        public float AngleMin { get => angleMin; set => angleMin = value; }

        public float AngleMax { get => angleMax; set => angleMax = value; }
    }
}
