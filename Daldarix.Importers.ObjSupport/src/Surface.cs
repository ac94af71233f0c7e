/*
 * Holds one parametric surface: control vertex index triples, knot lists for the U and V
 * directions, and trim curve collections.
 */
using System.Collections.Generic;

namespace Daldarix.Importers.ObjSupport
{
    class Surface
    {
        public readonly List<VertexTableInfo> vertices;
        public readonly List<float> knotsU;
        public readonly List<float> knotsV;
        public readonly List<CurveSectionCollection> trims;
        public string type;
        public bool isRational;
        public int degreeU;
        public int degreeV;

        public Surface()
        {
            vertices = new List<VertexTableInfo>();
            knotsU = new List<float>();
            knotsV = new List<float>();
            trims = new List<CurveSectionCollection>();
            isRational = false;
            type = "";
            // Degrees start at -1, which no real degree equals, so an unset degree stays
            // recognizable.
            degreeU = -1;
            degreeV = -1;
        }
    }
}
