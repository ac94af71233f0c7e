/*
 * Holds the size and cap flags for a procedural box. The defaults are a 1 by 1 by 1 size with both
 * caps on.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralBoxData : ProceduralMeshData
    {
        #region Private Data

        private Float3 size = new Float3(1, 1, 1);
        private bool topCap = true;
        private bool bottomCap = true;

        #endregion

        #region Construction and Destruction

        public ProceduralBoxData()
        {
        }

        public ProceduralBoxData(Float3 sz)
        {
            size = sz;
        }

        /// <summary>
        /// Sets only the top cap, so bottomCap stays true. For example, (size, false) gives a box
        /// with no top cap but with a bottom cap.
        /// </summary>
        public ProceduralBoxData(Float3 sz, bool capped)
        {
            size = sz;
            topCap = capped;
        }

        public ProceduralBoxData(Float3 sz, bool capped, bool botCap)
        {
            size = sz;
            topCap = capped;
            bottomCap = botCap;
        }

        #endregion
        
        #region Public Members

        public Float3 Size { get => size; set => size = value; }
        

        public bool TopCap { get => topCap; set => topCap = value; }

        public bool BottomCap { get => bottomCap; set => bottomCap = value; }

        #endregion
    }
}
