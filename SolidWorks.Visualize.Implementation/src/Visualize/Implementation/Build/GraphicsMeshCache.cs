namespace SolidWorks.Visualize.Implementation.Build
{
    /// <summary>
    /// Custom graphics geometry cache (no face-specific appearance/decal processing).
    /// </summary>
    public class GraphicsMeshCache : MeshCacheBase
    {
        /// <summary>
        /// Adds no faces and keeps the base false for IsDecalMesh.
        /// </summary>
        public GraphicsMeshCache() {}
    }
}
