/*
 * Holds the radius, length and end-cap flags of a procedural cylinder. The defaults are radius 1,
 * length 2 and both caps on.
 */
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralCylinderData : ProceduralMeshData
    {
        #region Private Data

        private float radius = 1.0f;
        private float length = 2.0f;
        private bool topCap = true;
        private bool bottomCap = true;

        #endregion

        #region Construction and Destruction

        public ProceduralCylinderData() { }

        /// <summary>
        /// Leaves both caps on. The four-argument constructor is the only one that can turn them
        /// off.
        /// </summary>
        public ProceduralCylinderData(float r, float l)
        {
            radius = r;
            length = l;
        }

        public ProceduralCylinderData(float r, float l, bool topcap, bool bottomcap)
        {
            radius = r;
            length = l;
            topCap = topcap;
            bottomCap = bottomcap;
        }
        #endregion
        
        #region Public Members
        
        public float Radius { get => radius; set => radius = value; }

        public float Length { get => length; set => length = value; }

        public bool TopCap { get => topCap; set => topCap = value; }

        public bool BottomCap { get => bottomCap; set => bottomCap = value; }

        #endregion
    }
}
