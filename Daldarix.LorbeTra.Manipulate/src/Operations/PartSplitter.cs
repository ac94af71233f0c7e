using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Asset.Asset;
using Daldarix.LocalizationResources.ManipulateResources;

namespace Daldarix.LorbeTra.Manipulate.Operations
{
    public class PartSplitter : IPartSplitter
    {
        #region Constructor
        public PartSplitter(IDataProvider dataProvider, IUndoRedoManager undoRedoManager, IProjectPackageDataStoreProvider projectDataStoreProvider, IObjectNameManager objectNameManager)
        {
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.dataProvider = dataProvider;
            this.undoRedoManager = undoRedoManager;
            this.objectNameManager = objectNameManager;
        }
        #endregion Constructor

        #region IPartSplitter Members
        /// <summary>
        /// Implements the Split Model command.
        /// </summary>
        /// <param name="docPartToSplit"></param>
        /// <param name="animPartToSplit"></param>
        /// <param name="progressState"></param>
        /// <returns></returns>
        public bool SplitParts(IPartInstanceDataModel docPartToSplit, IPartInstanceDataModel animPartToSplit, float angleToleranceRadians, IProgressState progressState)
        {
            // The whole split runs in one composite command, so one undo brings back the original
            // part and removes every new one.
            using (progressState.CreateTask(1, ManipulateResource.PartSplitter_Preparing_data_for_part_splitting_ProgressState))
            {
                using (undoRedoManager.BeginCompositeCommand())
                {
                    // Get references for the part to split.
                    var part = docPartToSplit.InventoryPart;
                    // Each early return happens before anything is added, so the composite command
                    // holds no changes.
                    if (part == null)
                    { 
                        return false;
                    }

                    var model = docPartToSplit.Model;
                    if (model == null)
                    {
                        Log.Error("Couldn't find the Model containing the Part, aborting split!");
                        return false;
                    }

                    // Get the references for the mesh of the part to split.
                    var partMeshWrapper = projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(part) as IMeshWrapper;
                    if (partMeshWrapper == null)
                    {
                        return false;
                    }

                    var partMesh = partMeshWrapper.Mesh;

                    // Build faceted normals, if necessary
                    if (angleToleranceRadians >= 0.0f)
                    {
                        partMesh = partMesh.Clone() as IMesh;
                        partMesh = MeshOperator.CollapseFacetedVertices(partMesh);
                        MeshOperator.BuildFacetedNormals(partMesh, angleToleranceRadians, doNotAssignNewFaceNormals: false);
                    }

                    var dividedMeshes = MeshOperator.DivideIntoDiscreteMeshes(partMesh);

                    var meshSettings = (MeshSettings)part.MeshSettings.Clone();

                    // Add the mirrored pieces when symmetry is forced
                    if (part.MeshSettings.ForceSymmetry)
                    {
                        var mirrorMesh = (IMesh)partMesh.Clone();
                        mirrorMesh.Transform(part.MeshSettings.ForcedSymmetricPlane.BuildFlipMatrix());
                        foreach (var mirrorPiece in MeshOperator.DivideIntoDiscreteMeshes(mirrorMesh))
                        {
                            dividedMeshes.Add(mirrorPiece);
                        }

                        // This clears the flag on the copied settings the new parts share below,
                        // so they do not mirror again; the original part's settings are untouched.
                        meshSettings.ForceSymmetry = false;
                    }

                    // Get the names of the sibling parts. We will need to make sure to run the new parts names through the name manager to avoid duplicates.
                    var namesOfSiblingParts = docPartToSplit.GetSiblingJoints()
                                                            .Select(x => x.Name)
                                                            .ToList();
                    // Counts from 1 so the number shown in progress matches the piece count even
                    // when empty pieces are skipped.
                    var index = 0;
                    foreach (var mesh in dividedMeshes)
                    {
                        index++;
                        var description = String.Format(ManipulateResource.PartSplitter_Creating_new_part_ProgressState, part.Name, index);
                        using (progressState.CreateTask(index, dividedMeshes.Count, description))
                        {
                            // Pieces with no faces are skipped, so none of them makes an empty
                            // part or takes a name.
                            if (mesh.HasAnyFaces)
                            {
                                var newPartName = this.objectNameManager.CreateName(docPartToSplit.Name, namesOfSiblingParts, false);

                                // Add the new parts name to the list of names so that we make sure it doesn't duplicar
                                namesOfSiblingParts.Add(newPartName);

                                var newInventoryPart =
                                    new InventoryPartDataModel()
                                    {
                                        Name = newPartName,
                                        // A mesh handle is all that has changed.
                                        AssetHandle = new PackagedMeshHandle(),

                                        // The material should be unchanged.
                                        MeshSettings = meshSettings
                                        // All of the parameters should be unchanged.
                                        // All of the collision zones should be unchanged.
                                    };

                                // All of the following should be added to the model
                                undoRedoManager.AddReference(dataProvider.Project.Inventory, nameof(InventoryDataModel.Parts), newInventoryPart);

                                // Build a new direct wrapper.
                                MeshWrapper meshWrapper = new MeshWrapper();
                                // The mesh is wrapped, settings are applied and it is stored under
                                // the new handle before the part instance refers to it, so the
                                // instance finds its mesh when it is added.
                                meshWrapper.InitializeDirectMesh(mesh);

                                meshWrapper.ApplyMeshSettings(newInventoryPart.MeshSettings);

                                MeshInstanceInfo info = new MeshInstanceInfo(meshWrapper.Mesh);
                                projectDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(newInventoryPart.AssetHandle, info);
                                projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(newInventoryPart, meshWrapper);

                                // Build the new part instance.

                                var newPart =
                                    new PartInstanceDataModel()
                                    {
                                        Name = newPartName,
                                        // The new inventory part just built 
                                        InventoryPart = newInventoryPart,
                                        // Unchanged.
                                        Visible = animPartToSplit.Visible,
                                        // Keep the model link
                                        Model = model,
                                        // Same material and skin, for now... eventually we will derive a skin and material intelligently
                                        Material = docPartToSplit.Material,
                                        // Attach to the same mesh offset
                                        Parent = docPartToSplit.Parent,
                                        Position = animPartToSplit.Position,
                                        MeshOffset = animPartToSplit.MeshOffset
                                        // All of the joint stuff should be unchanged initially.
                                    };

                                undoRedoManager.AddReference(model, nameof(ModelInstanceDataModel.Parts), newPart);
                            }
                        }
                    }

                    // Get rid of animation for the part to split.
                    DeleteAnimationsForPart(docPartToSplit);
                    undoRedoManager.RemoveReference(model, nameof(ModelInstanceDataModel.Parts), docPartToSplit);
                    // We can now delete the original part as the split model has been created.
                    if (!part.FindReferencingPartInstances(dataProvider.Project).Any())
                    {
                        // Flush is reached only after a ContainsKey check, so a key that was never
                        // cached is not flushed.
                        if (projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(part))
                        {
                            projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.Flush(part);
                        }

                        if (projectDataStoreProvider.ProjectDataStore.ThumbnailStore.ContainsKey(part))
                        {
                            projectDataStoreProvider.ProjectDataStore.ThumbnailStore.Flush(part);
                        }
                        
                        undoRedoManager.RemoveReference(dataProvider.Project.Inventory, nameof(InventoryDataModel.Parts), docPartToSplit.InventoryPart);
                    }

                    return true;
                }
            }
        }


        /// <summary>
        /// Implements the Split Part command.
        /// </summary>
        /// <param name="docPartToSplit"></param>
        /// <param name="animPartToSplit"></param>
        /// <param name="progressState"></param>
        /// <returns></returns>
        public bool SplitSinglePart(IPartInstanceDataModel docPartToSplit, IPartInstanceDataModel animPartToSplit, IEnumerable<int> faces, float angleToleranceRadians, bool respectTolerance, IProgressState progressState)
        {
            using (progressState.CreateTask(1, ManipulateResource.PartSplitter_Preparing_data_for_part_splitting_ProgressState))
            {
                using (undoRedoManager.BeginCompositeCommand())
                {
                    // Get references for the part to split.
                    var part = docPartToSplit.InventoryPart;
                    if (part == null)
                    {
                        return false;
                    }

                    var model = docPartToSplit.Model;
                    if (model == null)
                    {
                        return false;
                    }

                    // Get the references for the mesh of the part to split.
                    var partMeshWrapper = projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(part) as IMeshWrapper;
                    if (partMeshWrapper == null)
                    {
                        return false;
                    }

                    var partMesh = partMeshWrapper.Mesh;

                    // With forced symmetry the mirrored copy is merged into a clone, so the face
                    // indices in faces refer to the combined mesh and the stored mesh is left
                    // untouched.
                    if (part.MeshSettings.ForceSymmetry)
                    {
                        var mirrorMesh = (IMesh)partMesh.Clone();
                        partMesh = (IMesh)partMesh.Clone();
                        mirrorMesh.Transform(part.MeshSettings.ForcedSymmetricPlane.BuildFlipMatrix());
                        MeshCombiner.Assimilate(partMesh, mirrorMesh);
                    }

                    // Get the references of the two meshes
                    IMesh splitMesh, reducedMesh;
                    SplitSinglePartMeshBothHalves(partMesh, faces, angleToleranceRadians, respectTolerance, out splitMesh, out reducedMesh);

                    // Check to see if a split occurred
                    if (!reducedMesh.HasAnyFaces)
                        return false;

                    // Set up the two results
                    ICollection<IMesh> allMeshes = new IMesh[] { reducedMesh, splitMesh };

                    // Turn off symmetry... no need for it anymore, since we no longer use the visible part to visualize what's occurring
                    var meshSettings = (MeshSettings)part.MeshSettings.Clone();
                    meshSettings.ForceSymmetry = false;

                    // Get the names of the sibling parts. We will need to make sure to run the new parts names through the name manager to avoid duplicates.
                    var namesOfSiblingParts = docPartToSplit.GetSiblingJoints()
                                                            .Select(x => x.Name)
                                                            .ToList();

                    var index = 0;
                    foreach (var mesh in allMeshes)
                    {
                        index++;
                        var description = String.Format(ManipulateResource.PartSplitter_Creating_new_part_ProgressState, part.Name, index);
                        using (progressState.CreateTask(index, allMeshes.Count, description))
                        {
                            if (mesh.HasAnyFaces)
                            {
                                var newPartName = this.objectNameManager.CreateName(docPartToSplit.Name, namesOfSiblingParts, false);

                                // Add the new parts name to the list of names so that we make sure it doesn't duplicar
                                namesOfSiblingParts.Add(newPartName);

                                var newInventoryPart =
                                    new InventoryPartDataModel()
                                    {
                                        Name = newPartName,
                                        // A mesh handle is all that has changed.
                                        AssetHandle = new PackagedMeshHandle(),

                                        // The material should be unchanged.
                                        MeshSettings = meshSettings
                                        // All of the parameters should be unchanged.
                                        // All of the collision zones should be unchanged.
                                    };

                                // All of the following should be added to the model
                                undoRedoManager.AddReference(dataProvider.Project.Inventory, nameof(InventoryDataModel.Parts), newInventoryPart);

                                // Build a new direct wrapper.
                                IMeshWrapper meshWrapper = new MeshWrapper();
                                meshWrapper.InitializeDirectMesh(mesh);

                                meshWrapper.ApplyMeshSettings(newInventoryPart.MeshSettings);

                                MeshInstanceInfo info = new MeshInstanceInfo(meshWrapper.Mesh);
                                projectDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(newInventoryPart.AssetHandle, info);
                                projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(newInventoryPart, meshWrapper);

                                // Build the new part instance.

                                var newPart =
                                    new PartInstanceDataModel()
                                    {
                                        Name = newPartName,
                                        // The new inventory part just built 
                                        InventoryPart = newInventoryPart,
                                        // Unchanged.
                                        Visible = animPartToSplit.Visible,
                                        // Keep the model link
                                        Model = model,
                                        // Same material and skin, for now... eventually we will derive a skin and material intelligently
                                        Material = docPartToSplit.Material,
                                        // Attach to the same mesh offset
                                        Parent = docPartToSplit.Parent,
                                        Position = animPartToSplit.Position,
                                        MeshOffset = animPartToSplit.MeshOffset
                                        // All of the joint stuff should be unchanged initially.
                                    };

                                undoRedoManager.AddReference(model, nameof(ModelInstanceDataModel.Parts), newPart);
                            }
                        }
                    }

                    // Get rid of animation for the part to split.
                    DeleteAnimationsForPart(docPartToSplit);

                    // Reference-counted removal of the part instance below will automatically inform
                    // Pulse that this part has been removed, so joint manipulators will be removed, etc. automatically.
                    // It also removes any other data in Astryx that has been added for this part.
                    // Remove the reference **AFTER** removing the animation, since Astryx can't tell if this is a mesh split, or if
                    // we're actually removing a part in the vehicle, and will remove anything we've added
                    undoRedoManager.RemoveReference(model, nameof(ModelInstanceDataModel.Parts), docPartToSplit);

                    // We can now delete the original part as the split model has been created.
                    if (!part.FindReferencingPartInstances(dataProvider.Project).Any())
                    {
                        if (projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(part))
                        {
                            projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.Flush(part);
                        }

                        if (projectDataStoreProvider.ProjectDataStore.ThumbnailStore.ContainsKey(part))
                        {
                            projectDataStoreProvider.ProjectDataStore.ThumbnailStore.Flush(part);
                        }

                        undoRedoManager.RemoveReference(dataProvider.Project.Inventory, nameof(InventoryDataModel.Parts), docPartToSplit.InventoryPart);
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Creates a split mesh and faces list from a single mesh, faces, and connectivity.
        /// Has no effect on the source mesh.
        /// </summary>
        /// <param name="mesh">Non-null source mesh</param>
        /// <param name="facesToSplit">Non-null, non-empty list of faces to split</param>
        /// <param name="angleToleranceRadians">Split tolerance</param>
        /// <param name="respectTolerance">True to respect tolerance, false to not respect tolerance</param>
        /// <param name="faces">Output faces list</param>
        /// <returns>Split mesh</returns>
        public IMesh SplitSinglePartMesh(IMesh mesh, IEnumerable<int> facesToSplit, float angleToleranceRadians, bool respectTolerance, out List<int> faces)
        {
            // Without respectTolerance this stays empty and only the picked faces are returned,
            // with no growing across edges.
            var ffa = new ConnectivityMesh.FaceFaceAdjacency();
            
            if (respectTolerance)
            {
                if (angleToleranceRadians >= 0.0f)
                {
                    var clonedMesh = mesh.Clone() as IMesh;
                    clonedMesh = MeshOperator.CollapseFacetedVertices(clonedMesh);
                    MeshOperator.BuildFacetedNormals(clonedMesh, angleToleranceRadians, doNotAssignNewFaceNormals: false);

                    var vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(clonedMesh);
                    ffa = ConnectivityMesh.GenerateFaceFaceAdjacency(clonedMesh, vfa);
                }
                else
                {
                    var vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);
                    ffa = ConnectivityMesh.GenerateFaceFaceAdjacency(mesh, vfa);
                }
            }

            // This mapping is never read again here; faces gives the source face indices in the
            // order they were taken.
            var faceMapping = new Dictionary<int, int>();
            var splitMesh = DeriveSplitMeshFromSingleFace(mesh, facesToSplit, faceMapping, ffa, out faces);
            return splitMesh;
        }
        #endregion IPartSplitter Members

        #region Private Methods

        /// <summary>
        /// Creates a split mesh and a remaining mesh from a single mesh, faces, and connectivity.
        /// Has no effect on source mesh.
        /// </summary>
        /// <param name="mesh">Non-null mesh instance</param>
        /// <param name="facesToSplit">Non-null, non-empty faces to split list</param>
        /// <param name="angleToleranceRadians">Tolerance</param>
        /// <param name="respectTolerance">Respect tolerance or not</param>
        /// <param name="splitMesh">Output split mesh</param>
        /// <param name="reducedMesh">Output remaining mesh</param>
        private void SplitSinglePartMeshBothHalves(IMesh mesh, IEnumerable<int> facesToSplit, float angleToleranceRadians, bool respectTolerance, out IMesh splitMesh, out IMesh reducedMesh)
        {
            // A default adjacency with no entries makes the split take only the picked faces; it
            // is replaced only when respectTolerance is true.
            var ffa = new ConnectivityMesh.FaceFaceAdjacency();

            if (respectTolerance)
            {
                // A negative tolerance skips faceted normals and builds adjacency on the mesh as
                // it stands.
                if (angleToleranceRadians >= 0.0f)
                {
                    var clonedMesh = mesh.Clone() as IMesh;
                    List<int> cellToFaceMapping;
                    // Adjacency is built on the collapsed, faceted clone while the split below
                    // indexes faces in the original mesh, so the two face lists must line up by
                    // index for the walk to stay correct.
                    clonedMesh = MeshOperator.CollapseFacetedVertices(clonedMesh, out cellToFaceMapping);
                    MeshOperator.BuildFacetedNormals(clonedMesh, angleToleranceRadians, doNotAssignNewFaceNormals: true);

                    var vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(clonedMesh);
                    ffa = ConnectivityMesh.GenerateFaceFaceAdjacency(clonedMesh, vfa);
                }
                else
                {
                    var vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);
                    ffa = ConnectivityMesh.GenerateFaceFaceAdjacency(mesh, vfa);
                }
            }

            var faceMapping = new Dictionary<int, int>();
            List<int> splitFaces;
            // faceMapping is filled here with every face the split takes, and the reduced mesh is
            // built as exactly those faces left out, so the two halves together hold each source
            // face once.
            splitMesh = DeriveSplitMeshFromSingleFace(mesh, facesToSplit, faceMapping, ffa, out splitFaces);
            reducedMesh = DeriveReducedMeshFromConsumedFaces(mesh, faceMapping);
        }

        /// <summary>
        /// Derives a split mesh from a source mesh and closest faces list calculated around a picked ray.
        /// </summary>
        /// <param name="mesh">Source mesh, non-null</param>
        /// <param name="closestFaces">Picked faces, non-null</param>
        /// <param name="faceMapping">Non-null dictionary storage of mapping between closest faces to split => appended face index</param>
        /// <param name="ffa">Non-null face face adjacency mapping</param>
        /// <param name="faces">Output faces list</param>
        /// <returns>Non-null split mesh</returns>
        private IMesh DeriveSplitMeshFromSingleFace(IMesh mesh, IEnumerable<int> closestFaces, Dictionary<int, int> faceMapping, ConnectivityMesh.FaceFaceAdjacency ffa, out List<int> faces)
        {
            // Maps source vertex index to its index in the split mesh, and is local to this one
            // derivation.
            var vertexMap = new Dictionary<int, int>();
            faces = new List<int>();

            // Create a new mesh
            IMesh splitMesh = new Mesh();
            splitMesh.CreateFacesList();

            // Make sure the faces and texture coordinate channels are cloned for the target mesh, storage for new faces
            for (int channelIndex = 0; channelIndex < mesh.TextureCoordinates.NumberOfChannels; channelIndex++)
            {
                var channel = mesh.TextureCoordinates.GetChannel(channelIndex);
                splitMesh.TextureCoordinates.CreateTextureCoordinateChannel(channel.NumberOfComponents);
            }

            // Algorithm:
            // 1. Take the face, and walk through its connectivity.
            // 2.   Continue walking the connectivity in triangles, filling up a temporary mapping of 'touched faces'.
            // 3. Walk through the temporary mapping and duplicate all of the touched vertices, and add them to a mapping set for the original mesh... 
            // 4. Walk through the temporary mapping of touched faces and add them to the new mesh using the mapping set for the original mesh.
            // A weird side effect of this is that since the touched faces are taken in mesh order, and since we need one complete pass for vertex duplication, wasted space
            // is freed in the process, as the faces last in the faces list may not be touched.
            var touchedFaces = new Queue<int>();

            var index = 0;
            // Distinct() keeps a face picked twice from being queued twice, where faceMapping.Add
            // would throw on the repeated key.
            foreach (var closestFace in closestFaces.Distinct())
            {
                touchedFaces.Enqueue(closestFace);
                // The value is the order in which the face was reached, starting at 0 for the
                // first picked face, so picks 7 and 3 map to 0 and 1 and their neighbours follow
                // from 2.
                faceMapping.Add(closestFace, index);
                index++;
            }

            // Breadth-first walk: picked faces go first, then faces reached through shared edges,
            // so the split mesh's triangle order follows the walk rather than the source order.
            while (touchedFaces.Count > 0)
            {
                var faceIndex = touchedFaces.Dequeue();
                faces.Add(faceIndex);

                var face = mesh.Faces[faceIndex];
                Int3 splitFace = default(Int3);

                // Duplicate the original faces vertices into the split mesh
                if (!vertexMap.ContainsKey(face.x))
                {
                    splitFace.x = mesh.DuplicateVertexIntoMesh(face.x, splitMesh);
                    vertexMap.Add(face.x, splitFace.x);
                }
                else
                {
                    splitFace.x = vertexMap[face.x];
                }

                if (!vertexMap.ContainsKey(face.y))
                {
                    splitFace.y = mesh.DuplicateVertexIntoMesh(face.y, splitMesh);
                    vertexMap.Add(face.y, splitFace.y);
                }
                else
                {
                    splitFace.y = vertexMap[face.y];
                }

                if (!vertexMap.ContainsKey(face.z))
                {
                    splitFace.z = mesh.DuplicateVertexIntoMesh(face.z, splitMesh);
                    vertexMap.Add(face.z, splitFace.z);
                }
                else
                {
                    splitFace.z = vertexMap[face.z];
                }

                splitMesh.AddTriangle(splitFace);

                // Determine if connectivity is calculated
                if (ffa.FaceAdjacency.Any())
                {
                    // Stop expanding across an edge with no neighbour (-1) and skip faces already
                    // queued, so each face is queued and added to the split mesh only once,
                    // however many neighbours reach it.
                    if (ffa.FaceAdjacency[faceIndex].Faces.x != -1 && !faceMapping.ContainsKey(ffa.FaceAdjacency[faceIndex].Faces.x))
                    {
                        touchedFaces.Enqueue(ffa.FaceAdjacency[faceIndex].Faces.x);
                        faceMapping.Add(ffa.FaceAdjacency[faceIndex].Faces.x, index);
                        index++;
                    }

                    if (ffa.FaceAdjacency[faceIndex].Faces.y != -1 && !faceMapping.ContainsKey(ffa.FaceAdjacency[faceIndex].Faces.y))
                    {
                        touchedFaces.Enqueue(ffa.FaceAdjacency[faceIndex].Faces.y);
                        faceMapping.Add(ffa.FaceAdjacency[faceIndex].Faces.y, index);
                        index++;
                    }

                    if (ffa.FaceAdjacency[faceIndex].Faces.z != -1 && !faceMapping.ContainsKey(ffa.FaceAdjacency[faceIndex].Faces.z))
                    {
                        touchedFaces.Enqueue(ffa.FaceAdjacency[faceIndex].Faces.z);
                        faceMapping.Add(ffa.FaceAdjacency[faceIndex].Faces.z, index);
                        index++;
                    }
                }
            }
            
            return splitMesh;
        }

        /// <summary>
        /// Calculates a reduced mesh as a remainder of the source mesh after faces are consumed from a source face mapping.
        /// </summary>
        /// <param name="mesh">Source mesh, non-null</param>
        /// <param name="faceMapping">Non-null, non-empty source face to consumed face mapping</param>
        /// <returns>Non-null maybe-empty reduced mesh</returns>
        private IMesh DeriveReducedMeshFromConsumedFaces(IMesh mesh, Dictionary<int, int> faceMapping)
        {
            // Only vertices used by remaining faces are copied, so vertices used only by the split
            // faces do not appear in the reduced mesh.
            var vertexMap = new Dictionary<int, int>();

            // Create a new mesh
            var reducedMesh = new Mesh();
            reducedMesh.CreateFacesList();

            // Make sure the faces and texture coordinate channels are cloned for the target mesh, storage for new faces
            for (int channelIndex = 0; channelIndex < mesh.TextureCoordinates.NumberOfChannels; channelIndex++)
            {
                var channel = mesh.TextureCoordinates.GetChannel(channelIndex);
                reducedMesh.TextureCoordinates.CreateTextureCoordinateChannel(channel.NumberOfComponents);
            }

            // Algorithm:
            // 1. Take the face, and calculate the set of vertices that compose this original face, and keep a record
            //    of calculated vertices.
            // 2. Walk through the faceMapping, find all faces that are both in the mesh faces list, and not in the
            //    mapping, then create a triangle set for the remaining vertices.
            // 3. Add all remaining touched faces and vertices to the new mesh.
            for (int index = 0; index < mesh.Faces.Count; index++)
            {
                // Faces already taken by the split are skipped, so each source face ends up in
                // exactly one of the two halves.
                if (faceMapping.ContainsKey(index))
                    continue;

                var face = mesh.Faces[index];
                var remainingFace = default(Int3);

                // Duplicate vertices if necessary
                if (!vertexMap.ContainsKey(face.x))
                {
                    remainingFace.x = mesh.DuplicateVertexIntoMesh(face.x, reducedMesh);
                    vertexMap.Add(face.x, remainingFace.x);
                }
                else
                {
                    remainingFace.x = vertexMap[face.x];
                }

                if (!vertexMap.ContainsKey(face.y))
                {
                    remainingFace.y = mesh.DuplicateVertexIntoMesh(face.y, reducedMesh);
                    vertexMap.Add(face.y, remainingFace.y);
                }
                else
                {
                    remainingFace.y = vertexMap[face.y];
                }

                if (!vertexMap.ContainsKey(face.z))
                {
                    remainingFace.z = mesh.DuplicateVertexIntoMesh(face.z, reducedMesh);
                    vertexMap.Add(face.z, remainingFace.z);
                }
                else
                {
                    remainingFace.z = vertexMap[face.z];
                }

                // Add tri to mesh
                reducedMesh.AddTriangle(remainingFace);
            }

            return reducedMesh;
        }

        /// <summary>
        /// Deletes Astryx animations that affect a particular part.
        /// </summary>
        /// <param name="part">Non-null part reference</param>
        private void DeleteAnimationsForPart(IPartInstanceDataModel part)
        {
            // Nested in the caller's composite command, so these removals are undone together with
            // the split.
            using (this.undoRedoManager.BeginCompositeCommand())
            {
                // ToList takes a snapshot because RemoveReference changes part.Animations during
                // the loop.
                foreach (var animation in part.Animations.ToList())
                {
                    // An animation with a parent is removed from that parent only; the removal
                    // from the part's own list below is skipped.
                    var parent = animation.Parent;
                    if(parent != null)
                    {
                        this.undoRedoManager.RemoveReference(parent, "Animations", animation);
                        continue;
                    }
                    
                    // An animation with no parent is found by searching every world's animation
                    // sets and removed from the first set that holds it.
                    foreach (var set in this.dataProvider.Project.Worlds.SelectMany(x => x.AnimationSets).ToList())
                    {
                        if(!set.Animations.Contains(animation))
                            continue;
                        this.undoRedoManager.RemoveReference(set, nameof(AnimationSetDataModel.Animations), animation);
                        break;
                    }
                    
                    this.undoRedoManager.RemoveReference(part, nameof(PartInstanceDataModel.Animations), animation);
                }
            }
        }

        #endregion Private Methods

        #region Private Members
        private readonly IDataProvider dataProvider;
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IObjectNameManager objectNameManager;

        private static readonly ILog Log = LogManager.GetLogger();
        #endregion Private Members
    }
}
