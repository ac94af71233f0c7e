/*
 * Holds the radius of a procedural circle, with a default of 1.
 */
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralCircleData : ProceduralMeshData
    {
        #region Private Data

        private float radius = 1.0f;
        #endregion

        #region Construction and Destruction

        public ProceduralCircleData() { }

        public ProceduralCircleData(float rad)
        {
            radius = rad;
        }

        #endregion

        public float Radius { get => radius; set => radius = value; }
    }
}
