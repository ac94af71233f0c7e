/*
 * Declares how NURBS surface data, grouped in lists under string keys, is turned into one mesh
 * with the given part name, using refinement settings and reporting through a progress state.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Common.Import.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface INurbsSurfaceTessellator
    {
        IMesh Tessellate(Dictionary<string, List<NurbsSurfaceData>> nodeIdToSurfaceDictionary, IMeshRefinementData settings, string resultPartName, IProgressState progressState);
    }
}
