/*
 * Maps one decal onto one part instance in a renderer scene, issuing every scene change through
 * transactions. CreateData must run first: it fixes the unique names, declares and connects a
 * coordinate projection shader and a coordinate transform shader, and builds a decal mesh from the
 * part's mesh. If that mesh has faces, it also declares the mesh, an instance carrying the
 * material and visibility flags, the instance transform, group membership and a projector. Later
 * calls rebuild parts of this setup. The flags meshCreated, instanceCreated and _isInGroup record
 * what currently exists in the scene. RebuildInstance and the Update methods return early once
 * Destroy has set isDestroyed.
 */
using System;
using Daldarix.Common;
using Daldarix.Common.Asset;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Holds the scene names and existence flags for one decal/part pair, so later update calls can
    /// modify or delete exactly what CreateData declared.
    /// </summary>
    public class DecalPartMapData : ANodeMapData, IDecalPartMapData
    {
        private readonly IAnimationAssetAccessor animationAssetAccessor;
        private readonly MotionBlurDerivator motionBlurDerivator;
        /// <summary>
        /// Supplies the material name that every instance declaration and rebuild attaches to the
        /// decal instance.
        /// </summary>
        private IDecalMaterialMapData decalMaterialMapData;
        /// <summary>
        /// True while a triangle mesh named ObjectName is declared in the scene; it stays false
        /// when the built mesh has no faces.
        /// </summary>
        private bool meshCreated = false;
        private bool instanceCreated = false;
        /// <summary>
        /// Whether the instance is currently inserted into joinedGroup. This can be false while
        /// joinedGroup is set, because disabled instances are kept out of the group.
        /// </summary>
        private bool _isInGroup = false;
        /// <summary>
        /// Name of the group the instance should belong to, or null; it can be set before any
        /// instance exists.
        /// </summary>
        private string joinedGroup = null;
        private bool isDestroyed = false;
        /// <summary>
        /// FunctionDecl of the declared coordinate source shader; UpdateUVProjection compares
        /// against it to choose between modifying the shader in place and redeclaring it.
        /// </summary>
        private string coordinateProjectionCurrentFunction;

        public IDecalDataModel DecalDataModel { get; private set; }
        public IPartInstanceDataModel PartDataModel { get; private set; }
        public string ObjectName { get; private set; }
        public string InstanceName { get; private set; }

        public DecalPartMapData(ITransactor transactor, IUniqueNamer uniqueNamer, IAnimationAssetAccessor animationAssetAccessor, MotionBlurDerivator motionBlurDerivator) :
            base(transactor, uniqueNamer)
        {
            this.animationAssetAccessor = animationAssetAccessor;
            this.motionBlurDerivator = motionBlurDerivator;
        }

        /// <summary>
        /// Stores the models and names, then declares the shaders before the mesh, so the shaders
        /// exist even when the mesh turns out empty.
        /// </summary>
        public void CreateData(IDecalDataModel decal, IPartInstanceDataModel partInstanceDataModel, IDecalMaterialMapData decalMaterialMapData, string groupToJoin, ITransactionApi transactionApi)
        {
            DecalDataModel = decal;
            PartDataModel = partInstanceDataModel;
            this.decalMaterialMapData = decalMaterialMapData;
            joinedGroup = groupToJoin;
            // Names pass through UniqueNamer, so a decal "Logo" on part "Door" gets a name derived
            // from "Logo_Door_object" that cannot clash with another pair's.
            ObjectName = UniqueNamer.MakeUnique(decal.Name + "_" + partInstanceDataModel.Name + "_object");
            InstanceName = UniqueNamer.MakeUnique(decal.Name + "_" + partInstanceDataModel.Name + "_instance");
            ProjectorName = UniqueNamer.MakeUnique(PartDataModel.Name + "_projector");
            CoordinateProjectionName = UniqueNamer.MakeUnique(decal.Name + "_coordinateprojection");
            CoordinateTransformName = UniqueNamer.MakeUnique(decal.Name + "_coordinatetransform");
            // The mapping is null for MeshLookupTC_0, which makes the source shader read the mesh
            // UVs instead of projecting.
            TextureCoordinateMapping mapping = GetCurrentCoordinateMapping();
            var sourceShader = BuildCoordinateSourceShader(mapping);
            transactionApi.DeclareShader(CoordinateProjectionName, sourceShader);
            // Remembered so UpdateUVProjection can tell whether a new mapping still fits the
            // declared shader function.
            coordinateProjectionCurrentFunction = sourceShader.FunctionDecl;
            var transformShader = BuildCoordinateTransformShader(mapping);
            transactionApi.DeclareShader(CoordinateTransformName, transformShader);
            // Feeds the projection shader's output into the transform shader under the name
            // "coordinate", forming the chain the projector references.
            transactionApi.CreateShaderConnection(CoordinateProjectionName, CoordinateTransformName, "coordinate", "");
            var meshData = ConstructDecalMeshData();
            // Only a mesh with at least one face gets a mesh, instance, group entry and projector;
            // otherwise all three flags are cleared and only the shaders exist.
            if (meshData != null && meshData.Faces != null && meshData.Faces.Count > 0)
            {
                transactionApi.DeclareTriangleMesh(ObjectName, meshData);
                meshCreated = true;
                // All six flags must hold; any single false part, model or decal flag disables the
                // instance.
                var enabled = PartDataModel.VisibleResolved && PartDataModel.Enabled &&
                              PartDataModel.Model.Active && PartDataModel.Model.Enabled &&
                              DecalDataModel.Active && DecalDataModel.Enabled;
                var instance = new Instance {Attached = ObjectName};
                instance.AssignAttribute("material", new Ref{Reference = decalMaterialMapData.MaterialName});
                instance.AssignAttribute("disable", !enabled);
                // Hidden from normal rendering when either the model or the part is marked for
                // environment passes only.
                instance.AssignAttribute("visible", !PartDataModel.Model.ShowInEnvironmentPassesOnly && !PartDataModel.ShowInEnvironmentPassesOnly);
                // The extra decal_projector marker is only set on backends that report support for
                // extra attributes.
                if (Transactor.Api.Details.CanAssignExtraAttributes)
                {
                    instance.AssignAttribute("decal_projector", true);
                }
                transactionApi.DeclareInstance(InstanceName, instance);
                var instanceTransform = new InstanceTransform();
                if (PartDataModel != null)
                {
                    instanceTransform.Transform = PartDataModel.MeshOffset;
                }
                else
                {
                    instanceTransform.Transform = Matrix34.Identity;
                }
                transactionApi.SetInstanceTransform(InstanceName, instanceTransform);
                // Mark as need to delete (below)
                instanceCreated = true;
                // The instance enters the group only if a group is named and the decal is enabled;
                // UpdateVisibility inserts it later if it becomes enabled.
                if (joinedGroup != null & enabled)
                {
                    transactionApi.GroupInstanceInsert(joinedGroup, InstanceName);
                    _isInGroup = true;
                }
                else
                {
                    _isInGroup = false;
                }

                // Binds the instance to the coordinate transform shader, so the decal texture is
                // looked up through the shader chain.
                transactionApi.DeclareProjector(ProjectorName, InstanceName, CoordinateTransformName);
            }
            else
            {
                meshCreated = false;
                instanceCreated = false;
                _isInGroup = false;
            }
        }

        /// <summary>
        /// Replaces the whole instance description with freshly computed material, disable and
        /// visible attributes. Group membership is left unchanged. Nothing happens before an
        /// instance exists.
        /// </summary>
        public void RebuildInstance()
        {
            if (isDestroyed) return;
            if (!instanceCreated) return;
            using (var transaction = PushTransaction())
            {
                var renderInstance = new Instance {Attached = ObjectName};

                renderInstance.AssignAttribute("material", new Ref {Reference = decalMaterialMapData.MaterialName});
                renderInstance.AssignAttribute("disable", !(PartDataModel.VisibleResolved && PartDataModel.Enabled &&
                    PartDataModel.Model.Active && PartDataModel.Model.Enabled && DecalDataModel.Active &&
                    DecalDataModel.Enabled));
                renderInstance.AssignAttribute("visible", !PartDataModel.Model.ShowInEnvironmentPassesOnly && !PartDataModel.ShowInEnvironmentPassesOnly);
                if (Transactor.Api.Details.CanAssignExtraAttributes)
                {
                    renderInstance.AssignAttribute("decal_projector", true);
                }

                transaction.ModifyInstance(InstanceName, renderInstance);
            }
        }

        /// <summary>
        /// recalculates the triangles that applies the decal
        /// </summary>
        public void UpdateDecalLocation()
        {
            // Rebuilds geometry when the decal moves: the old mesh is deleted and a new one is
            // declared under a fresh unique name.
            if (isDestroyed) return;
            using (var transaction = PushTransaction())
            {
                if (meshCreated)
                {
                    transaction.DeleteTriangleMesh(ObjectName);
                }
                meshCreated = false;
                // A new name is drawn each time, so the new mesh never reuses the name of the mesh
                // just deleted in this transaction.
                ObjectName = UniqueNamer.MakeUnique(DecalDataModel.Name + "_" + PartDataModel.Name + "_object");

                var meshData = ConstructDecalMeshData();
                if (meshData != null && meshData.Faces != null && meshData.Faces.Count > 0)
                {
                    transaction.DeclareTriangleMesh(ObjectName, meshData);
                    meshCreated = true;

                    var enabled = PartDataModel.VisibleResolved && PartDataModel.Enabled &&
                                  PartDataModel.Model.Active && PartDataModel.Model.Enabled &&
                                  DecalDataModel.Active && DecalDataModel.Enabled;
                    var instance = new Instance {Attached = ObjectName};
                    instance.AssignAttribute("material", new Ref {Reference = decalMaterialMapData.MaterialName});
                    instance.AssignAttribute("disable", !enabled);
                    instance.AssignAttribute("visible",
                        !PartDataModel.Model.ShowInEnvironmentPassesOnly && !PartDataModel.ShowInEnvironmentPassesOnly);
                    if (Transactor.Api.Details.CanAssignExtraAttributes)
                    {
                        instance.AssignAttribute("decal_projector", true);
                    }

                    // If no instance exists yet, it is declared and grouped here, as in
                    // CreateData. Otherwise ModifyInstance reattaches the existing instance to the
                    // new mesh name and keeps its group entry.
                    if (!instanceCreated)
                    {
                        transaction.DeclareInstance(InstanceName, instance);
                        if (joinedGroup != null & enabled)
                        {
                            transaction.GroupInstanceInsert(joinedGroup, InstanceName);
                            _isInGroup = true;
                        }
                        else
                        {
                            _isInGroup = false;
                        }
                    }
                    else
                    {
                        transaction.ModifyInstance(InstanceName, instance);
                    }

                    instanceCreated = true;

                    var instanceTransform = new InstanceTransform();
                    if (PartDataModel != null)
                    {
                        instanceTransform.Transform = PartDataModel.MeshOffset;
                    }
                    else
                    {
                        instanceTransform.Transform = Matrix34.Identity;
                    }

                    transaction.SetInstanceTransform(InstanceName, instanceTransform);

                    // Refreshes the shaders and re-declares the projector, because the decal
                    // transform that feeds the projection may have changed.
                    UpdateUVProjection();
                }
                else if (instanceCreated)
                {
                    if (joinedGroup != null && _isInGroup)
                    {
                        transaction.GroupInstanceDelete(joinedGroup, InstanceName);
                        _isInGroup = false;
                    }
                    transaction.Delete(InstanceName);
                    instanceCreated = false;
                }
            }
        }

        /// <summary>
        /// A repeated name, including null to null, is a no-op.
        /// </summary>
        public void JoinGroup(string transformGroupName, ITransactionApi trans)
        {
            if (transformGroupName == joinedGroup)
            {
                return;
            }

            // Without an instance only the name is stored; CreateData or UpdateDecalLocation
            // inserts the instance later, if it is enabled.
            if (!instanceCreated)
            {
                joinedGroup = transformGroupName;
                return;
            }
            if (joinedGroup != null && _isInGroup)
            {
                trans.GroupInstanceDelete(joinedGroup, InstanceName);
                _isInGroup = false;
            }

            joinedGroup = transformGroupName;
            // Inserts without checking the enabled flags; the next UpdateVisibility removes the
            // instance again if it is disabled.
            if (joinedGroup != null)
            {
                trans.GroupInstanceInsert(joinedGroup, InstanceName);
                _isInGroup = true;
            }
        }

        /// <summary>
        /// Only resets the instance transform to the part's MeshOffset. The decal mesh itself is
        /// not rebuilt.
        /// </summary>
        public void UpdatePartLocation()
        {
            if (isDestroyed) return;
            if (instanceCreated)
            {
                using (var transaction = PushTransaction())
                {
                    var transform = new InstanceTransform();
                    if (PartDataModel != null)
                    {
                        transform.Transform = PartDataModel.MeshOffset;
                    }
                    else
                    {
                        transform.Transform = Matrix34.Identity;
                    }
                    transaction.SetInstanceTransform(InstanceName, transform);
                }
            }
        }

        public void UpdateVisibility()
        {
            if (isDestroyed) return;
            // Without a model, the model flags used below cannot be read, so the update is
            // skipped.
            if (PartDataModel.Model == null) return;
            if (instanceCreated)
            {
                using (var transaction = PushTransaction())
                {
                    var enabled = PartDataModel.VisibleResolved && PartDataModel.Enabled &&
                                  PartDataModel.Model.Active && PartDataModel.Model.Enabled && DecalDataModel.Active && DecalDataModel.Enabled;
                    // An AttributeSet changes only these two attributes, leaving the material and
                    // the decal_projector marker as declared.
                    var instance = new AttributeSet();
                    instance.AssignAttribute("disable", !enabled);
                    instance.AssignAttribute("visible", !PartDataModel.Model.ShowInEnvironmentPassesOnly && !PartDataModel.ShowInEnvironmentPassesOnly);
                    transaction.ModifyAttributes(InstanceName, instance);
                    // Keeps group membership in step with the enabled state. For example, with a
                    // group named, enabled true and _isInGroup false, the instance is inserted and
                    // _isInGroup becomes true.
                    if (enabled != _isInGroup && joinedGroup != null)
                    {
                        if (enabled)
                        {
                            transaction.GroupInstanceInsert(joinedGroup, InstanceName);
                        }
                        else
                        {
                            transaction.GroupInstanceDelete(joinedGroup, InstanceName);
                        }
                        _isInGroup = enabled;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the part has no mesh asset, and callers treat that like an empty mesh.
        /// </summary>
        private TriangleMesh ConstructDecalMeshData()
        {
            var partMesh = GetPartMesh();
            if (partMesh == null)
            {
                return null;
            }

            // Works on a clone, so the changes below never touch the shared asset mesh.
            IMesh mesh = (IMesh)((ICloneable)partMesh.Mesh).Clone();
            // For forced-symmetry parts, a mirrored copy is merged in so the decal can reach both
            // halves.
            if (partMesh.ForceSymmetry)
            {
                var mirroredMesh = ((ICloneable)mesh).Clone() as IMesh;
                mirroredMesh.Transform(partMesh.ForcedSymmetricPlane.BuildFlipMatrix());
                MeshCombiner.Assimilate(mesh, mirroredMesh);
            }

            // Chains the decal's local projection, the attached part's world matrix when the decal
            // is attached, and the inverse of this part instance's world matrix. This puts the
            // decal box in this part's mesh space; BuildCoordinateSourceShader builds the same
            // chain.
            Matrix34 matrix = DecalDataModel.LocalSpaceProjection;
            if (DecalDataModel.Part != null && !DecalDataModel.DetachedDecal)
            {
                matrix *= DecalDataModel.Part.GetMeshWorldMatrix();
            }
            if (PartDataModel != null)
            {
                matrix *= PartDataModel.GetMeshWorldMatrix().Invert();
            }

            // BoundingBox constructed here with the y limit set to the MaximumProjectionDepth (in the local transform space)
            // This results in a smaller decal.
            Float3 maxDimensions = new Float3(-(matrix.a.Magnitude()), -DecalDataModel.MaximumProjectionDepth * matrix.b.Magnitude(), -(matrix.c.Magnitude()));
            // Extents come from the axis lengths. For example, |a| = 2, |b| = 1 with depth 0.5 and
            // |c| = 3 give a box from (-2,-0.5,-3) to (2,0.5,3).
            AxisAlignedBoundingBox aabb = new AxisAlignedBoundingBox(maxDimensions, -maxDimensions);
            // The size already sits in the box extents, so the oriented box pairs them with the
            // normalized matrix.
            matrix.Normalize();
            OrientedBox decalBounds = new OrientedBox(aabb, matrix);

            IMesh projectedMesh;
            // Ortho cuts the mesh down to the box and generates UVs. Other mappings keep the whole
            // mesh and skip UVs, because their coordinates come from the projection shader.
            if (DecalDataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
            {
                projectedMesh = MeshBoundsSplitter.SplitBoundingBoxFromMesh(mesh, decalBounds);
                OffsetByNormalAndEstablishUVsFromOBB(projectedMesh, decalBounds);
            }
            else
            {
                projectedMesh = mesh;
                OffsetByNormalAndEstablishUVsFromOBB(projectedMesh, decalBounds, false);
            }
            return MeshConverter.Convert(projectedMesh, null);
        }

        /// <summary>
        /// Lifts the mesh off the part surface along its normals, adds an inward-facing copy, and
        /// optionally writes box-projected UVs into a new texture coordinate channel.
        /// </summary>
        private void OffsetByNormalAndEstablishUVsFromOBB(IMesh mesh, OrientedBox obb, bool createUVs = true)
        {
            // The sort index is at least 1, so even the lowest decal gets some offset. SortIndex 0
            // on a three-layer material gives 1 + 3 = 4.
            int sortIndex = Math.Max(DecalDataModel.SortIndex + 1, 1);
            {
                if (PartDataModel.Material?.Material is MultiLayerRuntimeMaterial rm)
                {
                    sortIndex += rm.MaterialSequence.Count;
                }
            }
            //NOTE: offset amount should depend on the size of the part
            var worldMatrix = PartDataModel.GetMeshWorldMatrix();
            // The cube root of the absolute determinant estimates uniform scale. A uniform scale
            // of 2 gives det 8 and a factor of 2, halving the local offset so the offset in world
            // space stays about the same.
            var scaleFactor = (float)Math.Pow(Math.Abs(worldMatrix.CalculateDeterminant()), 1.0f/3.0f);
            // Higher sort indices are pushed farther out, so stacked decals layer in order instead
            // of fighting for depth.
            float offsetAmount = Transactor.Api.Details.DecalsLayerOffsetFactor * sortIndex / scaleFactor;
            if (createUVs)
            {
                mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
            }

            int endPoint = mesh.Vertices.Count;
            for (int i = 0; i < endPoint; i++)
            {
                if (createUVs)
                {
                    // Projects the vertex onto the box's a and c axes and maps each from min to
                    // max onto 0 to 1, so a vertex on the box's min x face gets u = 0.
                    var texCoord = new Float2(
                        (obb.matrix.a.Dot(mesh.Vertices[i] - obb.matrix.d) - obb.aabb.min.x) / (obb.aabb.max.x - obb.aabb.min.x),
                        (obb.matrix.c.Dot(mesh.Vertices[i] - obb.matrix.d) - obb.aabb.min.z) / (obb.aabb.max.z - obb.aabb.min.z));
                    mesh.TextureCoordinates.AddTextureCoordinate(0, texCoord);
                }
                // Outward copy: each original vertex moves out by offsetAmount along its normal.
                mesh.Vertices[i] = mesh.Vertices[i] + (mesh.Normals[i] * offsetAmount);
            }

            for(int i=0; i<endPoint; i++)
            {
                // The back copy starts from the already-offset vertex and moves back by twice the
                // offset, ending at offsetAmount behind the original surface, with a flipped
                // normal.
                mesh.Vertices.Add(mesh.Vertices[i] - (mesh.Normals[i] * offsetAmount*2));
                mesh.Normals.Add(-mesh.Normals[i]);
                if (createUVs)
                {
                    // The back vertex reuses the UV of its front twin, at the same index i.
                    mesh.TextureCoordinates.AddTextureCoordinate(0, mesh.TextureCoordinates.GetChannel(0).Tex2[i]);
                }
            }

            {
                int faceCount = mesh.Faces.Count;
                for (int i = 0; i < faceCount; i++)
                {
                    var tri = mesh.Faces[i];
                    // Each face is repeated on the back vertices with y and z swapped, reversing
                    // the winding so the back copy faces the flipped normals.
                    mesh.Faces.Add(new Int3(tri.x + endPoint, tri.z + endPoint, tri.y + endPoint));
                }
            }
            mesh.EnforceArrayLengthMatching();
        }

        public string ProjectorName { get; private set; }
        public string CoordinateProjectionName { get; private set; }
        public string CoordinateTransformName { get; private set; }

        /// <summary>
        /// The transform shader is always modified. The source shader is modified in place only
        /// when its function is unchanged; otherwise it is deleted, redeclared under a new unique
        /// name and reconnected, because a different function cannot simply be patched.
        /// </summary>
        public void UpdateUVProjection()
        {
            if (isDestroyed) return;
            using (var trans = PushTransaction())
            {
                var mapping = GetCurrentCoordinateMapping();
                var coordinateTransformShader = BuildCoordinateTransformShader(mapping);
                trans.ModifyShader(CoordinateTransformName, coordinateTransformShader);
                var coordSource = BuildCoordinateSourceShader(mapping);
                if (coordSource.FunctionDecl == coordinateProjectionCurrentFunction)
                {
                    trans.ModifyShader(CoordinateProjectionName, coordSource);
                }
                else
                {
                    trans.Delete(CoordinateProjectionName);
                    CoordinateProjectionName = UniqueNamer.MakeUnique(DecalDataModel.Name + "_coordinateprojection");
                    trans.DeclareShader(CoordinateProjectionName, coordSource);
                    trans.CreateShaderConnection(CoordinateProjectionName, CoordinateTransformName, "coordinate", "");
                    coordinateProjectionCurrentFunction = coordSource.FunctionDecl;
                }
                if (instanceCreated)
                {
                    // The projector is re-declared so it references the current shader chain;
                    // without an instance there is nothing to bind.
                    trans.DeclareProjector(ProjectorName, InstanceName, CoordinateTransformName);
                }
            }
        }

        /// <summary>
        /// A null mapping falls back to the plain UV source shader.
        /// </summary>
        private Function BuildCoordinateSourceShader(TextureCoordinateMapping mapping)
        {
            Function coordinateSource = mapping != null ? TextureLookupMapper.BuildCoordinateSourceShader(mapping, Transactor.Api.Details.ProjectorTransforms) : TextureLookupMapper.BuildUVSourceShader();
            // Projection shaders expose projection_transform; it is premultiplied by the inverse
            // decal-to-part matrix so that projection happens in decal space on this part's mesh.
            if (coordinateSource.HasEntry("projection_transform"))
            {
                Matrix34 projection_transform = Matrix44.ToMatrix34(coordinateSource.GetMatrix44("projection_transform"));
                Matrix34 decalLocalTransform = DecalDataModel.LocalSpaceProjection;
                if (DecalDataModel.Part != null && !DecalDataModel.DetachedDecal)
                {
                    decalLocalTransform *= DecalDataModel.Part.GetMeshWorldMatrix();
                }
                if (PartDataModel != null)
                {
                    decalLocalTransform *= PartDataModel.GetMeshWorldMatrix().Invert();
                }
                projection_transform = (decalLocalTransform.Invert() * projection_transform);
                coordinateSource.AssignAttribute("projection_transform", projection_transform.ToMatrix44());
                if (Transactor.Api.Details.CanAssignExtraAttributes)
                {
                    coordinateSource.AssignAttribute("decal_localspace_transform", decalLocalTransform.ToMatrix44());
                }
            }
            return coordinateSource;
        }

        /// <summary>
        /// Combines the mapping's UV post-transform with the decal's texture operations, in that
        /// order, into one 4x4 matrix for a transform_coordinate function.
        /// </summary>
        private Function BuildCoordinateTransformShader(TextureCoordinateMapping mapping)
        {
            var transformMatrix = TextureLookupMapper.BuildUvPostTransform(mapping, Matrix23.Identity, Transactor.Api.Details.UVTextureTransforms) * DecalDataModel.TextureOperations.GetUvMatrix();

            var coordinateTransform = new Function { FunctionDecl = "mdl::base::transform_coordinate(float4x4,::base::texture_coordinate_info)" };
            coordinateTransform.AssignAttribute("transform", transformMatrix.ToMatrix44());

            return coordinateTransform;
        }

        /// <summary>
        /// Ortho is the default for any value not listed. Cylindrical scales y by 1 /
        /// ProjectionMappingHeight, so a height of 4 gives 0.25.
        /// </summary>
        private TextureCoordinateMapping GetCurrentCoordinateMapping()
        {
            TextureCoordinateMapping mapping = new TextureCoordinateMappingOrtho();
            switch (DecalDataModel.DecalCoordinateMapping)
            {
                case TextureCoordinateGenerationEnum.Cylindrical:
                    mapping = new TextureCoordinateMappingCylinder(Matrix34.Scale(new Float3(1.0f, 1.0f / DecalDataModel.ProjectionMappingHeight, 1.0f)));
                    break;
                case TextureCoordinateGenerationEnum.Spherical:
                    mapping = new TextureCoordinateMappingSphere();
                    break;
                case TextureCoordinateGenerationEnum.Boxmap:
                    mapping = new TextureCoordinateMappingBox();
                    break;
                case TextureCoordinateGenerationEnum.Ortho:
                    mapping = new TextureCoordinateMappingOrtho();
                    break;
                case TextureCoordinateGenerationEnum.MeshLookupTC_0:
                    mapping = null;
                    break;
            }
            return mapping;
        }

        private IMeshWrapper GetPartMesh()
        {
            return (IMeshWrapper)animationAssetAccessor.GetAsset(PartDataModel.InventoryPart);
        }

        /// <summary>
        /// If an instance exists, it leaves its group, is emptied, loses its material attribute,
        /// and is deleted together with its mesh. Setting isDestroyed makes later update calls
        /// no-ops.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            if (instanceCreated)
            {
                if (joinedGroup != null && _isInGroup)
                {
                    trans.GroupInstanceDelete(joinedGroup, InstanceName);
                    _isInGroup = false;
                }
                var renderInstance = new Instance();
                trans.ModifyInstance(InstanceName, renderInstance);
                trans.DeleteAttribute(InstanceName, "material");
                trans.DeleteTriangleMesh(ObjectName);
                trans.Delete(InstanceName);
            }

            if (meshCreated)
            {
                trans.Delete(ObjectName);
            }
            isDestroyed = true;
        }
    }
}
