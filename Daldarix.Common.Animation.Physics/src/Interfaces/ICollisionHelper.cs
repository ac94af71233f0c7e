/*
 * Builds PhysX collision geometry for a model, either a primitive shape fitted to an oriented box
 * or a convex or triangle mesh cooked from vertex positions and index lists. The cooking methods
 * take the mesh cache stream by ref, so an implementation can replace the caller's stream.
 */
using System.Collections.Generic;
using System.IO;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Physics;
using PhysX;

namespace Daldarix.Common.Animation.Physics.Interfaces
{
    public interface ICollisionHelper
    {
        Geometry CreatePrimitiveCollider(PrimitiveColliderType primitiveColliderType, OrientedBox obb);
        ConvexMeshGeometry CookConvexCollider(List<Float3> vertexPositionsList, List<int> indicesList, ref MemoryStream meshCachedColliderData, Scene scenePhysX, AxisAlignedBoundingBox aabb);
        TriangleMeshGeometry CookTriangleCollider(List<Float3> vertexPositionsList, List<int> indicesList, ref MemoryStream meshCachedColliderData, Scene scenePhysX, AxisAlignedBoundingBox aabb);
    }
}
