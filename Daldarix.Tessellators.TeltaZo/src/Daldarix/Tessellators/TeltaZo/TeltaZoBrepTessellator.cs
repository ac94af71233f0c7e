using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Tessellation;

namespace Daldarix.Tessellators.TeltaZo
{
	public partial class TeltaZoBrepTessellator
	{
		/// <summary>
		/// Tessellates the native brep into a new mesh, reporting partName at initialProgress before
		/// and at finalProgress after.
		/// </summary>
		internal unsafe MeshData Tessellate(IwBrep* brep, NurbsSurfaceDataTessellationSettings settings, string partName, ProgressReportDelegate progressReportDelegate, float initialProgress, float finalProgress)
		{
			progressReportDelegate?.Invoke(initialProgress, partName);
			MeshData meshData = new MeshData();
			Module1.TessellateBrep(brep, settings.DistTolerance, settings.NormalAngleTolerance, settings.MaxEdgeLength, meshData);
			progressReportDelegate?.Invoke(finalProgress, partName);
			return meshData;
		}
	}
}
