/*
 * Represents one face as an ordered list of vertex/UV/normal index triples, created empty.
 */
using System.Collections.Generic;

namespace Daldarix.Importers.ObjSupport
{
    public class VertexTableFace
    {
        public List<VertexTableInfo> Vertices;

        public VertexTableFace()
        {
            Vertices = new List<VertexTableInfo>();
        }
    }
}
