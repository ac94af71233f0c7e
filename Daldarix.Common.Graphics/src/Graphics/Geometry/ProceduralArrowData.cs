/*
 * Holds the cone and shaft sizes for a procedural arrow made of a cone on a cylinder. The defaults
 * give a total length of 0.15 + 0.85 = 1.
 */
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralArrowData : ProceduralMeshData
    {
        #region Private Data

        private float coneRadius = 0.08f;
        private float cylinderRadius = 0.02f;
        private float coneLength = 0.15f;
        private float cylinderLength = 0.85f;

        #endregion

        #region Construction and Destruction

        public ProceduralArrowData()
        {
        }

        /// <summary>
        /// r1 and l1 are the cone's radius and length, and r2 and l2 are the cylinder's.
        /// </summary>
        public ProceduralArrowData(float r1, float r2,
                                   float l1, float l2)
        {
            coneRadius = r1;
            cylinderRadius = r2;
            coneLength = l1;
            cylinderLength = l2;
        }

        /// <summary>
        /// Scales the default proportions to length. For example, length 2 gives cone radius 0.16,
        /// cylinder radius 0.04, cone length 0.3 and cylinder length 1.7, which add up to 2.
        /// </summary>
        public ProceduralArrowData(float length)
        {
            coneRadius = 0.08f * length;
            cylinderRadius = 0.02f * length;
            coneLength = 0.15f * length;
            cylinderLength = 0.85f * length;
        }

        #endregion

        public float ConeRadius { get => coneRadius; set => coneRadius = value; }

        public float CylinderRadius
        {
            get => cylinderRadius;
            set => cylinderRadius = value;
        }

        public float ConeLength { get => coneLength; set => coneLength = value; }

        public float CylinderLength
        {
            get => cylinderLength;
            set => cylinderLength = value;
        }
    }
}
