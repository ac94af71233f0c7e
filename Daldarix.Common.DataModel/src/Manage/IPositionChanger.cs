using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Methods for changing and updating the positions (translation-rotation) of objects and
    /// subordinate objects in a scene.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPositionChanger
    {
        /// <summary>
        /// Refreshes the world position of a positionable object.  The operation might cause
        /// the position of subordinate objects to also refresh.
        /// </summary>
        /// <param name="positionable">The object to refresh.</param>
        /// <param name="worldMatrix">The new world position.</param>
        void ChangeWorldPosition(IWorldPositionableDataModel positionable, Matrix34 worldMatrix);

        /// <summary>
        /// Refreshes the world position of an object's AIM target. The operation might cause
        /// the position of subordinate objects to also refresh.
        /// Needs both the world position of the aimable to calculate the new target position
        /// </summary>
        /// <param name="aimable">The object whose target to refresh.</param>
        /// <param name="targetMatrix">The new world position.</param>
        void ChangeAimTargetPosition(IWorldAimableDataModel aimable, Matrix34 targetMatrix, Matrix34? worldMatrix = null);

        /// <summary>
        /// Redefines the pivot point around which an object rotates.  The operation does not
        /// effect any subordinate objects nor does the object's overall position move.
        /// </summary>
        /// <param name="positionable">The object whose pivot point is to be refreshed.</param>
        /// <param name="pivotMatrix">The new pivot point.</param>
        void ChangePivotPoint(IPositionableDataModel positionable, Matrix34 pivotMatrix);
    }
}
