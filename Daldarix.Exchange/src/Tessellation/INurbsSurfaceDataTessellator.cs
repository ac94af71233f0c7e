/*
 * Declares the contract for turning NURBS surfaces, grouped by scene node, into a mesh, with
 * caller-supplied delegates for progress and message reports.
 */
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Tessellation;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Exchange.Tessellation
{
    [Obfuscation(Exclude = true)]
    public interface INurbsSurfaceDataTessellator
    {
        /// <summary>
        /// Returns a single MeshData covering every node in the dictionary, using the given
        /// settings.
        /// </summary>
        MeshData Tessellate(IDictionary<SceneNodeId, IList<NurbsSurfaceData>> nodeIdToSurfaceDictionary, NurbsSurfaceDataTessellationSettings settings, 
            string partName, ProgressReportDelegate progressReportDelegate, MessageReportDelegate messageReportDelegate);
    }
}
