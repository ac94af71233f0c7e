/*
 * Holds the settings for a procedural plane: a Plane, a size that defaults to 1 by 1, and a
 * tesselation that defaults to 1. Each constructor fills in more of these than the one before it.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralPlaneData : ProceduralMeshData
    {
        Plane plane = new Plane();
        Float2 size = new Float2(1, 1);
        int tesselation = 1;

        public Plane Plane
        {
            get => plane;
            set => plane = value;
        }
        public Float2 Size
        {
            get => size;
            set => size = value;
        }
        public int Tesselation
        {
            get => tesselation;
            set => tesselation = value;
        }

        public ProceduralPlaneData() { }
        public ProceduralPlaneData(Plane p) => plane = p;
        public ProceduralPlaneData(Plane p, Float2 sz)
        {
            plane = p;
            size = sz;
        }
        public ProceduralPlaneData(Plane p, Float2 sz, int tess)
        {
            plane = p;
            size = sz;
            tesselation = tess;
        }

        public override object Clone()
        {
            var ret = (ProceduralPlaneData)base.Clone();
            // MemberwiseClone leaves both copies pointing at the same Plane object, so it is
            // cloned separately when present; the copy's plane can then change without touching
            // the original.
            if (plane != null)
                ret.plane = (Plane)plane.Clone();

            return ret;
        }
    }
}
