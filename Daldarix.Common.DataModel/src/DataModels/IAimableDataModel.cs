/*
 * Combines world aiming with positioning: an aimable model exposes its Target as a Matrix34 and a
 * separate positionable model, AimParentTransform.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IAimableDataModel : IWorldAimableDataModel, IPositionableDataModel
    {
        Matrix34 Target { get; }
        IPositionableDataModel AimParentTransform { get; }
    }
}
