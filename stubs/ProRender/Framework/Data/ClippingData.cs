// Stand-in for the ProRender framework's section planes (LANLETRA.ProRender.Framework.Data.ClippingData, ClippingPlaneData).
using System.Collections.Generic;
using System.Linq;
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Framework.Data
{
    public class ClippingPlaneData : DataObject
    {
        public Vector3 Position { get; set; }
        public Vector3 Normal { get; set; }
    }

    public class ClippingData
    {
        private readonly List<ClippingPlaneData> _planes = new List<ClippingPlaneData>();

        public IReadOnlyList<ClippingPlaneData> Planes => _planes;

        public void AddPlane(ClippingPlaneData plane) => _planes.Add(plane);

        public override bool Equals(object obj) => obj is ClippingData other && _planes.SequenceEqual(other._planes);

        public override int GetHashCode() => _planes.Count;
    }
}
