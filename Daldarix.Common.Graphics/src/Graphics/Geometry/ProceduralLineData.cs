/*
 * Holds the two endpoints of a procedural line. Both default to the origin, so a default instance
 * describes a zero-length line.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralLineData : ProceduralMeshData
    {
        #region Private Data

        private Float3 point = Float3.Origin;
        private Float3 point2 = Float3.Origin;

        #endregion

        #region Construction and Destruction

        public ProceduralLineData() { }

        public ProceduralLineData(Float3 pt, Float3 pt2)
        {
            point = pt;
            point2 = pt2;
        }
        #endregion
        
        #region Public Members

        public Float3 Point { get => point; set => point = value; }

        public Float3 Point2 { get => point2; set => point2 = value; }

        #endregion
    }
}
