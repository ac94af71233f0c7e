/*
 * Declares part splitting at three levels: a document part with its animation counterpart, the
 * same pair limited to chosen faces, or a bare mesh.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Splits a part into new parts along its edges sharper than an angle tolerance.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPartSplitter
    {
        bool SplitParts(IPartInstanceDataModel docPartToSplit, IPartInstanceDataModel animPartToSplit, float angleToleranceRadians, IProgressState progressState);
        /// <summary>
        /// The respectTolerance flag decides whether the angle tolerance applies to the chosen
        /// faces.
        /// </summary>
        bool SplitSinglePart(IPartInstanceDataModel docPartToSplit, IPartInstanceDataModel animPartToSplit, IEnumerable<int> faces, float angleToleranceRadians, bool respectTolerance, IProgressState progressState);
        /// <summary>
        /// Works on a mesh without any data model, returning the new mesh and giving a face list
        /// back through the out parameter.
        /// </summary>
        IMesh SplitSinglePartMesh(IMesh mesh, IEnumerable<int> facesToSplit, float angleToleranceRadians, bool respectTolerance, out List<int> faces);
    }
}
