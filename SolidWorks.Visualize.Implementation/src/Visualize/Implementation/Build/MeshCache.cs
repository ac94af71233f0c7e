using System.Collections.Generic;
using Daldarix.Common.Graphics.Geometry;

namespace SolidWorks.Visualize.Implementation.Build
{
    /// <summary>
    /// Represents mesh data grouped by appearance/material for decals and geometry generation.
    /// </summary>
    public class MeshCache : MeshCacheBase
    {
        public MeshCache() {}

        public List<FaceInstance> Faces { get; set; } = new List<FaceInstance>();
        public bool IsDecalMeshCache { get; set; }

        /// <summary>
        /// Reports the flag set on this instance, so decal and plain caches share one type.
        /// </summary>
        public override bool IsDecalMesh => IsDecalMeshCache;

        /// <summary>
        /// Returns the live list, so faces added to Faces later still show up through this call.
        /// </summary>
        public override IEnumerable<FaceInstance> GetFaces() => Faces;
    }
}
