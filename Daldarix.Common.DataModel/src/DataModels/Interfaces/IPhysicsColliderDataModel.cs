/*
 * Adds physics collision to an animatable, positionable model. Collision geometry is given as
 * vertex positions and face indices, alongside an original scale transform, user physics settings
 * and a contact callback that takes PhysX contact data.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Project.Base;
using PhysX;

namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IPhysicsColliderDataModel : IAnimatableDataModel, IPositionableDataModel
    {
        List<Float3> VertexPositions { get; }

        List<int> FaceIndices { get; }

        Matrix34 OriginalScaleTransformation { get; }

        void OnContact(ContactPairHeader pairHeader, ContactPair[] pairs);

        UserPhysics UserPhysics { get; }
    }
}
