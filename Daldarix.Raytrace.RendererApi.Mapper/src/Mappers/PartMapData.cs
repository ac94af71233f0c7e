using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldarix.Common.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.LocalizationResources.RenderingResources;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class PartMapData : ANodeMapData, IPartMapData
    {
        private readonly IAnimationAssetAccessor animationAssetAccessor;
        private readonly IUserWarnings userWarnings;
        private readonly DelayedBatchOperator delayedBatchOperator;
        private readonly IDocumentMapUpdater _documentMapUpdater;
        /// <summary>
        /// Per-part label colour from LabelColorUniqueGenerator, packed as a BGRA integer; it is
        /// written as the "label" attribute on the offset instance and on any mesh this part
        /// declares.
        /// </summary>
        private int labelColorInt;

        /// <summary>
        /// Material whose MaterialName BuildOffsetInstance references, so it must be non-null
        /// whenever an instance is built.
        /// </summary>
        private IMaterialMapData currentMaterial;

        /// <summary>
        /// Decal names sent as the "decals" attribute; AddDecal keeps the list free of duplicates
        /// and in insertion order.
        /// </summary>
        List<string> attachedDecals = new List<string>();
        /// <summary>
        /// Decal names sent as "disabled_decals"; HideDecal and ShowDecal keep the list free of
        /// duplicates.
        /// </summary>
        List<string> hiddenDecals = new List<string>();
        /// <summary>
        /// Name of the transform group for the offset instance, or null for none; JoinGroup may
        /// store a name before the instance is actually inserted.
        /// </summary>
        private string joinedGroup;
        /// <summary>
        /// Whether the part counted as shown at the last visibility check, and so whether it is, or
        /// would be, inserted into joinedGroup; it is set even when joinedGroup is null so a later
        /// JoinGroup knows whether to insert.
        /// </summary>
        private bool isInGroup;

        /// <summary>
        /// When false, CreateData neither looks up nor registers a shared mesh, so
        /// InstanceObjectName stays unset and the part declares its own mesh under ObjectName.
        /// </summary>
        private bool _allowInstancing = true;

        public PartMapData(ITransactor transactor, IUniqueNamer uniqueNamer, IUserWarnings userWarnings, IAnimationAssetAccessor animationAssetAccessor, DelayedBatchOperator delayedBatchOperator, IDocumentMapUpdater documentMapUpdater) : base(transactor, uniqueNamer)
        {
            this.userWarnings = userWarnings;
            this.animationAssetAccessor = animationAssetAccessor;
            this.delayedBatchOperator = delayedBatchOperator;
            _documentMapUpdater = documentMapUpdater;
        }

        public IInventoryPartDataModel PartDataModel { get; set; }
        public IPartInstanceDataModel PartInstanceDataModel { get; private set; }
        public IModelInstanceDataModel ModelInstanceDataModel { get; private set; }
        public string ObjectName { get; private set; }
        public string InstanceObjectName { get; private set; }
        public string PartOffsetInstanceName { get; private set; }
        public string CurrentCoordinateProjectionFunctionDecl { get; private set; }
        public string CoordinateProjectionShaderName { get; private set; }
        public string CoordinateTransformShaderName { get; private set; }
        public string ProjectorName { get; private set; }
        public float MeshNormalOffset { get; private set; }
        public bool IsValidPart { get; private set; }

        public void CreateData(
            IPartInstanceDataModel partInstance,
            IInventoryPartDataModel inventoryPart,
            IModelInstanceDataModel modelInstance,
            IMaterialMapData assignedMaterialMapData,
            float meshNormalOffset,
            string groupToJoin,
            ITransactionApi transaction, bool allowInstancing = true)
        {
            // Each call draws a new label colour from the generator.
            labelColorInt = LabelColorUniqueGenerator.NextLabelColor().ToBGRAInt();
            PartDataModel = inventoryPart;
            PartInstanceDataModel = partInstance;
            ModelInstanceDataModel = modelInstance;
            MeshNormalOffset = meshNormalOffset;
            // Every scene name is the part instance name plus a suffix, passed through MakeUnique;
            // for a part named "Wheel" the mesh name starts from "Wheel_object" and the instance
            // name from "Wheel_offsetinstance".
            ObjectName = UniqueNamer.MakeUnique(PartInstanceDataModel.Name + "_object");
            PartOffsetInstanceName = UniqueNamer.MakeUnique(PartInstanceDataModel.Name + "_offsetinstance");
            ProjectorName = UniqueNamer.MakeUnique(PartInstanceDataModel.Name + "_projector");
            CoordinateProjectionShaderName = UniqueNamer.MakeUnique(PartInstanceDataModel.Name + "_projector_function");
            CoordinateTransformShaderName = UniqueNamer.MakeUnique(PartInstanceDataModel.Name + "_projector_function_transform");

            // The part stays invalid until the mesh and offset instance are declared below; any
            // early return leaves it invalid, which turns UpdateVisibility, AssignMaterial,
            // RebuildInstance and RebuildMeshOffset into no-ops.
            IsValidPart = false;
            joinedGroup = groupToJoin;
            currentMaterial = assignedMaterialMapData;

            _allowInstancing = allowInstancing;

            // Without both data models nothing is declared and isInGroup keeps its previous value.
            if (PartInstanceDataModel == null || ModelInstanceDataModel == null)
                return;

            if (PartDataModel != null)
            {
                if (_allowInstancing)
                {
                    // Looks up a mesh already declared for the same inventory part; a non-empty
                    // result makes this part attach to that shared mesh instead of declaring its
                    // own.
                    InstanceObjectName = _documentMapUpdater.FindTriangleMeshForPartInstance(PartDataModel);
                }

                // True when no shared mesh name was found or instancing is off; the part then
                // builds, declares and owns a mesh under ObjectName.
                if (IsNoInstanceInRaytracer)
                {
                    var wholeProjectTriMesh = BuildTriangleMesh();
                    // Null means the asset was missing or conversion failed (BuildTriangleMesh has
                    // already warned the user), so the part stays invalid and is not inserted into
                    // any group.
                    if (wholeProjectTriMesh == null)
                        return;

                    transaction.DeclareTriangleMesh(ObjectName, wholeProjectTriMesh);
                    transaction.ModifyTriangleMeshDisplacability(ObjectName, true);

                    if (_allowInstancing)
                    {
                        // Registers this mesh so later parts with the same inventory part find it
                        // through FindTriangleMeshForPartInstance and attach to it.
                        _documentMapUpdater.CreateEntryInPartToTriangleMeshesDict(PartDataModel, ObjectName);
                    }
                }

                // Runs in its own transaction and targets whichever mesh is attached, shared or
                // owned.
                ApplyMeshApprox();

                IsValidPart = true;
                // The offset instance is declared before its transform, projector and
                // corner-rounding attributes, which all address it by PartOffsetInstanceName.
                var offsetInstance = BuildOffsetInstance();
                transaction.DeclareInstance(PartOffsetInstanceName, offsetInstance);

                var offsetTransform = BuildOffsetTransform();
                transaction.SetInstanceTransform(PartOffsetInstanceName, offsetTransform);


                // The projector is built from the asset's diffuse texture-coordinate mapping.
                var meshAsset = animationAssetAccessor.GetAsset(PartDataModel) as IMeshWrapper;
                AttachProjector(transaction, meshAsset);

                UpdateCornerRounding(transaction);
            }

            // Same four-flag test as UpdateVisibility; isInGroup becomes true for a shown part
            // even when no group is given, and the insert itself also needs a non-null
            // PartDataModel.
            if (PartInstanceDataModel.VisibleResolved && PartInstanceDataModel.Enabled && ModelInstanceDataModel.Active && ModelInstanceDataModel.Enabled)
            {
                isInGroup = true;
                if (joinedGroup != null && PartDataModel != null)
                    transaction.GroupInstanceInsert(joinedGroup, PartOffsetInstanceName);
            }
            else
            {
                isInGroup = false;
            }
        }

        public void AttachProjector(ITransactionApi transaction, IMeshWrapper meshAsset)
        {
            // Both shaders use the diffuse surface channel's coordinate mapping, and the
            // renderer's ProjectorTransforms and UVTextureTransforms details are passed through to
            // the shader builders.
            var channelCoordMapping = meshAsset.TextureCoordinateMappingSet[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel];
            var coorSourceProjectionShader = TextureLookupMapper.BuildCoordinateSourceShader(channelCoordMapping, Transactor.Api.Details.ProjectorTransforms);
            // Keeps the projection shader's generated function declaration available through
            // CurrentCoordinateProjectionFunctionDecl.
            CurrentCoordinateProjectionFunctionDecl = coorSourceProjectionShader.FunctionDecl;
            transaction.DeclareShader(CoordinateProjectionShaderName, coorSourceProjectionShader);

            // The transform shader starts from Matrix23.Identity, so this matrix itself adds no
            // change to the coordinates.
            var coordinateTransformShader = TextureLookupMapper.BuildCoordinateTransformShader(channelCoordMapping, Matrix23.Identity, Transactor.Api.Details.UVTextureTransforms);
            transaction.DeclareShader(CoordinateTransformShaderName, coordinateTransformShader);
            // Both shaders are declared before they are linked; the projection shader feeds the
            // transform shader through the "coordinate" connection.
            transaction.CreateShaderConnection(CoordinateProjectionShaderName, CoordinateTransformShaderName, "coordinate", "");

            // The projector ties the offset instance to the transform shader and is only declared
            // when the renderer reports that meshes support procedural mapping.
            if (Transactor.Api.Details.MeshSupportsProceduralMapping)
                transaction.DeclareProjector(ProjectorName, PartOffsetInstanceName, CoordinateTransformShaderName);
        }

        public void UpdateVisibility(ITransactionApi trans)
        {
            if (!IsValidPart)
                return;

            // Recomputes the same visibility and shadow-catcher attributes as BuildOffsetInstance
            // and patches them onto the existing instance instead of rebuilding it.
            var attribs = new AttributeSet();
            // "visible" is false when either the model or the part is set to show in environment
            // passes only.
            var envPassVisibility = (!ModelInstanceDataModel.ShowInEnvironmentPassesOnly && !PartInstanceDataModel.ShowInEnvironmentPassesOnly);
            // All four flags must hold; for example a visible, enabled part in an inactive model
            // gets disable = true.
            var shouldBeShown = PartInstanceDataModel.VisibleResolved && PartInstanceDataModel.Enabled && ModelInstanceDataModel.Active && ModelInstanceDataModel.Enabled;
            attribs.AssignAttribute("disable", !shouldBeShown);
            attribs.AssignAttribute("visible", envPassVisibility);
            attribs.AssignAttribute("matte", PartInstanceDataModel.IsShadowCatcher);
            attribs.AssignAttribute("matte_shadow_intensity", PartInstanceDataModel.ShadowCatcherIntensity);
            attribs.AssignAttribute("matte_reflectivity", PartInstanceDataModel.ShadowCatcherReflection);
            attribs.AssignAttribute("matte_roughness", PartInstanceDataModel.ShadowCatcherRoughness);
            
            trans.ModifyAttributes(PartOffsetInstanceName, attribs);

            // Group membership changes only on a transition; with no group joined only the flag
            // changes, and JoinGroup later inserts the instance if it is shown.
            if (shouldBeShown != isInGroup)
            {
                if (joinedGroup != null)
                {
                    if (shouldBeShown)
                        trans.GroupInstanceInsert(joinedGroup, PartOffsetInstanceName);
                    else
                        trans.GroupInstanceDelete(joinedGroup, PartOffsetInstanceName);
                }

                isInGroup = shouldBeShown;
            }

        }

        public void UpdateOpacity(ITransactionApi trans)
        {
        }

        public void AddDecal(string decalname)
        {
            // Duplicate names are ignored, so the attribute is only re-sent when the list actually
            // changes.
            if (attachedDecals.Contains(decalname))
                return;

            attachedDecals.Add(decalname);
            UpdateAttachedDecals();
        }

        public void RemoveDecal(string decalname)
        {
            // Removing a name that is not attached does nothing.
            if (!attachedDecals.Contains(decalname))
                return;

            attachedDecals.Remove(decalname);
            UpdateAttachedDecals();
        }

        public void HideDecal(string decalname)
        {
            // Hiding an already hidden decal does nothing; otherwise "disabled_decals" is re-sent.
            if (hiddenDecals.Contains(decalname))
                return;

            hiddenDecals.Add(decalname);
            UpdateDecalVisibility();
        }

        public void ShowDecal(string decalname)
        {
            // Only a decal that is currently hidden can be shown again.
            if (!hiddenDecals.Contains(decalname))
                return;

            hiddenDecals.Remove(decalname);
            UpdateDecalVisibility();
        }

        private void UpdateAttachedDecals()
        {
            // Opens its own transaction via PushTransaction rather than using one from the caller.
            using (var trans = PushTransaction())
            {
                // An empty list removes the "decals" attribute rather than sending an empty array,
                // matching BuildOffsetInstance, which omits it when empty.
                if (attachedDecals.Any())
                {
                    var attribs = new AttributeSet();
                    attribs.AssignAttribute("decals", attachedDecals.ToArray());

                    trans.ModifyAttributes(PartOffsetInstanceName, attribs);
                }
                else
                {
                    trans.DeleteAttribute(PartOffsetInstanceName, "decals");
                }
            }
        }

        private void UpdateDecalVisibility()
        {
            using (var trans = PushTransaction())
            {
                // Same rule as the decal list: an empty list deletes "disabled_decals" instead of
                // sending an empty array.
                if (hiddenDecals.Any())
                {
                    var attribs = new AttributeSet();
                    attribs.AssignAttribute("disabled_decals", hiddenDecals.ToArray());

                    trans.ModifyAttributes(PartOffsetInstanceName, attribs);
                }
                else
                {
                    trans.DeleteAttribute(PartOffsetInstanceName, "disabled_decals");
                }
            }
        }

        public void SetDisplacability(bool displacable, ITransactionApi trans)
        {
        }

        public void AssignMaterial(IMaterialMapData materialData, ITransactionApi transaction)
        {
            // While the part is invalid the call returns before storing the material, so
            // currentMaterial keeps its previous value.
            if (!IsValidPart)
                return;

            currentMaterial = materialData;
            // The whole instance is rebuilt, so the new material reference is sent together with
            // every other current attribute.
            var offsetInstance = BuildOffsetInstance();
            transaction.ModifyInstance(PartOffsetInstanceName, offsetInstance);
        }

        public void RebuildInstance(ITransactionApi trans)
        {
            if (!IsValidPart)
                return;

            // Re-sends the instance description, then the offset transform from MeshOffset.
            var offsetInstance = BuildOffsetInstance();
            trans.ModifyInstance(PartOffsetInstanceName, offsetInstance);
            var offsetTransform = BuildOffsetTransform();
            trans.SetInstanceTransform(PartOffsetInstanceName, offsetTransform);
        }

        public void RebuildMesh(ITransactionApi transaction)
        {
            // The mesh is built even when a shared mesh is attached, because its UVs are sent to
            // that mesh further down.
            var wholeProjectTriMesh = BuildTriangleMesh();
            if (IsNoInstanceInRaytracer)
            {
                if (wholeProjectTriMesh == null)
                    return;

                // An owned mesh is rebuilt by deleting and redeclaring it under the same
                // ObjectName, then marking it displaceable again as CreateData does.
                wholeProjectTriMesh.AssignAttribute("label", labelColorInt);
                transaction.DeleteTriangleMesh(ObjectName);
                transaction.DeclareTriangleMesh(ObjectName, wholeProjectTriMesh);
                transaction.ModifyTriangleMeshDisplacability(ObjectName, true);
            }

            // Approximation and UVs target the owned mesh when there is no shared one, otherwise
            // the shared InstanceObjectName.
            ApplyMeshApprox();
            transaction.ModifyMeshUVs(IsNoInstanceInRaytracer ? ObjectName : InstanceObjectName, wholeProjectTriMesh);

            // Re-sending the instance points it at the mesh name again after the redeclaration
            // above.
            RebuildInstanceMaterial(transaction);
            // The projector is only rebuilt when the asset exists and has mesh data.
            var meshAsset = animationAssetAccessor.GetAsset(PartDataModel) as IMeshWrapper;
            if (meshAsset == null)
                return;

            if (!meshAsset.HasMesh())
                return;

            AttachProjector(transaction, meshAsset);

        }

        public void ApplyMeshApprox()
        {
            // A null MaxMeshEdgeLength leaves the renderer's approximation setting untouched.
            if (PartDataModel.MeshSettings.MaxMeshEdgeLength == null)
                return;

            using (var trans = PushTransaction())
            {

                // The value sent is the reciprocal of the maximum edge length, or 0 for
                // non-positive lengths: 0.5 gives 2, 4 gives 0.25, and 0 or -1 gives 0.
                var meshApprox = (PartDataModel.MeshSettings.MaxMeshEdgeLength <= 0f) ? 0f : (1f / (PartDataModel.MeshSettings.MaxMeshEdgeLength ?? 1f));
                trans.ModifyTriangleMeshApprox(IsNoInstanceInRaytracer ? ObjectName : InstanceObjectName, meshApprox);
            }
        }

        /// <summary>
        /// Resets attachment, label and material. Decals and visibility attributes are re-sent
        /// as well.
        /// </summary>
        public void RebuildInstanceMaterial(ITransactionApi transaction)
        {
            var offsetInstance = BuildOffsetInstance();

            transaction.ModifyInstance(PartOffsetInstanceName, offsetInstance);
        }

        public void JoinGroup(string transformGroupName, ITransactionApi trans)
        {
            // Rejoining the same group is a no-op.
            if (joinedGroup == transformGroupName)
                return;

            // A part not currently shown only records the name; UpdateVisibility inserts the
            // instance into that group once the part becomes shown.
            if (!isInGroup)
            {
                joinedGroup = transformGroupName;
                return;
            }

            // A shown part leaves its old group before entering the new one; a null name on either
            // side means no group.
            if (joinedGroup != null)
            {
                trans.GroupInstanceDelete(joinedGroup, PartOffsetInstanceName);
            }

            joinedGroup = transformGroupName;

            if (joinedGroup != null)
            {
                trans.GroupInstanceInsert(joinedGroup, PartOffsetInstanceName);
            }
        }

        public void RebuildMeshOffset(ITransactionApi trans)
        {
            // Only the transform is re-sent; attributes and mesh stay as they are.
            if (!IsValidPart)
                return;

            var offsetTransform = BuildOffsetTransform();
            trans.SetInstanceTransform(PartOffsetInstanceName, offsetTransform);
        }

        private Common.Interfaces.Raytrace.Data.Instance BuildOffsetInstance()
        {
            // Builds the complete instance description from current state; creation, material
            // changes and rebuilds all send this, so an attribute added here reaches every one of
            // them.
            var offsetInstance = new Daldarix.Common.Interfaces.Raytrace.Data.Instance();
            offsetInstance.AssignAttribute("label", labelColorInt);
            // Attaches the part's own mesh when no shared mesh name was found, otherwise the
            // shared one.
            offsetInstance.Attached = IsNoInstanceInRaytracer ? ObjectName : InstanceObjectName;
            // The material is referenced by name, so currentMaterial must be set before any
            // instance is built.
            offsetInstance.AssignAttribute("material", new Ref { Reference = currentMaterial.MaterialName });

            // Decal attributes are only included when their lists are non-empty.
            if (attachedDecals.Any())
            {
                offsetInstance.AssignAttribute("decals", attachedDecals.ToArray());
            }

            if (hiddenDecals.Any())
            {
                offsetInstance.AssignAttribute("disabled_decals", hiddenDecals.ToArray());
            }

            // Must stay in step with UpdateVisibility, which patches the same six attributes onto
            // an existing instance.
            var envPassVisibility = (!ModelInstanceDataModel.ShowInEnvironmentPassesOnly && !PartInstanceDataModel.ShowInEnvironmentPassesOnly);
            var shouldBeShown = PartInstanceDataModel.VisibleResolved && PartInstanceDataModel.Enabled && ModelInstanceDataModel.Active && ModelInstanceDataModel.Enabled;
            offsetInstance.AssignAttribute("disable", !shouldBeShown);
            offsetInstance.AssignAttribute("visible", envPassVisibility);
            offsetInstance.AssignAttribute("matte", PartInstanceDataModel.IsShadowCatcher);
            offsetInstance.AssignAttribute("matte_shadow_intensity", PartInstanceDataModel.ShadowCatcherIntensity);
            offsetInstance.AssignAttribute("matte_reflectivity", PartInstanceDataModel.ShadowCatcherReflection);
            offsetInstance.AssignAttribute("matte_roughness", PartInstanceDataModel.ShadowCatcherRoughness);

            return offsetInstance;
        }

        public void UpdateCornerRounding(ITransactionApi trans)
        {
            // Corner rounding is only sent when the renderer reports that shapes handle rounded
            // corners.
            if (!Transactor.Api.Details.RoundedCornersHandledByShape)
                return;

            var attribs = new AttributeSet();
            // The radius is the part's CornerRounding scaled by the renderer's CornerRadiusFactor;
            // for example rounding 2 with factor 0.5 gives 1.
            attribs.AssignAttribute("roundcornerradius", PartInstanceDataModel.CornerRounding * Transactor.Api.Details.CornerRadiusFactor);
            trans.ModifyAttributes(PartOffsetInstanceName, attribs);
        }

        private Daldarix.Common.Interfaces.Raytrace.Data.InstanceTransform BuildOffsetTransform()
        {
            var offsetTransform = new Daldarix.Common.Interfaces.Raytrace.Data.InstanceTransform();
            // The transform is the part instance's MeshOffset unchanged.
            offsetTransform.Transform = PartInstanceDataModel.MeshOffset;

            return offsetTransform;
        }

        private TriangleMesh BuildTriangleMesh()
        {
            // Returns null both for a missing asset and for a failed conversion; callers treat
            // null as no mesh to declare.
            var meshAsset = animationAssetAccessor.GetAsset(PartDataModel) as IMeshWrapper;
            if (meshAsset == null)
                return null;

            // The part's mesh settings are applied to the asset before conversion.
            meshAsset.ApplyMeshSettings(PartDataModel.MeshSettings);

            try
            {
                // Raises the bounding-box volume to the power 0.33, close to a cube root, as a
                // size measure; a volume of 8 gives about 1.986.
                var meshBBVol = (float)Math.Pow(Math.Abs(meshAsset.BoundingBox.GetVolume()), 0.33f);

                // The normal offset is scaled by that size, so MeshNormalOffset 0.01 on a volume
                // of 8 becomes about 0.0199.
                var wholeProjectTriMesh = MeshConverter.Convert(meshAsset, MeshNormalOffset * meshBBVol, Transactor.Api, currentMaterial);
                wholeProjectTriMesh.AssignAttribute("label", labelColorInt);
                // When the asset forces symmetry, the converted mesh is made symmetric about
                // ForcedSymmetricPlane.
                if (meshAsset.ForceSymmetry)
                    MeshConverter.ApplySymmetry(wholeProjectTriMesh, meshAsset.ForcedSymmetricPlane);
                return wholeProjectTriMesh;
            }
            catch (Exception)
            {
                // Any exception during conversion is reported as a user warning naming the part,
                // and the part gets no mesh.
                userWarnings.AddWarning(string.Format(RenderingOptionsResource.PartMapData_Cound_not_load_mesh_data_UserWarningCategory, PartDataModel.Name), RenderingOptionsResource.PartMapData_The_project_mesh_data_is_most_likely_corrupted_UserWarningText);
                return null;
            }
        }

        private TriangleMesh BuildMeshUVsOnly()
        {
            var meshAsset = animationAssetAccessor.GetAsset(PartDataModel) as IMeshWrapper;
            if (meshAsset == null)
                return null;
            if (!meshAsset.HasMesh())
                return null;

            var tri = new TriangleMesh();
            if (meshAsset.TextureCoordinateMappingSet.HasChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel))
            {
                var texChannelInfo = meshAsset.TextureCoordinateMappingSet[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel];
                meshAsset.BuildTextureCoordinates(texChannelInfo, null, false);
                tri.UVs = meshAsset.Mesh.TextureCoordinates[0].Tex2;
            }

            if (meshAsset.Mesh.TextureCoordinates.NumberOfChannels > 0)
                tri.UVs = meshAsset.Mesh.TextureCoordinates[0].Tex2;

            return tri;
        }

        public override void Destroy(ITransactionApi trans)
        {
            // Leaves the joined group first, whatever isInGroup says, then forgets the group name.
            if (joinedGroup != null)
                trans.GroupInstanceDelete(joinedGroup, PartOffsetInstanceName);

            joinedGroup = null;

            // For a valid part, material and decals are removed and the instance is replaced by an
            // empty one, dropping its mesh attachment before any mesh is deleted.
            var offsetInstance = new Common.Interfaces.Raytrace.Data.Instance();
            if (IsValidPart)
            {
                trans.DeleteAttribute(PartOffsetInstanceName, "material");
                trans.DeleteAttribute(PartOffsetInstanceName, "decals");
                trans.ModifyInstance(PartOffsetInstanceName, offsetInstance);

                bool deletedUniqueTriMesh = false;
                // With instancing on, the mesh is deleted only if the updater lists no mesh for
                // this inventory part; a listed mesh may still be attached to other parts'
                // instances and stays. With instancing off, the owned ObjectName mesh is deleted.
                if (string.IsNullOrWhiteSpace(_documentMapUpdater.FindTriangleMeshForPartInstance(PartDataModel)) && _allowInstancing)
                {
                    trans.DeleteTriangleMesh(IsNoInstanceInRaytracer ? ObjectName : InstanceObjectName);
                    deletedUniqueTriMesh = true;
                }
                else if (!_allowInstancing)
                {
                    trans.DeleteTriangleMesh(ObjectName);
                    deletedUniqueTriMesh = true;
                }

                // The offset instance itself is removed, and ObjectName as well when a mesh was
                // deleted above.
                trans.Delete(PartOffsetInstanceName);

                if (deletedUniqueTriMesh)
                    trans.Delete(ObjectName);
            }

            if (isInGroup && joinedGroup != null)
            {
                trans.GroupInstanceDelete(joinedGroup, PartOffsetInstanceName);
            }

            // Resets membership so the object counts as outside every group.
            isInGroup = false;
        }

        /// <summary>
        /// True when this part has no shared mesh name and therefore uses its own mesh declared
        /// under ObjectName.
        /// </summary>
        private bool IsNoInstanceInRaytracer => string.IsNullOrWhiteSpace(InstanceObjectName);
    }
}
