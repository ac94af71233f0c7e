/*
 * Adds placement to a world-positionable model: position and mesh-offset matrices, a positionable
 * parent with a hierarchy type for that parent, and instantaneous linear and rotational velocity
 * as Float3 values.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    using System.Reflection;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.Project.Base;

    [Obfuscation(Exclude = true)]
    public interface IPositionableDataModel : IWorldPositionableDataModel
    {
        Matrix34 Position { get; }

        Matrix34 MeshOffset { get; }

        IPositionableDataModel Parent { get; }

        PositionableHierarchyType ParentTransformType { get; }

        Float3 InstantaneousVelocity { get; }

        Float3 InstantaneousRotation { get; }
    }
}
