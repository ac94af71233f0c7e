using System.Collections.Generic;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// A Hyperion Data Description Triangle Mesh that can be serialized into a
    /// Data Description file (.hydd), but not into an IR file. These are meant
    /// to be short lived anyway, and are replaced even when create optimized
    /// versions of the same mesh in subsequent passes.
    /// </summary>
    public class TriangleMesh : AttributeSet
    {
        #region Public Properties

        /// <summary>
        /// 3D vertices in object space
        /// </summary>
        public List<Float3> Vertices { get; set; }

        /// <summary>
        /// Per-vertex normals in object space.
        /// </summary>
        public List<Float3> Normals { get; set; }

        /// <summary>
        /// Faces as integer triples with indices into the vertex array.
        /// </summary>
        public List<Int3> Faces { get; set; }

        /// <summary>
        /// Per-vertex uv mapping.
        /// </summary>
        public List<Float2> UVs { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// We construct triangle meshes to avoid NPEs in the
        /// serializer when no vertices or faces are added.
        /// </summary>
        public TriangleMesh()
        {
            // The lists start empty rather than null so the serializer can run on a mesh that has
            // no data. Normals and UVs are per vertex, so when they are filled they should match
            // the number of vertices.
            Vertices = new List<Float3>();
            Faces = new List<Int3>();
            Normals = new List<Float3>();
            UVs = new List<Float2>();
        }

        #endregion
    }
}
