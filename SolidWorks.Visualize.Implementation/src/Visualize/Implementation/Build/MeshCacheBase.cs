using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using SolidWorks.Interop.sldworks;

namespace SolidWorks.Visualize.Implementation.Build
{
    /// <summary>
    /// Provides a common contract for mesh caches and exposes shared mesh state.
    /// </summary>
    public abstract class MeshCacheBase
    {
        public Mesh Mesh { get; set; }

        public virtual bool IsDecalMesh => false;

        /// <summary>
        /// Returns an empty sequence by default, so callers can enumerate any cache without a null
        /// check.
        /// </summary>
        public virtual IEnumerable<FaceInstance> GetFaces() => Enumerable.Empty<FaceInstance>();

        /// <summary>
        /// Starts as identity, so a cache leaves its mesh unmoved until an offset is assigned.
        /// </summary>
        public Matrix34 MeshOffset { get; set; } = Matrix34.Identity;
    }
}
