/*
 * Maps one part instance into the renderer scene through ITransactionApi calls. CreateData
 * reserves unique names, then finds or builds a triangle mesh. It declares an offset instance with
 * its transform and a texture projector, and inserts the instance into a group when the part is
 * visible. Later calls (visibility, material, decals, group, rebuilds) rewrite the offset instance
 * by the names stored at creation, so CreateData must run first. State shared across these calls
 * is the current material, the joined group and whether the instance counts as in it, the attached
 * and hidden decal lists, and IsValidPart, which gates most updates. When instancing is allowed,
 * one triangle mesh is shared per inventory part through the document map updater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Asset;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class PartMapData : ANodeMapData, IPartMapData
    {

        private readonly IAnimationAssetAccessor animationAssetAccessor;
        private readonly IUserWarnings userWarnings;
        private readonly DelayedBatchOperator delayedBatchOperator;
        private readonly IDocumentMapUpdater _documentMapUpdater;
        /// <summary>
        /// Drawn once per CreateData and written as the "label" attribute on the built mesh and on
        /// every instance BuildOffsetInstance produces, so the part keeps one label across
        /// rebuilds.
        /// </summary>
        private int labelColorInt;

        /// <summary>
        /// Its MaterialName becomes the instance's "material" reference, and it is also handed to
        /// MeshConverter. It must be non-null whenever an instance or mesh is built.
        /// </summary>
        private IMaterialMapData currentMaterial;
        /// <summary>
        /// Group the offset instance belongs to, or should belong to once visible; null means no
        /// group. The name is kept while the part is hidden, so UpdateVisibility can reinsert the
        /// instance later.
        /// </summary>
        private string joinedGroup;
        /// <summary>
        /// Records the last visibility verdict (part resolved-visible and enabled, model active and
        /// enabled). The instance is actually in joinedGroup only when this is true and joinedGroup
        /// is non-null. UpdateVisibility and JoinGroup compare against it so that inserts and
        /// deletes are not repeated.
        /// </summary>
        private bool isInGroup;

        //hold the name of the decals which are assigned to that part instance.
        private readonly List<string> attachedDecals = new List<string>();
        //hold the name of the decals which are hidden for that part instance.
        private readonly List<string> hiddenDecals = new List<string>();

        /// <summary>
        /// When true, parts sharing an inventory part reuse one triangle mesh registered with the
        /// document map updater instead of each declaring their own.
        /// </summary>
        private bool _allowInstancing = true;

        public PartMapData(ITransactor transactor, IUniqueNamer uniqueNamer, IUserWarnings userWarnings, IAnimationAssetAccessor animationAssetAccessor, DelayedBatchOperator delayedBatchOperator, IDocumentMapUpdater documentMapUpdater) : base(transactor, uniqueNamer)
        {
            this.userWarnings = userWarnings;
            this.animationAssetAccessor = animationAssetAccessor;
            this.delayedBatchOperator = delayedBatchOperator;
           _documentMapUpdater = documentMapUpdater;
        }

        #region Accessible Properties

        public IInventoryPartDataModel PartDataModel { get; set; }

        public IPartInstanceDataModel PartInstanceDataModel { get; private set; }

        public IModelInstanceDataModel ModelInstanceDataModel { get; private set; }

        public string ObjectName { get; private set; }

        /// <summary>
        /// Name of an existing mesh reused for this inventory part. It is null or blank when this
        /// part declared its own mesh under ObjectName, and every lookup of the attached mesh picks
        /// this name if set, else ObjectName.
        /// </summary>
        public string InstanceObjectName { get; private set; }

        public string PartOffsetInstanceName { get; private set; }

        //Name of the current shader use for projecting the texture
        public string CurrentCoordinateProjectionFunctionDecl { get; private set; }

        public string CoordinateProjectionShaderName { get; private set; }

        public string CoordinateTransformShaderName { get; private set; }

        public string ProjectorName { get; private set; }

        // to push out material from mesh
        public float MeshNormalOffset { get; private set; }

        // true if a valid mesh could be found or built for the part.
        public bool IsValidPart { get; private set; }

        #endregion //Accessible Properties

        #region Public Methods

        /// <summary>
        /// Must run before the other members, since it sets the models, names and flags they read.
        /// Names are passed through UniqueNamer from the part instance name, e.g. "Wheel" yields
        /// bases "Wheel_object", "Wheel_offsetinstance" and "Wheel_projector". These are reserved
        /// even if the part ends up invalid.
        /// </summary>
        public void CreateData(IPartInstanceDataModel partInstance, IInventoryPartDataModel inventoryPart, IModelInstanceDataModel modelInstance, IMaterialMapData assignedMaterialMapData, float meshNormalOffset, string groupToJoin, ITransactionApi transaction, bool allowInstancing = true)
        {
            labelColorInt = LabelColorUniqueGenerator.NextLabelColor().ToInt();

            PartDataModel = inventoryPart;
            PartInstanceDataModel = partInstance;
            ModelInstanceDataModel = modelInstance;
            MeshNormalOffset = meshNormalOffset;

            ObjectName = UniqueNamer.MakeUnique(PartInstanceDataModel.Name + "_object");
            PartOffsetInstanceName = UniqueNamer.MakeUnique(PartInstanceDataModel.Name + "_offsetinstance");

            ProjectorName = UniqueNamer.MakeUnique(PartInstanceDataModel.Name + "_projector");
            CoordinateProjectionShaderName = UniqueNamer.MakeUnique(PartInstanceDataModel.Name + "_projector_function");
            CoordinateTransformShaderName = UniqueNamer.MakeUnique(PartInstanceDataModel.Name + "_projector_function_transform");

            // Reset before the early returns so a failed creation leaves the part invalid, and the
            // IsValidPart-guarded updates then do nothing.
            IsValidPart = false;

            joinedGroup = groupToJoin;
            currentMaterial = assignedMaterialMapData;
            _allowInstancing = allowInstancing;

            // Drop out if no part
            if (PartInstanceDataModel == null || ModelInstanceDataModel == null)
                return;

            // Without an inventory part no mesh, instance or projector is declared and IsValidPart
            // stays false. The visibility block below still runs but skips the group insert.
            if (PartDataModel != null)
            {
                //Check if it's using instancing, and if there's another triangle mesh for that part.
                if (_allowInstancing)
                    InstanceObjectName = _documentMapUpdater.FindTriangleMeshForPartInstance(PartDataModel);

                // Empty when instancing is off or no mesh is registered yet for this inventory
                // part; this part then builds, declares and (with instancing) registers its own
                // mesh under ObjectName.
                if (string.IsNullOrWhiteSpace(InstanceObjectName))
                {
                    TriangleMesh triObject = BuildTriangleMesh();

                    // Null means the asset was missing or conversion failed; the part stays
                    // invalid and nothing further is declared.
                    if (triObject == null)
                        return;

                    transaction.DeclareTriangleMesh(ObjectName, triObject);
                    transaction.ModifyTriangleMeshDisplacability(ObjectName, true);


                    //Register the part and its triangle mesh when instancing is allowed.
                    if(_allowInstancing)
                        _documentMapUpdater.CreateEntryInPartToTriangleMeshesDict(PartDataModel, ObjectName);
                }

               
                // Reached with either a reused or a newly declared mesh; the offset instance
                // declared next attaches to whichever name applies.
                IsValidPart = true;
                
                Instance triInstance = BuildOffsetInstance();

                // The instance is declared before its transform and projector, since both refer to
                // it by PartOffsetInstanceName.
                transaction.DeclareInstance(PartOffsetInstanceName, triInstance);

                InstanceTransform instTransform = BuildOffsetTransform();

                transaction.SetInstanceTransform(PartOffsetInstanceName, instTransform);

                // The asset whose diffuse UV mapping drives the projector attached to the offset
                // instance.
                IMeshWrapper meshAsset = (IMeshWrapper)animationAssetAccessor.GetAsset(PartDataModel);

                AttachProjector(transaction, meshAsset);
            }

            // This four-part visibility test is repeated in UpdateVisibility and
            // BuildOffsetInstance; the three copies must agree or group membership and attributes
            // drift apart.
            if (PartInstanceDataModel.VisibleResolved && PartInstanceDataModel.Enabled && ModelInstanceDataModel.Active && ModelInstanceDataModel.Enabled)
            {
                // Set even when there is no group or no instance, so it stores the visibility
                // verdict rather than confirmed membership.
                isInGroup = true;
                if (joinedGroup != null && PartDataModel != null)
                {
                    transaction.GroupInstanceInsert(joinedGroup, PartOffsetInstanceName);
                }
            }
            else
            {
                isInGroup = false;
            }
        }

        /// <summary>
        /// Utility method for Attaching a projector to an instance
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="meshAsset"></param>
        public void AttachProjector(ITransactionApi transaction, IMeshWrapper meshAsset)
        {
            // The diffuse channel's mapping yields a coordinate source shader. Its output feeds a
            // transform shader with an identity UV matrix, and the projector on the offset
            // instance uses that transform shader. The offset instance must already be declared;
            // RebuildMesh calls this again under the same names.
            TextureCoordinateMapping usedMapping = meshAsset.TextureCoordinateMappingSet[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel];

            Function coordinateShader = TextureLookupMapper.BuildCoordinateSourceShader(usedMapping);
            // Kept so callers can read the declaration of the projection function currently in
            // use.
            CurrentCoordinateProjectionFunctionDecl = coordinateShader.FunctionDecl;

            transaction.DeclareShader(CoordinateProjectionShaderName, coordinateShader);

            // Model UV Offset
            Function transformShader = TextureLookupMapper.BuildCoordinateTransformShader(usedMapping, Matrix23.Identity);

            transaction.DeclareShader(CoordinateTransformShaderName, transformShader);

            // Wires the projection shader's output into the transform shader's "coordinate"
            // parameter, so both must be declared before this call.
            transaction.CreateShaderConnection(CoordinateProjectionShaderName, CoordinateTransformShaderName, "coordinate", "");

            transaction.DeclareProjector(ProjectorName, PartOffsetInstanceName, CoordinateTransformShaderName);
        }

        /// <summary>
        /// Rewrites "disable" and "visible" and then syncs group membership. Example: a hidden part
        /// gets disable=true, and if isInGroup was true with a group set, it is deleted from that
        /// group and isInGroup becomes false. A part shown in environment passes only stays enabled
        /// but gets visible=false.
        /// </summary>
        public void UpdateVisibility(ITransactionApi neuray)
        {
            if (!IsValidPart)
                return;

            AttributeSet attrib = new AttributeSet();

            // When the part is being locked or "hidden", we want to keep the instance visible, but only for the environment passes, so that it casts shadows and participates in the ambient occlusion, but it's not visible by the eye
            bool visibleToPrimaryRayTypes = PartInstanceDataModel.ShowInEnvironmentPassesOnly == false && ModelInstanceDataModel.ShowInEnvironmentPassesOnly == false;
            attrib.AssignAttribute("disable", !(PartInstanceDataModel.VisibleResolved && PartInstanceDataModel.Enabled && ModelInstanceDataModel.Active && ModelInstanceDataModel.Enabled));
            attrib.AssignAttribute("visible", visibleToPrimaryRayTypes);

            neuray.ModifyAttributes(PartOffsetInstanceName, attrib);

            bool shouldBeInGroup = PartInstanceDataModel.VisibleResolved && PartInstanceDataModel.Enabled && ModelInstanceDataModel.Active && ModelInstanceDataModel.Enabled;
            // Acts only on a change, so repeated calls never insert or delete twice.
            if (shouldBeInGroup != isInGroup)
            {
                if (joinedGroup != null)
                {
                    if (shouldBeInGroup)
                        neuray.GroupInstanceInsert(joinedGroup, PartOffsetInstanceName);
                    else
                        neuray.GroupInstanceDelete(joinedGroup, PartOffsetInstanceName);
                }

                // Updated even without a group, so a later JoinGroup knows whether to insert
                // immediately.
                isInGroup = shouldBeInGroup;
            }

        }

        public void UpdateOpacity(ITransactionApi trans)
        {
            // Unused; instance only changes upon material reassignment.
            return;
        }

        /// <summary>
        /// Duplicate names are ignored, so each decal appears once. Every real change pushes its
        /// own transaction rather than joining a caller's.
        /// </summary>
        public void AddDecal(string decalname)
        {
            if (attachedDecals.Contains(decalname))
                return;

            attachedDecals.Add(decalname);
            UpdateAttachedDecals();
        }


        /// <summary>
        /// Unknown names are ignored; removing the last one deletes the "decals" attribute
        /// entirely.
        /// </summary>
        public void RemoveDecal(string decalname)
        {
            if (!attachedDecals.Contains(decalname))
                return;

            attachedDecals.Remove(decalname);
            UpdateAttachedDecals();
        }

        /// <summary>
        /// The hidden list is kept apart from the attached list and is not checked against it, so a
        /// name can be hidden without being attached.
        /// </summary>
        public void HideDecal(string decalname)
        {
            if (hiddenDecals.Contains(decalname))
                return;

            hiddenDecals.Add(decalname);
            UpdateDecalVisibility();
        }

        public void ShowDecal(string decalname)
        {
            if (!hiddenDecals.Contains(decalname))
                return;

            hiddenDecals.Remove(decalname);
            UpdateDecalVisibility();
        }

        /// <summary>
        /// An empty list deletes the attribute instead of writing an empty array.
        /// BuildOffsetInstance reads the same list, so rebuilt instances keep the decals.
        /// </summary>
        private void UpdateAttachedDecals()
        {
            using (ITransactionApi neuray = PushTransaction())
            {
                if (attachedDecals.Any())
                {
                    AttributeSet attributes = new AttributeSet();
                    attributes.AssignAttribute("decals", attachedDecals.ToArray());
                    neuray.ModifyAttributes(PartOffsetInstanceName, attributes);
                }
                else
                {
                    neuray.DeleteAttribute(PartOffsetInstanceName, "decals");
                }
            }
        }

        /// <summary>
        /// Same pattern as UpdateAttachedDecals, writing "disabled_decals" from the hidden list.
        /// </summary>
        private void UpdateDecalVisibility()
        {
            using (ITransactionApi neuray = PushTransaction())
            {
                if (hiddenDecals.Any())
                {
                    AttributeSet attributes = new AttributeSet();
                    attributes.AssignAttribute("disabled_decals", hiddenDecals.ToArray());
                    neuray.ModifyAttributes(PartOffsetInstanceName, attributes);
                }
                else
                {
                    neuray.DeleteAttribute(PartOffsetInstanceName, "disabled_decals");
                }
            }
        }

        public void SetDisplacability(bool displacable, ITransactionApi trans)
        {
            return;
        }

        /// <summary>
        /// The material lives on the instance, so the whole instance is rebuilt; label, decals and
        /// visibility are rewritten from current state along with it.
        /// </summary>
        public void AssignMaterial(IMaterialMapData materialData, ITransactionApi transaction)
        {
            if (!IsValidPart)
                return;

            currentMaterial = materialData;
            Instance triInstance = BuildOffsetInstance();

            transaction.ModifyInstance(PartOffsetInstanceName, triInstance);
        }

        /// <summary>
        /// Reapplies the full instance description and the mesh offset transform, leaving mesh and
        /// projector untouched.
        /// </summary>
        public void RebuildInstance(ITransactionApi neuray)
        {
            if (IsValidPart)
            {
                Instance triInstance = BuildOffsetInstance();

                neuray.ModifyInstance(PartOffsetInstanceName, triInstance);

                InstanceTransform instTransform = BuildOffsetTransform();

                neuray.SetInstanceTransform(PartOffsetInstanceName, instTransform);
            }
        }

        /// <summary>
        /// Gated by BuildTriangleMesh returning null rather than by IsValidPart. It writes the
        /// rebuilt mesh data to the reused name if set, else to ObjectName, rebuilds the instance,
        /// and re-attaches the projector only when the asset still holds a mesh.
        /// </summary>
        public void RebuildMesh(ITransactionApi transaction)
        {
            TriangleMesh triObject = BuildTriangleMesh();

            if (triObject == null)
                return;

            triObject.AssignAttribute<int>("label", labelColorInt);

            transaction.ModifyMeshUVs(string.IsNullOrWhiteSpace(InstanceObjectName) ? ObjectName : InstanceObjectName, triObject);

            RebuildInstanceMaterial(transaction);

            IMeshWrapper meshAsset = (IMeshWrapper)animationAssetAccessor.GetAsset(PartDataModel);
            if (meshAsset == null)
                return;

            if (!meshAsset.HasMesh())
                return;

            AttachProjector(transaction, meshAsset);
        }

        //Rebuild the material of that part
        public void RebuildInstanceMaterial(ITransactionApi transaction)
        {
            // Sets label, mesh and material together with the decal and visibility attributes.
            Instance instance = BuildOffsetInstance();

            transaction.ModifyInstance(PartOffsetInstanceName, instance);
        }

        /// <summary>
        /// Same name does nothing. If the part is currently out of its group, only the name is
        /// stored and UpdateVisibility inserts it later. Otherwise the instance moves, e.g. from
        /// "A" to "B" it is deleted from A and inserted into B, and a null name leaves it in no
        /// group.
        /// </summary>
        public void JoinGroup(string transformGroupName, ITransactionApi trans)
        {
            if (joinedGroup == transformGroupName)
                return;

            if (!isInGroup)
            {
                joinedGroup = transformGroupName;
                return;
            }

            if (joinedGroup != null)
                trans.GroupInstanceDelete(joinedGroup, PartOffsetInstanceName);

            joinedGroup = transformGroupName;

            if (joinedGroup != null)
                trans.GroupInstanceInsert(joinedGroup, PartOffsetInstanceName);
        }

        /// <summary>
        /// Changes only the transform, taken from the part instance's current MeshOffset.
        /// </summary>
        public void RebuildMeshOffset(ITransactionApi neuray)
        {
            if (!IsValidPart)
                return;

            InstanceTransform newInstTransform = BuildOffsetTransform();

            neuray.SetInstanceTransform(PartOffsetInstanceName, newInstTransform);
        }

        #endregion 

        /// <summary>
        /// Full instance description from current state, used by CreateData and every rebuild, so
        /// any attribute set here is reapplied each time the instance is modified.
        /// </summary>
        private Instance BuildOffsetInstance()
        {
            Instance triInstance = new Instance();
            triInstance.AssignAttribute<int>("label", labelColorInt);
            // Attaches the reused mesh if one was found, otherwise this part's own mesh.
            triInstance.Attached = string.IsNullOrWhiteSpace(InstanceObjectName) ? ObjectName : InstanceObjectName;
            triInstance.AssignAttribute<Ref>("material",
                    new Ref()
                    {
                        Reference = currentMaterial.MaterialName
                    });

            // Empty lists leave the attribute out rather than writing an empty array.
            if (attachedDecals.Any())
                triInstance.AssignAttribute<string[]>("decals", attachedDecals.ToArray());

            if (hiddenDecals.Any())
                triInstance.AssignAttribute<string[]>("disabled_decals", hiddenDecals.ToArray());

            // When the part is being locked or "hidden", we want to keep the instance visible, but only for the environment passes, so that it casts shadows and participates in the ambient occlusion, but it's not visible by the eye
            bool visibleToPrimaryRayTypes = PartInstanceDataModel.ShowInEnvironmentPassesOnly == false && ModelInstanceDataModel.ShowInEnvironmentPassesOnly == false;
            triInstance.AssignAttribute("disable", !(PartInstanceDataModel.VisibleResolved && PartInstanceDataModel.Enabled && ModelInstanceDataModel.Active && ModelInstanceDataModel.Enabled));
            triInstance.AssignAttribute("visible", visibleToPrimaryRayTypes);

            return triInstance;
        }

        private InstanceTransform BuildOffsetTransform()
        {
            // The part instance's MeshOffset becomes the offset instance's transform as is.
            return new InstanceTransform() { Transform = PartInstanceDataModel.MeshOffset };
        }

        /// <summary>
        /// Returns null when the asset is missing or not a mesh wrapper, or when sizing or
        /// conversion throws. In that last case a user warning naming the part is added first.
        /// </summary>
        private TriangleMesh BuildTriangleMesh()
        {
            IMeshWrapper meshAsset = animationAssetAccessor.GetAsset(PartDataModel) as IMeshWrapper;

            if (meshAsset == null)
                return null;

            // Part mesh settings are applied to the asset before it is measured and converted.
            meshAsset.ApplyMeshSettings(PartDataModel.MeshSettings);

            try
            {
                // The cube root of the absolute bounding-box volume gives a linear size, so the
                // normal offset scales with the part. Example: volume 8 gives 8^0.33 ≈ 1.99, so
                // MeshNormalOffset 0.01 becomes about 0.0199.
                float objSize = (float)Math.Pow(Math.Abs(meshAsset.BoundingBox.GetVolume()), 0.33f);
                TriangleMesh triObject = MeshConverter.Convert(meshAsset, MeshNormalOffset * objSize, Transactor.Api, currentMaterial);
                triObject.AssignAttribute<int>("label", labelColorInt);

                // Symmetry is applied to the converted mesh, after the label is set.
                if(meshAsset.ForceSymmetry)
                    MeshConverter.ApplySymmetry(triObject, meshAsset.ForcedSymmetricPlane);

                return triObject;
            }
            catch(Exception)
            {
                // Any exception from the try block ends here; the part gets a warning and a null
                // mesh, which leaves it invalid during CreateData.
                string userWarningText = string.Format(RenderingOptionsResource.PartMapData_Cound_not_load_mesh_data_UserWarningCategory, PartDataModel.Name);
                userWarnings.AddWarning(userWarningText, RenderingOptionsResource.PartMapData_The_project_mesh_data_is_most_likely_corrupted_UserWarningText);


                return null;
            }
        }

        /// <summary>
        /// Produces a mesh carrying only UVs. If the diffuse channel has data, the asset first
        /// builds texture coordinates from that mapping. Then, whenever any channel exists, UVs
        /// come from channel 0; a mesh without channels yields an empty TriangleMesh.
        /// </summary>
        private TriangleMesh BuildMeshUVsOnly()
        {
            IMeshWrapper meshAsset = (IMeshWrapper)animationAssetAccessor.GetAsset(PartDataModel);

            if (meshAsset == null)
                return null;

            if (!meshAsset.HasMesh())
                return null;

            TriangleMesh triObject = new TriangleMesh();
            
            if(meshAsset.TextureCoordinateMappingSet.HasChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel) )
            {
                TextureCoordinateMapping texCoord = meshAsset.TextureCoordinateMappingSet[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel];

                meshAsset.BuildTextureCoordinates(texCoord, null, false);

                triObject.UVs = meshAsset.Mesh.TextureCoordinates[0].Tex2;
            }

            if(meshAsset.Mesh.TextureCoordinates.NumberOfChannels > 0)
            {
                triObject.UVs = meshAsset.Mesh.TextureCoordinates[0].Tex2;
            }


            return triObject;
        }

        /// <summary>
        /// Leaves the group first and clears joinedGroup. For a valid part, it then empties the
        /// instance and deletes its material and decals attributes before deleting the mesh and the
        /// instance objects.
        /// </summary>
        public override void Destroy(ITransactionApi neuray)
        {
            if(joinedGroup != null)
                neuray.GroupInstanceDelete(joinedGroup, PartOffsetInstanceName);

            joinedGroup = null;
            Instance instance = new Instance();

            if (IsValidPart)
            {
                neuray.ModifyInstance(PartOffsetInstanceName, instance);
                neuray.DeleteAttribute(PartOffsetInstanceName, "material");
                neuray.DeleteAttribute(PartOffsetInstanceName, "decals");
                // With instancing on and no mesh registered for the inventory part, the attached
                // name (reused or own) is deleted; otherwise only ObjectName is.
                if (string.IsNullOrWhiteSpace(_documentMapUpdater.FindTriangleMeshForPartInstance(PartDataModel)) && _allowInstancing)
                    neuray.DeleteTriangleMesh(string.IsNullOrWhiteSpace(InstanceObjectName) ? ObjectName : InstanceObjectName);
                else
                    neuray.DeleteTriangleMesh(ObjectName);

                neuray.Delete(PartOffsetInstanceName);
                neuray.Delete(ObjectName);
            }

            if (isInGroup && joinedGroup != null)
                neuray.GroupInstanceDelete(joinedGroup, PartOffsetInstanceName);

            // Reset so the group state reads as out of any group after destruction.
            isInGroup = false;
        }
    }
}
