/*
 * Contract for turning NURBS surfaces, grouped by scene node id, into one mesh for a named part,
 * guided by refinement data and reporting progress and messages through callbacks.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Mesh;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Exchange.Tessellation.Interfaces {
	[Obfuscation(Exclude = true)]
	public interface INurbsSurfaceDataTessellator {
		MeshData Tessellate(IDictionary<SceneNodeId, IList<NurbsSurfaceData>> nodeIdToSurfaceDictionary,
			IMeshRefinementData meshRefinementData, string partName, ProgressReportDelegate progressReportDelegate,
			MessageReportDelegate messageReportDelegate);
	}
}
