/*
 * Turns the meshes of model and part instances into PhysX collision shapes and into flat vertex
 * and index lists. It also offers matrix and vector conversions, an angle calculation, and
 * point-pair lists for drawing boxes and cooked meshes. CreateShapeFromParts walks a model's parts
 * or a part's subtree, picks each part's collision source type, and hands each part to
 * CreateShape. CreateShape fills the part's cached vertex and face lists once, cooks a convex or
 * triangle collider through the collision helper, scales it by the mesh world matrix and poses it
 * on the actor. The extraction methods append transformed vertices and offset indices to
 * caller-owned lists, so several calls can build one combined mesh. A small class at the end reads
 * tire friction multipliers from a fixed 4 by 4 table.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;
using System.IO;
using System.Linq;
using System.Numerics;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interfaces.Asset;
using PhysX;
using Quaternion = System.Numerics.Quaternion;

namespace Daldarix.Common.Animation.Physics.Manage
{
    public class PhysicsHelpers : IPhysicsHelpers
    {
        private readonly IAnimationAssetAccessor animationAssetAccessor;
        /// <summary>
        /// Holds the last model passed to ExtractPhysDataByMatTransform; CreateShapeFromParts
        /// declares a local with the same name, so it never reads or writes this field.
        /// </summary>
        private IModelInstanceDataModel model;
        /// <summary>
        /// Holds the last part passed to ExtractPhysDataByMatTransform; a later call with a model
        /// does not clear it, so this field and the model field can come from different calls.
        /// </summary>
        private IPartInstanceDataModel partmodel;
        private IModelHelpers modelHelpers;

        public PhysicsHelpers(IAnimationAssetAccessor animationAssetAccessor, IModelHelpers modelHelpers)
        {
            this.animationAssetAccessor = animationAssetAccessor;
            this.modelHelpers = modelHelpers;
        }

        /// <summary>
        /// The input must be a concrete ModelInstanceDataModel or PartInstanceDataModel. A model
        /// contributes its Parts as they are, while a part contributes itself plus all its
        /// recursive children. Parts without an inventory part are skipped and null shapes are
        /// dropped, so the list can be shorter than the part count, or empty.
        /// </summary>
        public List<Shape> CreateShapeFromParts(IPositionableDataModel positionableDataModel, RigidActor rigidActor,
            ICollisionHelper collisionHelper, Scene scenePhysX, PhysX.Material material, bool isConvex)
        {
            var shapes = new List<Shape>();

            var model = positionableDataModel as ModelInstanceDataModel;
            var part = positionableDataModel as PartInstanceDataModel;

            IEnumerable<IPartInstanceDataModel> childParts = model != null ? (IEnumerable<IPartInstanceDataModel>)model.Parts : part.FindAllRecursiveChildPartsAndSelf();

            foreach (var childPart in childParts)
            {
                if (childPart.InventoryPart != null)
                {
                    var collisionsourcetype = PhysicsCollisionSourceType.Mesh;
                    // A part with no user physics of its own, or with the null placeholder, takes
                    // the collision type of the model or root part the walk started from;
                    // otherwise the part's own setting wins.
                    if (childPart.UserPhysics is NullUserPhysics || childPart.UserPhysics == null)
                    {
                        if (model != null)
                        {
                            collisionsourcetype = model.UserPhysics.CollisionType;
                        }
                        else
                        {
                            collisionsourcetype = part.UserPhysics.CollisionType;
                        }
                    }
                    else
                    {
                        collisionsourcetype = childPart.UserPhysics.CollisionType;
                    }

                    // A fresh OrientedBox is passed and applyLocalPos is true, so each shape is
                    // posed at its own part's mesh world matrix relative to the shared actor.
                    var shape = CreateShape(childPart, collisionsourcetype, collisionHelper, new OrientedBox(), rigidActor, material, scenePhysX, true, isConvex);
                    if (shape != null)
                    {
                        shapes.Add(shape);
                    }
                }
            }

            return shapes;
        }

        /// <summary>
        /// Works on a PartInstanceDataModel. It returns null when the asset is not a mesh wrapper,
        /// when the wrapper has no mesh, or when convex cooking yields no geometry. The cached
        /// vertices stay in mesh-local space, and world scale and pose are applied to the shape
        /// afterwards.
        /// </summary>
        public Shape CreateShape(IPositionableDataModel positionableDataModel, PhysicsCollisionSourceType collisionSourceType, ICollisionHelper collisionHelper, OrientedBox obb, RigidActor rigidActor, Material physicsMaterial, Scene scenePhysX, bool applyLocalPos, bool isConvex)
        {
            Shape shape = null;

            var part = positionableDataModel as PartInstanceDataModel;

            IMeshWrapper meshWrapper = animationAssetAccessor.GetAsset(part.InventoryPart) as IMeshWrapper;
            if (meshWrapper != null && meshWrapper.HasMesh())
            {
                Matrix34 meshWorldMatrix = part.GetMeshWorldMatrix();

                // The per-axis scale is the length of each basis row of the world matrix. For
                // example, rows of lengths 2, 1 and 3 store Scale(2, 1, 3) on the part, before any
                // shape is made.
                part.OriginalScaleTransformation = Matrix34.Scale(new Float3(meshWorldMatrix.A.Magnitude(), meshWorldMatrix.B.Magnitude(), meshWorldMatrix.C.Magnitude()));

                // Vertex and face lists are cached on the part, so the mesh is read only while the
                // part's vertex list is empty; later calls reuse the stored lists.
                if (!part.VertexPositions.Any())
                {
                    var vertices = new List<Float3>();
                    var indices = new List<int>();

                    foreach (Float3 vertex in meshWrapper.Mesh.Vertices)
                    {
                        vertices.Add(vertex);
                    }
                    if (meshWrapper.HasMesh() && meshWrapper.Mesh.HasFaces)
                    {
                        foreach (Int3 face in meshWrapper.Mesh.Faces)
                        {
                            // Each face is written twice, once as given and once reversed, so face
                            // 0,1,2 adds 0,1,2,0,2,1 and the list grows by six indices per face.
                            indices.Add(face.x);
                            indices.Add(face.y);
                            indices.Add(face.z);
                            // Collision is 2-sided
                            indices.Add(face.x);
                            indices.Add(face.z);
                            indices.Add(face.y);
                        }
                    }
                    else if (meshWrapper.HasMesh() && meshWrapper.Mesh.HasFacesStrip)
                    {
                        // Faces rebuilt from a strip are written once, with y and z swapped, so
                        // 0,1,2 becomes 0,2,1; this branch adds no second copy.
                        foreach (Int3 face in MeshOperator.BuildFacesFromFacesStrip(meshWrapper.Mesh.FacesStrip))
                        {
                            indices.Add(face.x);
                            indices.Add(face.z);
                            indices.Add(face.y);
                        }
                    }

                    part.VertexPositions = vertices;
                    part.FaceIndices = indices;
                }

                // The box keeps its default value unless the source type is Mesh. It is computed
                // with the identity matrix, so it lies in the same mesh-local space as the cached
                // vertices.
                AxisAlignedBoundingBox aabb = new AxisAlignedBoundingBox();
                if (collisionSourceType == PhysicsCollisionSourceType.Mesh)
                {
                    aabb = modelHelpers.Compute3DBoundingBox(meshWrapper.Mesh, Matrix34.Identity);
                }
                if (isConvex)
                {
                    // The part's collider data stream is passed by ref and the resulting stream is
                    // stored back on the part, so later cooking of the same part sees it.
                    MemoryStream colliderData = part.ColliderData;
                    ConvexMeshGeometry colliderGeometry = collisionHelper.CookConvexCollider(part.VertexPositions, part.FaceIndices, ref colliderData, scenePhysX, aabb);
                    part.ColliderData = colliderData;
                    if (colliderGeometry != null)
                    {
                        // The convex geometry is scaled by the row lengths of the unnormalized
                        // world matrix. Its cooked mesh is disposed once the shape has been
                        // created from it.
                        colliderGeometry.Scale = new MeshScale(new Vector3(meshWorldMatrix.A.Magnitude(), meshWorldMatrix.B.Magnitude(), meshWorldMatrix.C.Magnitude()), Quaternion.Identity);
                        shape = rigidActor.CreateShape(colliderGeometry, physicsMaterial);
                        colliderGeometry.ConvexMesh.Dispose();
                    }
                }
                else
                {
                    MemoryStream colliderData = part.ColliderData;
                    TriangleMeshGeometry colliderGeometry = collisionHelper.CookTriangleCollider(part.VertexPositions, part.FaceIndices, ref colliderData, scenePhysX, aabb);
                    part.ColliderData = colliderData;
                    // Triangle geometry gets the same per-axis scale as the convex branch, taken
                    // from the same row lengths.
                    colliderGeometry.Scale = new MeshScale(new Vector3(meshWorldMatrix.A.Magnitude(), meshWorldMatrix.B.Magnitude(), meshWorldMatrix.C.Magnitude()), Quaternion.Identity);
                    shape = rigidActor.CreateShape(colliderGeometry, physicsMaterial);
                }
                // The world matrix is normalized only after its row lengths have gone into
                // MeshScale above. Shapes made with applyLocalPos false keep the default local
                // pose.
                if (shape != null && applyLocalPos)
                {
                    meshWorldMatrix.Normalize();
                    shape.LocalPose = GetMatrix4x4FromDaldarixMatrix34(meshWorldMatrix);
                }
            }
            return shape;
        }

        #region Data Extraction
        /// <summary>
        /// Appends geometry for a model's parts, or for a part and its recursive children, to the
        /// caller's lists, with every vertex passed through one matrix. Any other T adds nothing.
        /// The ref lists are only appended to, never reassigned, so content already in them is
        /// kept.
        /// </summary>
        public void ExtractPhysDataByMatTransform<T>(T instance, ref List<Float3> vertexPositions, ref List<int> indices, Matrix34 transformationMatrix34)
        {
            if (instance is IModelInstanceDataModel)
            {
                model = instance as IModelInstanceDataModel;

                foreach (var part in model.Parts)
                {
                    ProcessPart(part, ref vertexPositions, ref indices, transformationMatrix34);
                }
            }
            else if (instance is IPartInstanceDataModel)
            {
                this.partmodel = instance as IPartInstanceDataModel;
                var childParts = this.partmodel.FindAllRecursiveChildPartsAndSelf();

                foreach (var childPart in childParts)
                {
                    ProcessPart(childPart, ref vertexPositions, ref indices, transformationMatrix34);
                }
            }
        }

        /// <summary>
        /// Vertices are transformed and appended, and baseIndex shifts this part's face indices
        /// past the vertices already present. For example, with 8 vertices already in the list,
        /// face 0,1,2 becomes 8,9,10 and then 8,10,9.
        /// </summary>
        private void ProcessPart(IPartInstanceDataModel part, ref List<Float3> vertexPositions, ref List<int> indices, Matrix34 transformationMatrix34)
        {
            if (part.InventoryPart != null)
            {
                IMeshWrapper meshWrapper = animationAssetAccessor.GetAsset(part.InventoryPart) as IMeshWrapper;
                if (meshWrapper != null && meshWrapper.HasMesh())
                {
                    int baseIndex = vertexPositions.Count;
                    foreach (Float3 vertex in meshWrapper.Mesh.Vertices)
                    {
                        vertexPositions.Add(transformationMatrix34.Transform(vertex));
                    }
                    if (meshWrapper.HasMesh() && meshWrapper.Mesh.HasFaces)
                    {
                        foreach (Int3 face in meshWrapper.Mesh.Faces)
                        {
                            indices.Add(baseIndex + face.x);
                            indices.Add(baseIndex + face.y);
                            indices.Add(baseIndex + face.z);
                            // Collision is 2-sided
                            indices.Add(baseIndex + face.x);
                            indices.Add(baseIndex + face.z);
                            indices.Add(baseIndex + face.y);
                        }
                    }
                    else if (meshWrapper.HasMesh() && meshWrapper.Mesh.HasFacesStrip)
                    {
                        // Strip faces get the same offset but only the swapped winding, three
                        // indices per face.
                        foreach (Int3 face in MeshOperator.BuildFacesFromFacesStrip(meshWrapper.Mesh.FacesStrip))
                        {
                            indices.Add(baseIndex + face.x);
                            indices.Add(baseIndex + face.z);
                            indices.Add(baseIndex + face.y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends the box as 8 transformed corners and 12 triangles. When the box is thinner than
        /// 0.001 in Y, an extra quad at max Y is added first as two triangles, ahead of the box
        /// corners.
        /// </summary>
        public void ExtractPhysicsMeshFromBox(AxisAlignedBoundingBox aabb, Matrix34 matrix, ref List<Float3> vertexPositions, ref List<int> indices)
        {
            if (aabb.max.Y - aabb.min.Y < 0.001f)
            {
                // All four quad corners use max.Y. With quadBase 0, the two triangles are 0,3,1
                // and 0,2,3.
                Float3 bottomLeftBack = new Float3(aabb.min.X, aabb.max.Y, aabb.min.Z);
                Float3 bottomRightBack = new Float3(aabb.max.X, aabb.max.Y, aabb.min.Z);
                Float3 bottomLeftFront = new Float3(aabb.min.X, aabb.max.Y, aabb.max.Z);
                Float3 bottomRightFront = new Float3(aabb.max.X, aabb.max.Y, aabb.max.Z);

                int quadBase = vertexPositions.Count;
                vertexPositions.Add(matrix.Transform(bottomLeftBack));
                vertexPositions.Add(matrix.Transform(bottomRightBack));
                vertexPositions.Add(matrix.Transform(bottomLeftFront));
                vertexPositions.Add(matrix.Transform(bottomRightFront));

                indices.Add(quadBase + 0);
                indices.Add(quadBase + 3);
                indices.Add(quadBase + 1);
                indices.Add(quadBase + 0);
                indices.Add(quadBase + 2);
                indices.Add(quadBase + 3);
            }

            // boxBase is read after any quad has been added, so the box indices point past it.
            // With an empty list and a flat box, the quad takes indices 0 to 3 and the box corners
            // take 4 to 11.
            int boxBase = vertexPositions.Count;
            vertexPositions.Add(matrix.Transform(new Float3(aabb.min.x, aabb.min.y, aabb.max.z)));
            vertexPositions.Add(matrix.Transform(new Float3(aabb.max.x, aabb.min.y, aabb.max.z)));
            vertexPositions.Add(matrix.Transform(new Float3(aabb.max.x, aabb.max.y, aabb.max.z)));
            vertexPositions.Add(matrix.Transform(new Float3(aabb.min.x, aabb.max.y, aabb.max.z)));
            vertexPositions.Add(matrix.Transform(new Float3(aabb.min.x, aabb.min.y, aabb.min.z)));
            vertexPositions.Add(matrix.Transform(new Float3(aabb.max.x, aabb.min.y, aabb.min.z)));
            vertexPositions.Add(matrix.Transform(new Float3(aabb.max.x, aabb.max.y, aabb.min.z)));
            vertexPositions.Add(matrix.Transform(new Float3(aabb.min.x, aabb.max.y, aabb.min.z)));

            // These are two triangles per side, local to the eight corners above, in this order:
            // max-Z side, max-X side, min-Z side, min-X side, min-Y side, max-Y side.
            int[] inds = new int[]
               {
                    0, 1, 2,
                    2, 3, 0,
                    1, 5, 6,
                    6, 2, 1,
                    7, 6, 5,
                    5, 4, 7,
                    4, 0, 3,
                    3, 7, 4,
                    4, 5, 1,
                    1, 0, 4,
                    3, 2, 6,
                    6, 7, 3
               };
            indices.AddRange(inds.Select(i => i + boxBase));
        }


        #endregion

        #region Struct Conversions
        /// <summary>
        /// Copies rows A, B and C into the upper three by three block and D into the translation
        /// row, with 0 in the fourth column and 1 in the corner. GetDaldarixMatrix34FromMatrix4x4
        /// reverses this and drops the fourth column.
        /// </summary>
        public Matrix4x4 GetMatrix4x4FromDaldarixMatrix34(Matrix34 matrix)
        {
            return new Matrix4x4(
                matrix.A.x, matrix.A.y, matrix.A.z, 0,
                matrix.B.x, matrix.B.y, matrix.B.z, 0,
                matrix.C.X, matrix.C.y, matrix.C.Z, 0,
                matrix.D.X, matrix.D.y, matrix.D.Z, 1);
        }

        public Matrix34 GetDaldarixMatrix34FromMatrix4x4(Matrix4x4 pam)
        {
            return new Matrix34(
                pam.M11, pam.M12, pam.M13,
                pam.M21, pam.M22, pam.M23,
                pam.M31, pam.M32, pam.M33,
                pam.M41, pam.M42, pam.M43);
        }

        public Vector3 Vector3FromFloat3(Float3 inVal)
        {
            return new Vector3(inVal.x, inVal.y, inVal.z);
        }

        public Float3 Float3FromVector3(Vector3 inVal)
        {
            return new Float3(inVal.X, inVal.Y, inVal.Z);
        }
        #endregion

        #region Vector Mathematics
        /// <summary>
        /// Returns a signed angle in radians, from -pi to pi, as the atan2 of the cross product's Y
        /// against the dot product, so the sign shows the turn about the world Y axis. For example,
        /// from (1,0,0) to (0,0,-1) the cross is (0,1,0) and the dot is 0, giving +pi/2; swapping
        /// the arguments gives -pi/2. A zero-length input normalizes to NaN components, and the
        /// result is then NaN.
        /// </summary>
        public float AngleBetweenVectors(Vector3 fromVector3, Vector3 toVector3)
        {
            Vector3 normFromVector3 = Vector3.Normalize(fromVector3);
            Vector3 normToVector3 = Vector3.Normalize(toVector3);
            Vector3 cross = Vector3.Cross(normFromVector3, normToVector3);

            return (float)Math.Atan2(Vector3.Dot(new Vector3(0, 1, 0), cross), Vector3.Dot(normFromVector3, normToVector3));
        }
        #endregion

        #region Debug Visualization
        /// <summary>
        /// Returns the 12 box edges as point pairs: four around the min-Z face, four around the
        /// max-Z face, then four joining the two. The points are in the box's own coordinates and
        /// are not transformed.
        /// </summary>
        public List<Float3[]> CreateLinesFromBoundingBox(AxisAlignedBoundingBox aabb)
        {
            Float3[] abVertice = new Float3[8];

            abVertice[0] = new Float3(aabb.min.x, aabb.min.y, aabb.min.z);
            abVertice[1] = new Float3(aabb.max.x, aabb.min.y, aabb.min.z);
            abVertice[2] = new Float3(aabb.max.x, aabb.max.y, aabb.min.z);
            abVertice[3] = new Float3(aabb.min.x, aabb.max.y, aabb.min.z);
            abVertice[4] = new Float3(aabb.min.x, aabb.min.y, aabb.max.z);
            abVertice[5] = new Float3(aabb.max.x, aabb.min.y, aabb.max.z);
            abVertice[6] = new Float3(aabb.max.x, aabb.max.y, aabb.max.z);
            abVertice[7] = new Float3(aabb.min.x, aabb.max.y, aabb.max.z);

            List<Float3[]> lines = new List<Float3[]>();

            lines.Add(new Float3[] { abVertice[0], abVertice[1] });
            lines.Add(new Float3[] { abVertice[1], abVertice[2] });
            lines.Add(new Float3[] { abVertice[2], abVertice[3] });
            lines.Add(new Float3[] { abVertice[3], abVertice[0] });
            lines.Add(new Float3[] { abVertice[4], abVertice[5] });
            lines.Add(new Float3[] { abVertice[5], abVertice[6] });
            lines.Add(new Float3[] { abVertice[6], abVertice[7] });
            lines.Add(new Float3[] { abVertice[7], abVertice[4] });
            lines.Add(new Float3[] { abVertice[0], abVertice[4] });
            lines.Add(new Float3[] { abVertice[1], abVertice[5] });
            lines.Add(new Float3[] { abVertice[3], abVertice[7] });
            lines.Add(new Float3[] { abVertice[2], abVertice[6] });

            return lines;
        }

        public List<Float3[]> CreateLinesforConvexmesh(ConvexMesh mesh)
        {
            List<Float3[]> lines = new List<Float3[]>();

            // Each polygon becomes a closed outline: n vertices give n-1 consecutive edges plus
            // one closing edge, so a quad yields four lines.
            for (int i = 0; i < mesh.NumberOfPolygons; i++)
            {
                Vector3[] polygonVertices = mesh.GetPolygonVertices(i);

                Float3[] vertexes = new Float3[polygonVertices.Length];
                for (int vertexIndex = 0; vertexIndex < polygonVertices.Length; vertexIndex++)
                {
                    vertexes[vertexIndex] = Float3FromVector3(polygonVertices[vertexIndex]);
                }

                //Create lines between the polygon vertices
                for (int polyCornerIndex = 0; polyCornerIndex < vertexes.Length - 1; polyCornerIndex++)
                {
                    lines.Add(new[] { vertexes[polyCornerIndex], vertexes[polyCornerIndex + 1] });
                }

                //Create lines to connect first and last vertex of the polygon
                lines.Add(new Float3[] { vertexes[0], vertexes[vertexes.Length - 1] });
            }
            return lines;
        }
        /// <summary>
        /// Every triangle adds its three edges, so an edge shared by neighbouring triangles appears
        /// once for each of them. The integer division ignores a trailing partial triangle in the
        /// index array.
        /// </summary>
        public List<Float3[]> CreateLinesforTriangleMesh(TriangleMesh mesh)
        {
            List<Float3[]> lines = new List<Float3[]>();

            Vector3[] meshVertices = mesh.GetVertices();
            Float3[] vertexes = new Float3[meshVertices.Length];

            for (int i = 0; i < meshVertices.Length; i++)
            {
                vertexes[i] = Float3FromVector3(meshVertices[i]);
            }

            int[] triangleIndexes = mesh.GetTriangles();

            for (int i = 0; i < triangleIndexes.Length / 3; i++)
            {
                List<Float3> vertices = new List<Float3>();

                for (int vertexindex = 0; vertexindex < 3; vertexindex++)
                {
                    vertices.Add(vertexes[triangleIndexes[i * 3 + vertexindex]]);
                }

                for (int vertexindex = 0; vertexindex < vertices.Count - 1; vertexindex++)
                {
                    lines.Add(new[] { vertices[vertexindex], vertices[vertexindex + 1] });
                }

                lines.Add(new Float3[] { vertices[0], vertices[vertices.Count - 1] });
            }
            return lines;
        }


        #endregion

        #region Helpers
        /// <summary>
        /// A part or model counts as simulated only when it has user physics that is not the
        /// NullUserPhysics placeholder. A null argument returns false.
        /// </summary>
        public static bool IsSimulatedObject(IPartInstanceDataModel part)
        {
            return part?.UserPhysics != null && !(part.UserPhysics is NullUserPhysics);
        }
        public static bool IsSimulatedObject(IModelInstanceDataModel model)
        {
            return model?.UserPhysics != null && !(model.UserPhysics is NullUserPhysics);
        }
        #endregion
    }

    /// <summary>
    /// Reads a multiplier with surface type as the row and tire type as the column. Both must be 0
    /// to 3, or the array access throws IndexOutOfRangeException. For example, surface 1 and tire 1
    /// give 1.15. The table is rebuilt on every call.
    /// </summary>
    class TireFrictionMultipliers
    {
        public static float GetValue(int surfaceType, int tireType)
        {
            float[,] tireFrictionMultipliers =
            {
                {0.950f, 0.950f, 0.950f, 0.950f},
                {1.100f, 1.150f, 1.100f, 1.100f},
                {0.700f, 0.700f, 0.700f, 0.700f},
                {0.800f, 0.800f, 0.800f, 0.800f}
            };

            return tireFrictionMultipliers[surfaceType, tireType];
        }
    }
}
