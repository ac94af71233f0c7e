/*
 * Holds the single length setting for a procedural axis mesh, with a default of 1.
 */
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralAxisData : ProceduralMeshData
    {
        #region Private Data

        private float length = 1;

        #endregion

        #region Construction and Destruction
        public ProceduralAxisData() { }

        public ProceduralAxisData(float len)
        {
            length = len;
        }

        #endregion
        
        #region Public Members

        public float Length { get => length; set => length = value; }

        #endregion
    }
}
