/*
 * Holds the radius, height, offset and cap flag of a procedural cone. The defaults are radius 1,
 * height 2, offset 0 and capped.
 */
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralConeData : ProceduralMeshData
    {
        #region Private Data

        private float offset;
        private float radius = 1.0f;
        private float height = 2.0f;
        private bool capped = true;

        #endregion
        
        #region Construction and Destruction

        public ProceduralConeData() { }

        /// <summary>
        /// Leaves offset at 0 and capped at true.
        /// </summary>
        public ProceduralConeData(float r, float h)
        {
            radius = r;
            height = h;
        }

        /// <summary>
        /// Leaves capped at true.
        /// </summary>
        public ProceduralConeData(float r, float h, float offset)
        {
            radius = r;
            height = h;
            this.offset = offset;
        }

        public ProceduralConeData(float r, float h, float offset, bool capped)
        {
            radius = r;
            height = h;
            this.offset = offset;
            this.capped = capped;
        }

        #endregion
        
        #region Public Members

        public float Radius { get => radius; set => radius = value; }

        public float Height { get => height; set => height = value; }

        public float Offset { get => offset; set => offset = value; }

        public bool Capped { get => capped; set => capped = value; }
        #endregion
    }
}
