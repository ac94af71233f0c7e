/*
 * Adds an IsAimable flag to a world-positionable model that can be cloned with GUIDs.
 */
using System.Reflection;
using Daldarix.Common.Interfaces;

namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IWorldAimableDataModel : IWorldPositionableDataModel, ICloneableWithGuids
    {
        bool IsAimable { get; }
    }
}
