/*
 * Builds PhysX collision geometry for a mesh: either a box from an oriented box, or a convex or
 * triangle mesh cooked from vertex and index lists. Both cook methods follow the same path. When
 * the caller's cached stream is null, they gather the points (or a box mesh built from the
 * bounds), cook them into a new MemoryStream and hand that stream back through the ref parameter.
 * A later call with the same stream skips cooking and only creates the mesh from the stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Physics;
using PhysX;

namespace Daldarix.Common.Animation.Physics.Manage
{
    /// <summary>
    /// Cooks collision meshes through the scene's physics. A mesh is cooked once: the cooked data is
    /// handed back through the stream, and a stream passed in is used instead of cooking again.
    /// </summary>
    public class CollisionHelper : ICollisionHelper
    {
        private readonly IPhysicsHelpers _physicsHelpers;

        public CollisionHelper(IPhysicsHelpers physicsHelpers)
        {
            _physicsHelpers = physicsHelpers;
        }

        /// <summary>
        /// A box is the only primitive: the box's half sizes, scaled by the lengths of its matrix
        /// axes.
        /// </summary>
        public Geometry CreatePrimitiveCollider(PrimitiveColliderType primitiveColliderType, OrientedBox obb)
        {
            Float3 halfSize = (obb.aabb.max - obb.aabb.min) * 0.5f;
            // Only the lengths of the matrix axes are used, so rotation and translation are not
            // part of the geometry. Example: bounds of -1..1 on X and an A axis of length 2 give a
            // half size of 1 * 2 = 2.
            return new BoxGeometry(new Vector3(halfSize.X * obb.matrix.A.Magnitude(), halfSize.Y * obb.matrix.B.Magnitude(), halfSize.Z * obb.matrix.C.Magnitude()));
        }

        public ConvexMeshGeometry CookConvexCollider(List<Float3> vertexPositionsList, List<int> indicesList, ref MemoryStream meshCachedColliderData, Scene scenePhysX, AxisAlignedBoundingBox aabb)
        {
            PhysX.Physics physics = scenePhysX.Physics;
            if (meshCachedColliderData == null)
            {
                var desc = new ConvexMeshDesc();
                desc.Points = GetColliderSource(vertexPositionsList, indicesList, aabb, out var triangles);
                desc.Triangles = triangles;
                meshCachedColliderData = Cook(stream => physics.CreateCooking().CookConvexMesh(desc, stream));
                // If cooking fails, the method returns null and leaves the caller's cache null, so
                // the next call cooks again.
                if (meshCachedColliderData == null)
                {
                    return null;
                }
            }
            // Rewinds the stream because cooking leaves it at its end, and an earlier mesh
            // creation may have read it to the end as well. The mesh is always read from the
            // start.
            meshCachedColliderData.Position = 0;
            ConvexMesh mesh = physics.CreateConvexMesh(meshCachedColliderData);
            return mesh == null ? null : new ConvexMeshGeometry(mesh);
        }

        public TriangleMeshGeometry CookTriangleCollider(List<Float3> vertexPositionsList, List<int> indicesList, ref MemoryStream meshCachedColliderData, Scene scenePhysX, AxisAlignedBoundingBox aabb)
        {
            PhysX.Physics physics = scenePhysX.Physics;
            if (meshCachedColliderData == null)
            {
                var desc = new TriangleMeshDesc();
                desc.Points = GetColliderSource(vertexPositionsList, indicesList, aabb, out var triangles);
                desc.Triangles = triangles;
                meshCachedColliderData = Cook(stream => physics.CreateCooking().CookTriangleMesh(desc, stream));
                if (meshCachedColliderData == null)
                {
                    return null;
                }
            }
            meshCachedColliderData.Position = 0;
            TriangleMesh mesh = physics.CreateTriangleMesh(meshCachedColliderData);
            return mesh == null ? null : new TriangleMeshGeometry(mesh);
        }

        private static MemoryStream Cook(System.Func<Stream, bool> cook)
        {
            var stream = new MemoryStream();
            // The stream is handed out only when the cook callback reports success. Otherwise it
            // is dropped and the result is null.
            return cook(stream) ? stream : null;
        }

        /// <summary>
        /// The given mesh, or the box when no vertices are given.
        /// </summary>
        private Vector3[] GetColliderSource(List<Float3> vertexPositionsList, List<int> indicesList, AxisAlignedBoundingBox aabb, out int[] triangles)
        {
            // vertexPositionsList must not be null, since Any() is called on it. When the list is
            // empty, the caller's indices are ignored as well, and both lists are filled from the
            // bounds with an identity matrix.
            if (!vertexPositionsList.Any())
            {
                vertexPositionsList = new List<Float3>();
                indicesList = new List<int>();
                _physicsHelpers.ExtractPhysicsMeshFromBox(aabb, Matrix34.Identity, ref vertexPositionsList, ref indicesList);
            }
            triangles = indicesList.ToArray();
            return vertexPositionsList.Select(_physicsHelpers.Vector3FromFloat3).ToArray();
        }
    }
}
