using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Rendering
{
    /// <summary>
    /// Bakes precomputed radiance transfer (PRT) data into the meshes of models and parts, then
    /// smooths it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPrtManager
    {
        void BakeSelection(int numSamples, bool modelSetWidePRT);
        void BakeDataModelList(int numSamples, IList<IBaseDataModel> bakeNodes, bool modelSetWidePRT);

        /// <summary>
        /// bakeNodes holds two lists: the asset-backed items, then those with procedural meshes.
        /// </summary>
        void BakeDataModelListsExternally(int numSamples, IList<IBaseDataModel>[] bakeNodes, bool modelSetWidePRT);
    }
}
