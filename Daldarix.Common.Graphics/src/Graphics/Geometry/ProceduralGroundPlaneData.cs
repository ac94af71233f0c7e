/*
 * Holds the size and tessellation count of a procedural ground plane. Both default to zero.
 */
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralGroundPlaneData : ProceduralMeshData
    {
        #region Private Data

        private float size = 0.0f;
        private int tessellation = 0;
        #endregion

        #region Construction and Destruction

        public ProceduralGroundPlaneData() { }

        /// <summary>
        /// Leaves tessellation at 0.
        /// </summary>
        public ProceduralGroundPlaneData(float sz)
        {
            size = sz;
        }

        public ProceduralGroundPlaneData(float sz, int split)
        {
            size = sz;
            tessellation = split;
        }
        #endregion
        
        #region Public Members

        public float Size { get => size; set => size = value; }

        public int Tessellation { get => tessellation; set => tessellation = value; }

        #endregion
    }
}
