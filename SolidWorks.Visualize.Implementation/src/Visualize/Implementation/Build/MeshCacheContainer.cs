/*
 * Holds the meshes built for one grouping key: a visible and a hidden mesh, a custom graphics
 * mesh, and decal meshes split by visibility.
 */
using System.Collections.Generic;

namespace SolidWorks.Visualize.Implementation.Build
{
    public class MeshCacheContainer
    {
        public MeshCache VisibleMesh { get; set; }
        public MeshCache HiddenMesh { get; set; }

        public GraphicsMeshCache GraphicsMesh { get; set; }

        public List<MeshCache> VisibleDecalMeshes { get; set; } = new List<MeshCache>();
        public List<MeshCache> HiddenDecalMeshes { get; set; } = new List<MeshCache>();
    }
}
