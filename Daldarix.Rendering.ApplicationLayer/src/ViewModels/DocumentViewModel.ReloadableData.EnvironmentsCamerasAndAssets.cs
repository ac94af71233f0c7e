/*
 * Merges live-update import results into the open project. Environment backgrounds and backplates
 * go into the current scene, and animated cameras go into the current world, with their textures
 * and baked animations acquired as assets first. Incoming items are matched to existing ones by
 * name. An existing item is either overwritten property by property or, if it is marked as not
 * live-updatable, kept as it is. Every change to the project goes through the undo/redo manager,
 * so it can be undone. A further helper removes childless part instances from a model, walking
 * upward through their parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Daldarix.Common.Animation.AnimationCore;
using Daldarix.Common.Asset;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Import.Processors;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Animation;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.PlugIns;
using Daldarix.Common.Project;
using Daldarix.Exchange;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Clipboard;
using Daldarix.LorbeTra.Export;
using Daldarix.LorbeTra.Manipulate;
using Daldarix.LorbeTra.ProjectDrawing;
using Daldarix.VizBoost.Common;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public partial class DocumentViewModel : BaseViewModel
    {
        #region Enums
        /// <summary>
        /// Disable is 2 and Invisible is 1, and no member is defined for 0, so a
        /// default-initialised NodeStatus holds an unnamed value.
        /// </summary>
        public enum NodeStatus
        {
            Disable = 2,
            Invisible = 1,
        }
        #endregion

        #region Structs
        /// <summary>
        /// Groups one file queued for import with the model instance and model sets that come from
        /// it, plus a flag carried alongside them.
        /// </summary>
        internal struct ImportableFile
        {
            public string Filename;
            public IModelInstanceDataModel Model;
            public List<IModelSetDataModel> ModelSetsList;
            public bool IgnoreFileCheckAndSubAssemblies;
        }
        #endregion

        public partial class ReloadableData
        {
            /// <summary>
            /// The list reference is readonly, but its contents can still be added to and cleared.
            /// </summary>
            private readonly List<LiveUpdateRequestResults> _results = new List<LiveUpdateRequestResults>();
            /// <summary>
            /// Internal and readonly: other code in the assembly may fill or empty this queue, but
            /// cannot replace the list itself.
            /// </summary>
            internal readonly List<ImportableFile> ImportFiles = new List<ImportableFile>();

            /// <summary>
            /// Applies the environment part of one result to the current scene. Backgrounds are
            /// handled first, then backplates. Each incoming item either overwrites a same-named
            /// existing item, keeps a same-named item marked not live-updatable, or is added as
            /// new. In every case that item becomes current, so across several incoming items the
            /// last one processed stays current.
            /// </summary>
            private void ModifyEnvironment(LiveUpdateRequestResults result, IUndoRedoManager undoRedoManager, IDataProvider dataProvider,
                IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IImportSession importSession, IProjectCurrents projectCurrents)
            {
                // A result without a new active scene carries no environment, so nothing here
                // changes.
                if (result.NewActiveScene == null)
                {
                    return;
                }

                var activeScene = projectCurrents.CurrentScene;
                // Without a current scene there is nothing to attach backgrounds or backplates to,
                // so the whole environment update is skipped.
                if (activeScene == null)
                {
                    logger.Warn("There is no currently active Scene in the project! Skipping update of Environment.");
                    return;
                }

                // Only a warning: every background is still processed, and because each one is
                // made current in turn, only the last stays current.
                if (result.NewActiveScene.Backgrounds.Count() > 1)
                {
                    logger.Warn("The importer has provided multiple environments! They will be added to the project, however only the last one will be activated!");
                }

                // Modify backgrounds
                foreach (var newBackgroundDm in result.NewActiveScene.Backgrounds)
                {
                    // The texture is acquired and added to the inventory before matching. This
                    // happens even when a locked existing background is kept below.
                    ImportTexture(newBackgroundDm.Texture, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);

                    IBackgroundDataModel foundExistingBackgroundDm = null;
                    foreach (var originalBackgroundDm in activeScene.Backgrounds)
                    {
                        // Check if name is same
                        if (newBackgroundDm.Name.Equals(originalBackgroundDm.Name))
                        {
                            // A background that cannot be live-updated is left untouched, but it
                            // still becomes the current background below.
                            if (!originalBackgroundDm.CanBeLiveUpdated)
                            {
                                logger.Debug("Found existing HDRI Background \"" + originalBackgroundDm.Name +
                                             "\", but user already made changes. Not updating/adding!.");
                                foundExistingBackgroundDm = originalBackgroundDm;
                                break;
                            }

                            // replace it
                            logger.Debug("Replacing HDRI background \"" + originalBackgroundDm.Name + "\".");
                            // Each property is written as its own undoable change on the existing
                            // background object, so references to that object stay valid.
                            undoRedoManager.ChangeProperty(originalBackgroundDm, nameof(BackgroundDataModel.Texture), newBackgroundDm.Texture);
                            undoRedoManager.ChangeProperty(originalBackgroundDm, nameof(BackgroundDataModel.BackgroundColor), newBackgroundDm.BackgroundColor);
                            undoRedoManager.ChangeProperty(originalBackgroundDm, nameof(BackgroundDataModel.BackgroundType), newBackgroundDm.BackgroundType);
                            undoRedoManager.ChangeProperty(originalBackgroundDm, nameof(BackgroundDataModel.Rotation), newBackgroundDm.Rotation);
                            undoRedoManager.ChangeProperty(originalBackgroundDm, nameof(BackgroundDataModel.Texture), newBackgroundDm.Texture);
                            undoRedoManager.ChangeProperty(originalBackgroundDm, nameof(BackgroundDataModel.FlipImageX), newBackgroundDm.FlipImageX);
                            undoRedoManager.ChangeProperty(originalBackgroundDm, nameof(BackgroundDataModel.ShowInEnvironmentOnly), newBackgroundDm.ShowInEnvironmentOnly);
                            foundExistingBackgroundDm = originalBackgroundDm;
                            break;
                        }
                    }
                    // No name matched, so the incoming background itself is added to the scene and
                    // used from here on.
                    if (foundExistingBackgroundDm == null)
                    {
                        logger.Debug("HDRI background is new: \"" + newBackgroundDm.Name + "\". Activating as selected!");
                        undoRedoManager.AddReference(activeScene, nameof(activeScene.Backgrounds), newBackgroundDm);
                        foundExistingBackgroundDm = newBackgroundDm;
                    }
                    // This is set inside the loop. With incoming backgrounds A then B, A is made
                    // current first and then B replaces it.
                    projectCurrents.CurrentBackground = foundExistingBackgroundDm;
                }

                // Modify backplates
                if (result.NewActiveScene.BackgroundPlates.Count() > 1)
                {
                    // As with backgrounds, every backplate is processed and the last one processed
                    // ends up current.
                    logger.Warn("The importer has provided multiple backplates! They will be added to the project, however only the last one will be activated!");
                }
                foreach (var newBackplateDm in result.NewActiveScene.BackgroundPlates)
                {
                    // Backplate textures are acquired and added to the inventory up front, the
                    // same way as background textures.
                    ImportTexture(newBackplateDm.Texture, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);

                    IBackgroundPlateDataModel activeBackplate = null;

                    foreach (var originalBackplateDm in activeScene.BackgroundPlates)
                    {
                        // Check if name is same
                        if (newBackplateDm.Name.Equals(originalBackplateDm.Name))
                        {
                            if (!originalBackplateDm.CanBeLiveUpdated)
                            {
                                logger.Debug("Found existing backplate \"" + originalBackplateDm.Name +
                                             "\", but user already made changes. Not updating/adding!");
                                activeBackplate = originalBackplateDm;
                                break;
                            }

                            // replace it
                            logger.Debug("Replacing backplate \"" + originalBackplateDm.Name + "\".");
                            // Only the texture and its texture operations are copied onto an
                            // existing backplate; its other properties keep their values.
                            undoRedoManager.ChangeProperty(originalBackplateDm, nameof(BackgroundPlateDataModel.Texture), newBackplateDm.Texture);
                            undoRedoManager.ChangeProperty(originalBackplateDm, nameof(BackgroundPlateDataModel.TextureOperations), newBackplateDm.TextureOperations);
                            activeBackplate = originalBackplateDm;
                            break;
                        }
                    }
                    // A backplate with no matching name is added to the scene. Its
                    // CanBeLiveUpdated flag is then set true, so later updates can overwrite it.
                    // The cast requires the concrete BackgroundPlateDataModel type and throws
                    // InvalidCastException for any other implementation.
                    if (activeBackplate == null)
                    {
                        logger.Debug("Backplate is new: \"" + newBackplateDm.Name + "\". Activating as selected!");
                        undoRedoManager.AddReference(activeScene, nameof(activeScene.BackgroundPlates), newBackplateDm);
                        activeBackplate = newBackplateDm;
                        ((BackgroundPlateDataModel)newBackplateDm).CanBeLiveUpdated = true;
                    }
                    projectCurrents.CurrentBackgroundPlate = activeBackplate;
                }
                // If a result brings backgrounds but no backplates, the current backplate is
                // cleared, so a plate from an earlier update is no longer current. A result with
                // neither leaves both current values unchanged.
                if (result.NewActiveScene.Backgrounds.Any() && !result.NewActiveScene.BackgroundPlates.Any())
                {
                    projectCurrents.CurrentBackgroundPlate = null;
                }
            }

            /// <summary>
            /// Handles only cameras that carry animations; cameras without animations in the result
            /// are ignored here. A camera not yet in the current world is added together with its
            /// animations. For an existing camera, its old animations are first detached from their
            /// groups and from the camera, and then the new animations are attached to the camera
            /// and to the current animation set.
            /// </summary>
            private void ModifyAnimatedCameras(LiveUpdateRequestResults result, IUndoRedoManager undoRedoManager,
                IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IImportSession importSession, IProjectCurrents projectCurrents, IAnimationDataProvider animationDataProvider)
            {
                var cameras = result.NewCameras.Where(cam => cam.Animations.Any());
                foreach (var newCameraDm in cameras)
                {
                    // Names are compared case-insensitively with the invariant culture. If several
                    // world cameras share a name, only the first one is updated.
                    var foundOriginalCamera = projectCurrents.CurrentWorld.Cameras.FirstOrDefault(cam => String.Equals(cam.Name, newCameraDm.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (foundOriginalCamera == null)
                    {
                        //Camera does not exist yet. Add it
                        logger.Debug("Adding new animated camera:" + newCameraDm.Name);

                        // The new camera already holds its animations, so they are only added to
                        // the current animation set and not to the camera again.
                        undoRedoManager.AddReference(projectCurrents.CurrentWorld, nameof(IWorldDataModel.Cameras), newCameraDm);
                        foreach (var animationDm in newCameraDm.Animations)
                        {
                            ImportAnimationData(animationDm, projectAssetAcquisitionManager, importSession);
                            undoRedoManager.AddReference(projectCurrents.CurrentAnimationSet, nameof(IGroupedAnimationDm.Animations), animationDm);
                        }
                    }
                    else
                    {
                        logger.Debug("Found existing camera, updating animation: " + newCameraDm.Name);
                        //Camera exists. Replace animations within.
                        foreach (var originalAnimDm in foundOriginalCamera.Animations.ToList())
                        {
                            var originalGrouping = originalAnimDm.Parent;
                            if (originalGrouping != null)
                            {
                                undoRedoManager.RemoveReference(originalGrouping, nameof(IGroupedAnimationDm.Animations), originalAnimDm);
                            }
                            else
                            {
                                // If the animation has no parent group, every animation set of
                                // every world is searched through its mapped document data model,
                                // and the animation is removed from the first set that contains
                                // it. If no set contains it, it is only detached from the camera.
                                foreach (var originalAnimSet in animationDataProvider.Project.Worlds
                                    .SelectMany(x => x.AnimationSets).ToList())
                                {
                                    var originalAnimSetDm = animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimationSetDataModel>(originalAnimSet);
                                    if (originalAnimSetDm.Animations.Contains(originalAnimDm))
                                    {
                                        undoRedoManager.RemoveReference(originalAnimSetDm, nameof(IGroupedAnimationDm.Animations), originalAnimDm);
                                        break;
                                    }
                                }
                            }
                            undoRedoManager.RemoveReference(foundOriginalCamera, nameof(IAnimatableDataModel.Animations), originalAnimDm);
                        }
                        // The new animations are attached both to the existing camera and to the
                        // current animation set, whichever set held the old ones.
                        foreach (var animationDm in newCameraDm.Animations)
                        {
                            ImportAnimationData(animationDm, projectAssetAcquisitionManager, importSession);
                            undoRedoManager.AddReference(foundOriginalCamera, nameof(IAnimatableDataModel.Animations), animationDm);
                            undoRedoManager.AddReference(projectCurrents.CurrentAnimationSet, nameof(IGroupedAnimationDm.Animations), animationDm);
                        }
                    }
                }
            }

            /// <summary>
            /// Acquires each of the material's seven maps (ImportTexture skips null ones) and then
            /// adds the material to the project inventory, all as undoable steps.
            /// </summary>
            private void ImportMaterial(IInventoryMaterialDataModel material, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IImportSession importSession, IUndoRedoManager undoRedoManager, IDataProvider dataProvider)
            {
                ImportTexture(material.AnisotropicMap, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);
                ImportTexture(material.BumpMap, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);
                ImportTexture(material.DiffuseMap, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);
                ImportTexture(material.SpecularMap, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);
                ImportTexture(material.TransparencyMap, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);
                ImportTexture(material.MetallicMap, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);
                ImportTexture(material.RoughnessMap, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);

                undoRedoManager.AddReference(dataProvider.Project.Inventory, nameof(IInventoryDataModel.Materials), material);
            }

            /// <summary>
            /// Acquires the texture's asset data through the import session, then adds the texture
            /// to the inventory. Progress is reported to a DummyProgressState. A null texture is a
            /// no-op, so callers can pass optional maps directly.
            /// </summary>
            private void ImportTexture(IInventoryTextureDataModel texture, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IImportSession importSession, IUndoRedoManager undoRedoManager, IDataProvider dataProvider)
            {
                if (texture != null)
                {
                    projectAssetAcquisitionManager.AcquireAssets(importSession,
                        new List<IInventoryTextureDataModel> { texture }, new DummyProgressState());
                    undoRedoManager.AddReference(dataProvider.Project.Inventory, nameof(IInventoryDataModel.Textures), texture);
                }
            }

            /// <summary>
            /// Only baked animations get their assets acquired. Other animation kinds pass through
            /// unchanged, and nothing is added to the inventory here.
            /// </summary>
            private void ImportAnimationData(IAnimationDataModel animDm, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IImportSession importSession)
            {
                if (animDm is IBakedAnimationDataModel bakedAnimDm)
                {
                    projectAssetAcquisitionManager.AcquireAssets(importSession, new List<IBakedAnimationDataModel> { bakedAnimDm },
                        new DummyProgressState());
                }
            }

            /// <summary>
            /// Walks from the given part up through its parents, removing each part from the
            /// model's Parts. The walk stops at the first part that has child joints, which is kept
            /// along with all its ancestors, or at a null parent. Example: for a chain C under B
            /// under A where B has child joints, only C is removed. removedParts is shared between
            /// calls, so a part reached again is not removed twice.
            /// </summary>
            private void DeletePartInstanceRecursive(IPartInstanceDataModel part, IModelInstanceDataModel model, IUndoRedoManager undoRedoManager, List<IPartInstanceDataModel> removedParts)
            {
                IPartInstanceDataModel iterationPart = part;
                while (iterationPart != null)
                {
                    if (iterationPart.GetChildJoints().Any())
                    { break; }

                    var tmpPart = iterationPart;
                    // The parent is read before the removal below. The explicit cast throws if a
                    // parent reached before the stop point is not a part instance.
                    iterationPart = (IPartInstanceDataModel)iterationPart.Parent;

                    if (!removedParts.Contains(tmpPart))
                    {
                        undoRedoManager.RemoveReference(model, nameof(IModelInstanceDataModel.Parts), tmpPart);
                        removedParts.Add(tmpPart);
                    }
                }
            }
        }
    }
}
