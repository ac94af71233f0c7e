/*
 * Projects a decal onto the mesh of one part instance and keeps the resulting triangle mesh and
 * its instance declared through transactions. CreateData must run first: it stores the data models
 * the other methods read and, only when the projected mesh has faces, declares the object, an
 * instance with material, disable and visible attributes, its transform and optional group
 * membership. Later calls rebuild the instance attributes, regenerate the mesh under a fresh
 * unique object name, reset the transform, change group or toggle visibility. The meshCreated and
 * instanceCreated flags record what has been declared so each step touches only existing items,
 * and isDestroyed, set by Destroy, makes the four update methods return at once.
 */
using System;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class DecalPartMapData : ANodeMapData, IDecalPartMapData
    {
        /// <summary>
        /// Source of the part's mesh wrapper, looked up by the part's InventoryPart in GetPartMesh.
        /// </summary>
        private readonly IAnimationAssetAccessor animationAssetAccessor;
        private readonly MotionBlurDerivator motionBlurDerivator;
        /// <summary>
        /// Its MaterialName becomes the instance's "material" reference each time the instance is
        /// built or rebuilt.
        /// </summary>
        private IDecalMaterialMapData decalMaterialMapData;
        private bool isDestroyed = false;
        /// <summary>
        /// True only while a triangle mesh under the current ObjectName is declared;
        /// UpdateDecalLocation deletes it and clears this before declaring a new one, and Destroy
        /// reads it to decide whether to delete ObjectName.
        /// </summary>
        private bool meshCreated = false;
        /// <summary>
        /// True once InstanceName has been declared; RebuildInstance, UpdatePartLocation and
        /// UpdateVisibility do nothing while it is false.
        /// </summary>
        private bool instanceCreated = false;
        /// <summary>
        /// Group the instance belongs to, or null; it can be set while no instance exists, and
        /// insertion then happens when UpdateDecalLocation first declares the instance.
        /// </summary>
        private String joinedGroup = null;

        public IDecalDataModel DecalDataModel { get; private set; }
        public IPartInstanceDataModel PartDataModel { get; private set; }
        /// <summary>
        /// ObjectName gets a new unique value on every UpdateDecalLocation, while InstanceName
        /// stays fixed after CreateData.
        /// </summary>
        public string ObjectName { get; private set; }
        public string InstanceName { get; private set; }

        public DecalPartMapData(ITransactor transactor, 
                                IUniqueNamer uniqueNamer, 
                                IAnimationAssetAccessor animationAssetAccessor,
                                MotionBlurDerivator motionBlurDerivator)
            : base(transactor, uniqueNamer)
        {
            this.animationAssetAccessor = animationAssetAccessor;
            this.motionBlurDerivator = motionBlurDerivator;
        }

        /// <summary>
        /// Runs on the caller's transaction rather than pushing its own. Names are built from decal
        /// and part names, e.g. decal "Logo" on part "Door" passes "Logo_Door_object" and
        /// "Logo_Door_instance" to MakeUnique.
        /// </summary>
        public void CreateData(IDecalDataModel decal, IPartInstanceDataModel partInstanceDataModel, IDecalMaterialMapData decalMaterialMapData, string groupToJoin, ITransactionApi transactionApi)
        {
            DecalDataModel = decal;
            PartDataModel = partInstanceDataModel;
            this.decalMaterialMapData = decalMaterialMapData;
            joinedGroup = groupToJoin;

            ObjectName = UniqueNamer.MakeUnique(decal.Name + "_" + partInstanceDataModel.Name + "_object");
            InstanceName = UniqueNamer.MakeUnique(decal.Name + "_" + partInstanceDataModel.Name + "_instance");

            TriangleMesh triangleMesh = ConstructDecalMeshData();
            // An empty projection (no mesh wrapper, or nothing left after trimming) declares
            // nothing and leaves both flags false, but the names and joinedGroup are kept so
            // UpdateDecalLocation can declare later.
            if(triangleMesh != null &&
                triangleMesh.Faces != null &&
                triangleMesh.Faces.Count > 0)
            {
                transactionApi.DeclareTriangleMesh(ObjectName, triangleMesh);
                meshCreated = true;
                
                Instance instance = new Instance();
                instance.Attached = ObjectName;

                var materialRef = new Ref() { Reference = decalMaterialMapData.MaterialName };
                instance.AssignAttribute("material", materialRef);

                // Visible is false when either the model or the part instance is marked as shown
                // in environment passes only.
                bool visible = !PartDataModel.Model.ShowInEnvironmentPassesOnly && !PartDataModel.ShowInEnvironmentPassesOnly;

                // Disable is true if any one of the six part, model or decal flags is off; the
                // same formulas recur in RebuildInstance, UpdateDecalLocation and
                // UpdateVisibility, so a change must be made in all four places.
                bool disable = !PartDataModel.VisibleResolved ||
                               !PartDataModel.Enabled ||
                               !PartDataModel.Model.Active ||
                               !PartDataModel.Model.Enabled ||
                               !DecalDataModel.Active ||
                               !DecalDataModel.Enabled;

                instance.AssignAttribute("disable", disable);
                instance.AssignAttribute("visible", visible);

                transactionApi.DeclareInstance(InstanceName, instance);
                InstanceTransform instanceTransform = new InstanceTransform();
                // The mesh is already in the part's local space, so the instance only gets the
                // decal part's MeshOffset, or identity when the decal has no Part.
                if (null != DecalDataModel.Part)
                    instanceTransform.Transform = DecalDataModel.Part.MeshOffset;
                else
                    instanceTransform.Transform = Matrix34.Identity;
                transactionApi.SetInstanceTransform(InstanceName, instanceTransform);
                instanceCreated = true;

                if (joinedGroup != null)
                {
                    transactionApi.GroupInstanceInsert(joinedGroup, InstanceName);
                }
            }
            else
            {
                meshCreated = false;
                instanceCreated = false;
            }
        }

        /// <summary>
        /// Replaces the whole instance with fresh attachment, material, disable and visible values
        /// in its own pushed transaction; geometry and transform are left as they are.
        /// </summary>
        public void RebuildInstance()
        {
            if (isDestroyed) return;

            if (instanceCreated)
            {
                using (var trans = PushTransaction())
                {
                    Instance instance = new Instance();
                    instance.Attached = ObjectName;

                    var materialRef = new Ref() { Reference = decalMaterialMapData.MaterialName };
                    instance.AssignAttribute("material", materialRef);

                    bool visible = !PartDataModel.Model.ShowInEnvironmentPassesOnly && !PartDataModel.ShowInEnvironmentPassesOnly;

                    bool disable = !PartDataModel.VisibleResolved ||
                                   !PartDataModel.Enabled ||
                                   !PartDataModel.Model.Active ||
                                   !PartDataModel.Model.Enabled ||
                                   !DecalDataModel.Active ||
                                   !DecalDataModel.Enabled;

                    instance.AssignAttribute("disable", disable);
                    instance.AssignAttribute("visible", visible);

                    trans.ModifyInstance(InstanceName, instance);
                }
            }
        }

        /// <summary>
        /// Regenerates the decal geometry, e.g. after the projection moved. The old mesh is deleted
        /// before the new one is built, and a new unique object name is made, so the instance must
        /// be re-attached to it below.
        /// </summary>
        public void UpdateDecalLocation()
        {
            if (isDestroyed) return;
            using (var trans = PushTransaction())
            {
                if (meshCreated)
                {
                    trans.DeleteTriangleMesh(ObjectName);
                    meshCreated = false;
                }

                ObjectName = UniqueNamer.MakeUnique(DecalDataModel.Name + "_" + PartDataModel.Name + "_object");

                TriangleMesh triangleMesh = ConstructDecalMeshData();
                if (triangleMesh != null &&
                    triangleMesh.Faces != null &&
                    triangleMesh.Faces.Count > 0)
                {
                    trans.DeclareTriangleMesh(ObjectName, triangleMesh);
                    
                    meshCreated = true;

                    Instance instance = new Instance();
                    instance.Attached = ObjectName;

                    var materialRef = new Ref() { Reference = decalMaterialMapData.MaterialName };
                    instance.AssignAttribute("material", materialRef);

                    bool visible = !PartDataModel.Model.ShowInEnvironmentPassesOnly && !PartDataModel.ShowInEnvironmentPassesOnly;

                    bool disable = !PartDataModel.VisibleResolved ||
                                   !PartDataModel.Enabled ||
                                   !PartDataModel.Model.Active ||
                                   !PartDataModel.Model.Enabled ||
                                   !DecalDataModel.Active ||
                                   !DecalDataModel.Enabled;

                    instance.AssignAttribute("disable", disable);
                    instance.AssignAttribute("visible", visible);

                    // just in case
                    if (!instanceCreated)
                    {
                        trans.DeclareInstance(InstanceName, instance);
                        if (joinedGroup != null)
                            trans.GroupInstanceInsert(joinedGroup, InstanceName);                        
                    }
                    else
                        trans.ModifyInstance(InstanceName, instance);

                    instanceCreated = true;

                    InstanceTransform instanceTransform = new InstanceTransform();
                    if (null != DecalDataModel.Part)
                        instanceTransform.Transform = DecalDataModel.Part.MeshOffset;
                    else
                        instanceTransform.Transform = Matrix34.Identity;
                    trans.SetInstanceTransform(InstanceName, instanceTransform);
                }
                else
                {
                    // The projection is now empty, so the instance leaves its group and is
                    // deleted; joinedGroup itself is kept so a later non-empty result reinserts
                    // it.
                    if (instanceCreated)
                    {
                        if (joinedGroup != null)
                            trans.GroupInstanceDelete(joinedGroup, InstanceName);

                        trans.Delete(InstanceName);
                        instanceCreated = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same group is a no-op. Without an instance only the name is recorded; otherwise the
        /// instance leaves the old group before entering the new one, and null just leaves the
        /// group. Uses the caller's transaction and does not check isDestroyed.
        /// </summary>
        public void JoinGroup(string transformGroupName, ITransactionApi trans)
        {
            if (transformGroupName == joinedGroup) return;
            if (!instanceCreated)
            {
                joinedGroup = transformGroupName;
                return;
            }

            if (joinedGroup != null)
                trans.GroupInstanceDelete(joinedGroup, InstanceName);
            joinedGroup = transformGroupName;
            if (joinedGroup != null)
                trans.GroupInstanceInsert(joinedGroup, InstanceName);  
        }

        /// <summary>
        /// Only resets the instance transform from the decal part's MeshOffset; the mesh itself is
        /// not rebuilt.
        /// </summary>
        public void UpdatePartLocation()
        {
            if (isDestroyed) return;
            if (instanceCreated)
            {
                using (var trans = PushTransaction())
                {
                    InstanceTransform instanceTransform = new InstanceTransform();
                    if (null != DecalDataModel.Part)
                        instanceTransform.Transform = DecalDataModel.Part.MeshOffset;
                    else
                        instanceTransform.Transform = Matrix34.Identity;
                    trans.SetInstanceTransform(InstanceName, instanceTransform);
                }
            }
        }

        public void UpdateVisibility()
        {
            if (isDestroyed) return;
            if (PartDataModel.Model == null) return; // in transition
            if (instanceCreated)
            {
                using (var trans = PushTransaction())
                {
                    // Only the two flags are sent through ModifyAttributes, so the material and
                    // attached object stay untouched.
                    var attr = new AttributeSet();

                    bool visible = !PartDataModel.Model.ShowInEnvironmentPassesOnly && !PartDataModel.ShowInEnvironmentPassesOnly;

                    bool disable = !PartDataModel.VisibleResolved || 
                                   !PartDataModel.Enabled || 
                                   !PartDataModel.Model.Active || 
                                   !PartDataModel.Model.Enabled ||
                                   !DecalDataModel.Active ||
                                   !DecalDataModel.Enabled;

                    attr.AssignAttribute("disable", disable);
                    attr.AssignAttribute("visible", visible);
                    trans.ModifyAttributes(InstanceName, attr);
                }
            }
        }

        /// <summary>
        /// Builds the decal geometry: gets the part mesh, optionally mirrors it, builds an oriented
        /// box from the decal projection in the part's local space, trims the mesh to that box,
        /// then sets UVs and offsets it. Returns null when no mesh wrapper is found.
        /// </summary>
        private TriangleMesh ConstructDecalMeshData()
        {
            var meshWrapper = GetPartMesh();
            if (meshWrapper == null)
                return null;

            var mesh = meshWrapper.Mesh;
            
            // With ForceSymmetry a clone is flipped across the forced plane and combined with the
            // original through MeshCombiner.Assimilate before projection.
            if (meshWrapper.ForceSymmetry)
            {
                var symmetricMesh = mesh.Clone() as IMesh;
                symmetricMesh.Transform(meshWrapper.ForcedSymmetricPlane.BuildFlipMatrix());
                MeshCombiner.Assimilate(mesh, symmetricMesh);
            }

            var parentTransform = DecalDataModel.LocalSpaceProjection; // Transform relative to its parent.
            // should be generally identity, such that the projections happen in a local coordinate system, but this does not
            // have to be the case and some objects may require projection at an angle.
            
            if (DecalDataModel.Part != null && !DecalDataModel.DetachedDecal) // project parent mesh to parent transform
                parentTransform = parentTransform * DecalDataModel.Part.GetMeshWorldMatrix();

            // The part has a transform relative to the assets local space 
            // (this includes the part's trasnform and other items such as a model's process alignment).
            // That needs to be removed to get the projections into the part's local space
            if (PartDataModel != null)
                parentTransform = parentTransform * PartDataModel.GetMeshWorldMatrix().Invert();

            // Box half-extents come from the lengths of the transform's a, b and c axes, with b
            // also scaled by MaximumProjectionDepth; e.g. lengths 2, 1, 3 and depth 0.5 give a box
            // from (-2, -0.5, -3) to (2, 0.5, 3). These lengths must be read before Normalize.
            var extents = new Float3(-parentTransform.a.Magnitude(), -DecalDataModel.MaximumProjectionDepth * parentTransform.b.Magnitude(), -parentTransform.c.Magnitude());
            var bbox = new AxisAlignedBoundingBox(extents, -extents);

            // create transform for bounding box
            parentTransform.Normalize();
            var bboxTransform = new OrientedBox(bbox, parentTransform);

            // trim mesh to within bounding box
            var newMesh = MeshBoundsSplitter.SplitBoundingBoxFromMesh(mesh, bboxTransform);

            // adjust UVs and push slightly off the surface to simulate decal stacking.
            OffsetByNormalAndEstablishUVsFromOBB(newMesh, bboxTransform);

            // No texture coordinate mapping is passed because UVs were already written into the
            // mesh.
            return MeshConverter.Convert(newMesh, (TextureCoordinateMapping)null);
        }

        /// <summary>
        /// Writes UVs from the box, then makes two shells: the original vertices pushed out along
        /// their normals and a flipped copy pushed inward, with a reversed-winding copy of every
        /// face.
        /// </summary>
        void OffsetByNormalAndEstablishUVsFromOBB(IMesh mesh, OrientedBox obb)
        {
            // At least one layer: SortIndex 2 gives 3, any SortIndex at or below 0 gives 1; a
            // multi-layer part material adds one per entry in its sequence.
            var layers = Math.Max(DecalDataModel.SortIndex + 1, 1);

            if (PartDataModel.Material != null)
            {
                var mlrm = PartDataModel.Material.Material as MultiLayerRuntimeMaterial;
                if (mlrm != null)
                    layers += mlrm.MaterialSequence.Count;
            }

            // attempt to project decals onto surfaces without z-fighting. push along normal a smidge depending on
            // decal order. ultimately this is completely unphysical and, perhaps for some renderers inefficent, but
            // it should work and can be refined later.
            
            // also, should not add length if mesh is not scaled. Unfortunately it currenly does add length because neuray is
            // seemingly incapable of transforming vertex normal data correctly.
            
            var worldTransform = PartDataModel.GetMeshWorldMatrix();
            // Cube root of the absolute determinant estimates uniform scale, e.g. scaling by 2 on
            // every axis gives determinant 8 and meshScale 2; dividing by it turns a distance in
            // world units into local units.
            var meshScale = (float)Math.Pow(Math.Abs(worldTransform.CalculateDeterminant()), 1.0f / 3.0f);

            // scale by numbers are entirely empirical at this point, intended to push incrementally far enough away to beat interpolation errors visually
            float additionalDistance;
            // E.g. 3 layers at meshScale 2 give 3 * 0.0002 / 2 = 0.0003 for an IStellarApi, and
            // 0.00003 otherwise.
            if (Transactor.Api is IStellarApi)
                additionalDistance = layers * 0.0002f / meshScale;
            else
                additionalDistance = layers * 0.00002f / meshScale; // ideally, we should also depend on the bounding size of the mesh and/or the size from the projection point to the plane, or bias by the angle from projection to plane

            // UVs are appended to channel 0 in vertex order, so UV i belongs to vertex i, which
            // the back-copy loop relies on.
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
            var vertexCount = mesh.Vertices.Count;
            // since we are applying UVs based on a projection onto the OBB, normal changes should not influence the initial UVs
            for (var i = 0; i < vertexCount; ++i)
            {
                // Each coordinate is the vertex offset from the box origin d projected onto axis a
                // or c, mapped from the box range to 0..1; e.g. x range -2..2 and projection 1
                // give (1 + 2) / 4 = 0.75. Depth along b does not affect the UV.
                var uv = new Float2((obb.matrix.a.Dot(mesh.Vertices[i] - obb.matrix.d) - obb.aabb.min.x) / (obb.aabb.max.x - obb.aabb.min.x),
                                    (obb.matrix.c.Dot(mesh.Vertices[i] - obb.matrix.d) - obb.aabb.min.z) / (obb.aabb.max.z - obb.aabb.min.z));

                mesh.TextureCoordinates.AddTextureCoordinate(0, uv);

                // The front shell moves out by additionalDistance along the normal.
                mesh.Vertices[i] += mesh.Normals[i] * additionalDistance;
            }

            // due to rendering using a backface cull on the decal, if close to the surface, when approaching the surface from beneath, the neuray backface cull
            // causes the decal to become invisible because the original surface becomes the backface. adding a back-facing decal counters this.
            for (var i = 0; i < vertexCount; ++i)
            {
                // Vertex i was already pushed out by the offset, so subtracting twice the offset
                // puts the back copy that far below the original surface; it gets the negated
                // normal and the same UV, at index vertexCount + i.
                mesh.Vertices.Add(mesh.Vertices[i] - mesh.Normals[i] * additionalDistance * 2.0f);
                mesh.Normals.Add(-mesh.Normals[i]);
                mesh.TextureCoordinates.AddTextureCoordinate(0, mesh.TextureCoordinates.GetChannel(0).Tex2[i]);
            }

            // faceCount is taken before the loop so only original faces are copied; swapping y and
            // z reverses the winding, so each copy faces the opposite way, and adding vertexCount
            // points it at the back-copy vertices.
            var faceCount = mesh.Faces.Count;
            for (var i = 0; i < faceCount; ++i)
            {
                var face = mesh.Faces[i];
                mesh.Faces.Add(new Int3(face.x + vertexCount, face.z + vertexCount, face.y + vertexCount));
            }

            mesh.EnforceArrayLengthMatching(); // a failsafe
        }

        private IMeshWrapper GetPartMesh()
        {
            // The cast throws if the asset is not an IMeshWrapper; a null asset gives null, which
            // ConstructDecalMeshData treats as no mesh.
            return (IMeshWrapper)animationAssetAccessor.GetAsset(PartDataModel.InventoryPart);
        }

        // ReSharper disable once CSharpWarnings::CS0809
        public override void Destroy(ITransactionApi trans)
        {
            // For a declared instance: leaves its group, replaces it with an empty instance,
            // deletes its material attribute, the triangle mesh and the instance itself.
            // ObjectName is then deleted as well when meshCreated is set.
            if (instanceCreated)
            {
                if (joinedGroup != null)
                    trans.GroupInstanceDelete(joinedGroup, InstanceName);

                Instance instance = new Instance();
                trans.ModifyInstance(InstanceName, instance);
                trans.DeleteAttribute(InstanceName, "material");
                trans.DeleteTriangleMesh(ObjectName);
                trans.Delete(InstanceName);
            }
            if (meshCreated)
            {
                trans.Delete(ObjectName);
            }
            // The flags are not cleared; only this is set, and it makes the four update methods
            // return immediately, while JoinGroup does not check it.
            isDestroyed = true;
        }
    }
}
