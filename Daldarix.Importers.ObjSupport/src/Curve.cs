/*
 * Plain data holders for parsed curve definitions. Curve carries a type string, a rational flag
 * and a knot vector; the 2D and 3D variants add point index lists, and the 3D one also adds a
 * u0..u1 parameter range. CurveSection points at a curve by index with its own range, and
 * CurveSectionCollection groups such references into a tree.
 */
using System.Collections.Generic;

namespace Daldarix.Importers.ObjSupport
{
    class Curve
    {
        public string type;
        public bool isRational;

        public List<float> knots;

        public Curve()
        {
            isRational = false;
            type = "";
            knots = new List<float>();
        }
    }

    class Curve2D : Curve
    {
        public List<float> paraVertexIndices;

        public Curve2D()
        {
            paraVertexIndices = new List<float>();
        }
    }

    class Curve3D : Curve
    {
        public List<int> vertexIndices;

        public float u0;
        public float u1;

        public Curve3D()
        {
            vertexIndices = new List<int>();
            u0 = 0;
            u1 = 0;
        }
    }

    class CurveSection
    {
        public float u0;
        public float u1;
        public int curveIndex;

        public CurveSection(float u0, float u1, int cIndex)
        {
            this.u0 = u0;
            this.u1 = u1;
            this.curveIndex = cIndex;
        }
    }

    class CurveSectionCollection
    {
        public readonly List<CurveSection> curveRefs;
        public List<CurveSectionCollection> children;

        public CurveSectionCollection()
        {
            curveRefs = new List<CurveSection>();
            // Children starts as null rather than an empty list, unlike curveRefs, so readers must
            // null-check it before iterating.
            children = null;
        }
    }
}
