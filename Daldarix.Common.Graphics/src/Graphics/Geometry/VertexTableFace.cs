/*
 * Describes a face as a list of vertex table entries. The list starts empty and can be replaced
 * through its setter.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    public class VertexTableFace
    {

        public VertexTableFace()
        {
            this.Vertices = new List<VertexTableInfo>();
        }

        public List<VertexTableInfo> Vertices { get; set; }
    }
}
