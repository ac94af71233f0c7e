/*
 * Groups the geometry utilities the physics bridges use. It builds PhysX shapes for a model or its
 * parts, given a material and a choice between convex and triangle meshes. It extracts vertex and
 * index lists from an instance or a box under a transform, and converts between Matrix34 and
 * Float3 and the System.Numerics Matrix4x4 and Vector3. It also measures the angle between vectors
 * and produces line segments, as point arrays, from a box, a convex mesh or a triangle mesh.
 */
using System.Collections.Generic;
using System.Numerics;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Physics;
using PhysX;

namespace Daldarix.Common.Animation.Physics.Interfaces
{
    public interface IPhysicsHelpers
    {
        List<Shape> CreateShapeFromParts(IPositionableDataModel model, RigidActor rigidActor, ICollisionHelper collisionHelper, Scene scenePhysX, PhysX.Material material, bool isConvex);
        Shape CreateShape(IPositionableDataModel positionableDataModel, PhysicsCollisionSourceType collisionSourceType, ICollisionHelper collisionHelper, OrientedBox obb, RigidActor rigidActor, PhysX.Material physicsMaterial, Scene scenePhysX, bool applyLocalPos, bool isConvex);
        /// <summary>
        /// The output lists are passed by ref, so an implementation may append to the caller's
        /// lists or replace them.
        /// </summary>
        void ExtractPhysDataByMatTransform<T>(T instance, ref List<Float3> vertexPositions, ref List<int> indices, Matrix34 transformationMatrix34);
        void ExtractPhysicsMeshFromBox(AxisAlignedBoundingBox aabb, Matrix34 matrix, ref List<Float3> vertexPositions, ref List<int> indices);
        Matrix4x4 GetMatrix4x4FromDaldarixMatrix34(Matrix34 matrix);
        Matrix34 GetDaldarixMatrix34FromMatrix4x4(Matrix4x4 pam);
        Vector3 Vector3FromFloat3(Float3 inVal);
        Float3 Float3FromVector3(Vector3 inVal);
        float AngleBetweenVectors(Vector3 fromVector3, Vector3 toVector3);
        List<Float3[]> CreateLinesFromBoundingBox(AxisAlignedBoundingBox aabb);
        List<Float3[]> CreateLinesforConvexmesh(ConvexMesh mesh);
        List<Float3[]> CreateLinesforTriangleMesh(TriangleMesh mesh);
    }
}
