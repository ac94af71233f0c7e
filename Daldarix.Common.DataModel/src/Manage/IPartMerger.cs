/*
 * Declares two ways to combine parts: every part of one model instance grouped by material, or a
 * chosen set under a new name, optionally placed under a parent found automatically.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Merges parts into one new part.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPartMerger
    {
        void MergeAllPartsByMaterial(IModelInstanceDataModel model, IProgressState progressState);
        void MergeParts(IEnumerable<IPartInstanceDataModel> partsToMerge, string newName, bool autoFindParent, IProgressState progressState);
    }
}
