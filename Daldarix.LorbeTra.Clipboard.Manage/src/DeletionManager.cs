/*
 * Removes data models from the project through the changer, so that a whole deletion forms one
 * composite command, and unlinks everything that still points at each removed model. Delete moves
 * the primary selection to the end of the work list. DeleteNodes then handles each node's
 * dependents before the node itself: child joints, part animations, pattern models, grouped
 * animations and camera switch keyframes. DeleteDataModel clears every reference to a model. Video
 * texture files are removed from the asset store at once, or queued when autosave is enabled and
 * removed later by RemoveAssetsOfDeletedDataModeles; that queue is the only state kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public class DeletionManager : IDeletionManager
    {
        private readonly INotifications notifications;
        private readonly IChanger changer;
        private readonly IDataProvider dataProvider;
        private readonly IProjectSelection projectSelection;
        private readonly IUndoRedoDataProvider undoRedoDataProvider;
        private readonly Common.Interfaces.System.IUserSettings userSettings;
        /// <summary>
        /// Queued video textures waiting for file cleanup. DeleteDataModel adds to it only when
        /// autosave is on and the deletion is not internal, and RemoveAssetsOfDeletedDataModeles
        /// empties it.
        /// </summary>
        private List<IBaseDataModel> _deletedDataModels = new List<IBaseDataModel>();

        public DeletionManager(INotifications notifications, IChanger changer, IDataProvider dataProvider,
            IUndoRedoDataProvider undoRedoDataProvider, IProjectSelection projectSelection, Common.Interfaces.System.IUserSettings userSettings)
        {
            this.notifications = notifications;
            this.changer = changer;
            this.dataProvider = dataProvider;
            this.projectSelection = projectSelection;
            this.undoRedoDataProvider = undoRedoDataProvider;
            this.userSettings = userSettings;
        }

        public void DeleteSelected()
        {
            // The selection itself is passed as the node sequence, so it is read at the moment
            // Delete enumerates it.
            Delete(projectSelection);
        }

        public void Delete(IEnumerable<IBaseDataModel> nodes, bool isInternal = false)
        {
            List<IBaseDataModel> deleteNodes = new List<IBaseDataModel>();

            // The first pass keeps every node except the primary selection, and the second appends
            // the primary if nodes contains it. For nodes [A, P, B] with primary P the list
            // becomes [A, B, P]. nodes is enumerated twice, so it must be re-enumerable.
            foreach (IBaseDataModel node in nodes)
            {
                if (projectSelection.PrimarySelection == null || node != projectSelection.PrimarySelection)
                {
                    deleteNodes.Add(node);
                }
            }
            if (projectSelection.PrimarySelection != null)
            {
                IBaseDataModel primary = projectSelection.PrimarySelection;
                if (nodes.Contains(primary))
                {
                    deleteNodes.Add(primary);
                }
            }

            // Returning here means no composite command is opened for an empty list.
            if (deleteNodes.Count == 0)
            {
                return;
            }

            // Disposing the command at the end of the using block closes it, so every property
            // change made during the recursive deletion below belongs to this one composite
            // command.
            using (changer.BeginCompositeCommand())
            {
                DeleteNodes(deleteNodes, isInternal);
            }
        }

        public bool RemoveAssetsOfDeletedDataModeles()
        {
            // Entries that are not VideoTextureDataModel become null through the cast, and
            // ClearVideoData ignores null. The method returns true in every case that does not
            // throw.
            foreach (IBaseDataModel dataModel in _deletedDataModels)
            {
                ClearVideoData(dataModel as VideoTextureDataModel);
            }
            _deletedDataModels.Clear();
            return true;
        }

        private void DeleteNodes(IList<IBaseDataModel> deleteNodes, bool isInternal = false)
        {
            if (deleteNodes == null || !deleteNodes.Any())
            {
                return;
            }

            // The loop walks a fresh copy of the caller's list.
            deleteNodes = new List<IBaseDataModel>(deleteNodes.ToList());
            // toDelete gathers dependents across all nodes of this call. A model that is already
            // unlinked returns from DeleteDataModel at once, because nothing points at it any
            // more.
            List<IBaseDataModel> toDelete = new List<IBaseDataModel>();
            foreach (IBaseDataModel node in deleteNodes)
            {
                var partInstance = node as IPartInstanceDataModel;
                if (partInstance != null)
                {
                    // Child joints are deleted recursively, depth first, before the joint that
                    // owns them.
                    List<IPartInstanceDataModel> childPartInstances = partInstance.GetChildJoints().ToList();
                    if (childPartInstances.Any())
                    {
                        DeleteNodes(childPartInstances.OfType<IBaseDataModel>().ToList(), isInternal);
                    }
                }

                var modelInstance = node as IModelInstanceDataModel;
                if (modelInstance != null)
                {
                    // Flattens the decals of every model set in every world once for each model
                    // instance, and the same list is then checked against each of its parts.
                    List<IDecalDataModel> allDecals = dataProvider.Project.Worlds
                        .SelectMany(world => world.ModelSets, (world, modelset) => new { world, modelset })
                        .SelectMany(a => a.modelset.Decals, (a, decal) => decal).ToList();
                    foreach (IPartInstanceDataModel child in modelInstance.Parts)
                    {
                        RemovePartRefsFromDecals(child, allDecals);
                    }

                    // The animations of every part of the model instance are queued to be unlinked
                    // along with the node.
                    toDelete.AddRange(modelInstance.Parts.SelectMany(x => x.Animations));
                }

                var pattern = node as IPatternInstanceDm;
                if (pattern != null)
                {
                    // Pattern models are queued in reverse order.
                    toDelete.AddRange(pattern.Models.Reverse());
                }

                var animatable = node as IAnimatableDataModel;
                if (animatable != null)
                {
                    toDelete.AddRange(animatable.Animations);
                }

                var groupedAnimation = node as IGroupedAnimationDm;
                if (groupedAnimation != null)
                {
                    // Grouped animation members are deleted recursively right away, with
                    // isInternal forced to false whatever the caller passed, so any video textures
                    // among them follow the non-internal cleanup.
                    this.DeleteNodes(groupedAnimation.Animations.OfType<IBaseDataModel>().Reverse().ToList(), false);
                }

                var cameraDataModel = node as ICameraDataModel;
                if (cameraDataModel != null)
                {
                    // Scans the whole project for camera switch keyframes that reference this
                    // camera and deletes them first, also as non-internal.
                    var cameraSwitchKeyframes = dataProvider.Project.Traverse().OfType<ICameraSwitchKeyframeDm>()
                        .Where(keyframe => keyframe.Camera == cameraDataModel);
                    this.DeleteNodes(cameraSwitchKeyframes.OfType<IBaseDataModel>().ToList(), false);
                }

                // Dependents are unlinked before the node, so the node is the last of its group to
                // lose its references.
                foreach (IBaseDataModel dataModel in toDelete)
                {
                    DeleteDataModel(dataModel, isInternal);
                }
                DeleteDataModel(node, isInternal);
            }
        }

        private void RemovePartRefsFromDecals(IPartInstanceDataModel partInstance, IEnumerable<IDecalDataModel> allDecals)
        {
            // A decal attached to the part loses its animations through Delete, which opens
            // another composite command inside the current one, and then has Part set to null. A
            // decal that only lists the part among its OtherPartVariants has just that entry
            // removed.
            foreach (var decalDataModel in allDecals)
            {
                if (decalDataModel.Part == partInstance)
                {
                    this.Delete(decalDataModel.Animations);
                    changer.ChangeProperty<IPartInstanceDataModel>(decalDataModel, "Part", null);
                }
                else if (decalDataModel.OtherPartVariants.Contains(partInstance))
                {
                    changer.RemoveReference(decalDataModel, "OtherPartVariants", partInstance);
                }
            }
        }

        private void DeleteDataModel(IBaseDataModel dataModel, bool isInternal = false)
        {
            // Each pass takes the first model that points at dataModel. It sets every
            // single-valued property referencing dataModel to null, removes dataModel from every
            // collection property and then from the hidden references. The loop ends only when
            // WhoPointsAt yields nothing, so it relies on those steps removing every link the
            // parent holds.
            while (true)
            {
                var theoreticalParent = dataProvider.Project.WhoPointsAt(dataModel).FirstOrDefault();
                if (theoreticalParent == null)
                {
                    return;
                }

                foreach (var propertyName in theoreticalParent.PropertiesThatPointAt(dataModel).ToList())
                {
                    changer.ChangeProperty<IBaseDataModel>(theoreticalParent, propertyName, null);
                    // A part instance that loses its Material also gets UserAppliedMaterial reset
                    // to false.
                    if ((theoreticalParent as IPartInstanceDataModel) != null && String.Compare(propertyName, "Material") == 0)
                    {
                        changer.ChangeProperty(theoreticalParent, "UserAppliedMaterial", false);
                    }
                }

                foreach (var enumerableProperty in theoreticalParent.EnumerablePropertiesThatPointAt(dataModel).ToList())
                {
                    changer.RemoveReference(theoreticalParent, enumerableProperty, dataModel);
                }

                // This runs once for each referring parent, so a video texture with two referrers
                // is queued twice or cleared twice. A texture that nothing points at gets no file
                // cleanup at all. The cast gives null for other implementations of the interface.
                if (dataModel is IVideoTextureDataModel)
                {
                    var videoTextureDataModel = dataModel as VideoTextureDataModel;
                    if (!isInternal)
                    {
                        if (userSettings.EnableAutosave)
                        {
                            _deletedDataModels.Add(videoTextureDataModel);
                        }
                        else
                        {
                            ClearVideoData(videoTextureDataModel);
                        }
                    }
                }

                theoreticalParent.RemoveHiddenReferences(dataModel);
            }
        }

        private void ClearVideoData(VideoTextureDataModel videoTextureDataModel)
        {
            // A null argument, including one from a failed cast, does nothing.
            if (videoTextureDataModel == null)
            {
                return;
            }

            GC.Collect();
            GC.WaitForFullGCComplete();

            // Delete video
            if (!videoTextureDataModel.IsImageSequence &&
                videoTextureDataModel.VideoLocation.Contains(undoRedoDataProvider.ProjectDataStore.AssetStore.DirectoryPath))
            {
                // The video file is deleted only if it is not an image sequence, its path contains
                // the asset store directory, it exists and it is not locked. Its attributes are
                // set to Normal first because File.Delete fails on read-only files, and any
                // failure is swallowed.
                if (File.Exists(videoTextureDataModel.VideoLocation) && !FileHelpers.IsFileLocked(videoTextureDataModel.VideoLocation))
                {
                    try
                    {
                        File.SetAttributes(videoTextureDataModel.VideoLocation, FileAttributes.Normal);
                        File.Delete(videoTextureDataModel.VideoLocation);
                    }
                    catch (Exception)
                    {
                        // Ignored
                    }
                }
            }

            // Delete video frames
            if (Directory.Exists(videoTextureDataModel.FramesLocation) &&
                videoTextureDataModel.FramesLocation.Contains(undoRedoDataProvider.ProjectDataStore.AssetStore.DirectoryPath))
            {
                // The frames folder is deleted recursively, only when its path contains the asset
                // store directory. Unlike the video delete, a failure here throws out of the
                // method.
                Directory.Delete(videoTextureDataModel.FramesLocation, true);
            }

            // Delete all texture info and dds textures for all frames
            foreach (var frame in videoTextureDataModel.FramesTextureInfoDictionary)
            {
                // Each frame's texture is a .dds file in the asset folder root, named by the Guid
                // of its image handle.
                if (File.Exists(Path.Combine(undoRedoDataProvider.ProjectDataStore.AssetStore.DirectoryPath,
                    $"{frame.TextureConstructionInfo.ImageHandle.Guid}.dds")))
                {
                    // A locked .dds file makes this call throw, and any remaining frames are then
                    // left in place.
                    File.Delete(Path.Combine(undoRedoDataProvider.ProjectDataStore.AssetStore.DirectoryPath,
                        $"{frame.TextureConstructionInfo.ImageHandle.Guid}.dds"));
                }
            }
        }

        /// <summary>
        /// Moves each child joint up to the joint's own parent. The child's Position is multiplied
        /// by the joint's Position and its MeshOffset by the joint's MeshOffset, with the child's
        /// matrix on the left. A null joint does nothing.
        /// </summary>
        private void AssignAssociatedPartsToParentJointWithTransform(IPartInstanceDataModel parentJoint)
        {
            if (parentJoint == null)
            {
                return;
            }
            Matrix34 parentJointPos = parentJoint.Position;
            Matrix34 parentJointOffset = parentJoint.MeshOffset;
            foreach (var child in parentJoint.GetChildJoints())
            {
                changer.ChangeProperty(child, "Position", child.Position * parentJointPos);
                changer.ChangeProperty(child, "MeshOffset", child.MeshOffset * parentJointOffset);
                changer.ChangeProperty(child, "Parent", parentJoint.Parent);
            }
        }
    }
}
