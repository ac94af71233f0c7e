using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Rendering
{
    /// <summary>
    /// Simulates precomputed radiance transfer for the meshes of the given models and parts.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPrtMeshGenerator
    {
        void GenerateModelPrtData(IList<IBaseDataModel> bakeNodes, int numSamples, bool storeInMeshes, bool modelSetWidePRT);

        /// <summary>
        /// bakeNodes holds two lists: the asset-backed items, then those with procedural meshes.
        /// </summary>
        void GenerateModelPrtDataExternally(IList<IBaseDataModel>[] bakeNodes, int numSamples, bool modelSetWidePRT);
    }
}
