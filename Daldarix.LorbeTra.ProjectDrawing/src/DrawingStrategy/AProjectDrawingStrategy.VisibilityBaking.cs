using System.Collections.Generic;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;

public abstract partial class AProjectDrawingStrategy
{
    /// <summary>
    /// Only the baking strategy collects blockers; the others give none.
    /// </summary>
    public virtual List<BlockerMesh> BuildVisibilityBakingData(IDrawingPass pass, System.Guid bakingPartID)
    {
        return new List<BlockerMesh>();
    }
}
