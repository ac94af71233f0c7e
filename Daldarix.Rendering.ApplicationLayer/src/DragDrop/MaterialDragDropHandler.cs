/*
 * Handles dragging materials into the viewport. The dragged item can be an inventory material
 * model (passed directly or as a one-item node list), material package files on disk, or web file
 * view models. BeginDrag records what is being dragged. UpdateDrag picks the part or decal under
 * the cursor and, when preview is enabled, assigns the material for the time being, undoing that
 * through the undo manager when the target changes or the cursor leaves. ExecuteDrop reverses any
 * preview and makes the real assignment inside one composite command, or only imports the files
 * when no target is picked. EndDrag clears the drag state and removes a preview import.
 */
namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    using Daldarix.Common.AppFramework;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.DataModel.Clipboard;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.UI;
    using Daldarix.Common.Interfaces.ViewModels;
    using Daldarix.LocalizationResources.ApplicationLayerResources;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.Presentation.BasicControls.DragAndDrop;
    using Daldarix.LorbeTra.Manipulate.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Provides materials DragAndDrop input.
    /// </summary>
    public class MaterialDragDropHandler : IDragDropHandler
    {
        private readonly IContext context;
        private readonly IDrawControlPicker drawControlPicker;
        private readonly IDragDropTargetManager dragDropTargetManager;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IViewportViewModel viewportViewModel;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IUserSettings userSettings;
        private readonly IFeatureSettings featureSettings;

        /// <summary>
        /// Set by BeginDrag when the FileDrop data is an IFileViewModel array. Web files never take
        /// part in preview; they are only assigned or imported on drop.
        /// </summary>
        private List<IWebFileViewModel> materialWebFileBeingDragged;
        /// <summary>
        /// Comes from the typed material format or from a one-element node list. The node-list case
        /// uses an `as` cast, so the field is null when that element is not a material.
        /// </summary>
        private IInventoryMaterialDataModel materialBeingDragged;
        /// <summary>
        /// Paths from a FileDrop string array. Preview runs only when exactly one path is present,
        /// so multi-file drags just record the target.
        /// </summary>
        private List<string> materialFilePathBeingDragged;
        /// <summary>
        /// The part instance or decal under the cursor, as returned by
        /// GetMappedDataModelAnimationToDocument for the picked node. It is null while the cursor
        /// is over nothing assignable, which sends ExecuteDrop to its import-only branch.
        /// </summary>
        private IBaseDataModel materialBeingDroppedOn;
        private IInventoryMaterialDataModel materialBeingReplaced;
        /// <summary>
        /// The material imported from the single dragged file for preview, kept so that hovering
        /// over further targets reuses it instead of importing again.
        /// </summary>
        private IInventoryMaterialDataModel materialFileBeingDragged;
        /// <summary>
        /// The path that materialFileBeingDragged was imported from. ApplyMaterialTemporarily
        /// compares against it to decide whether a new import is needed.
        /// </summary>
        private string strMaterialFileBeingDragged;

        /// <summary>
        /// True once a preview assignment has been attempted and not yet reversed. Every reversal
        /// path checks it before calling UndoSingle, so no unrelated undo entry is popped.
        /// </summary>
        private bool materialIsBeingReplaced;
        /// <summary>
        /// The composite command recorded while importing the preview file. DeleteTempAddedMaterial
        /// undoes it to take the import back out.
        /// </summary>
        private IUndoRedoCommand tmpMaterialAddedCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:MaterialDragDropHandler"/> class.
        /// </summary>
        public MaterialDragDropHandler(
            IContext context,
            IDrawControlPicker drawControlPicker,
            IDragDropTargetManager dragDropTargetManager,
            IUndoRedoManager undoRedoManager,
            IViewportViewModel viewportViewModel,
            IAnimationDataProvider animationDataProvider,
            IUserSettings userSettings,
            IComposerProductSettings productSettings)
        {
            this.context = context;
            this.drawControlPicker = drawControlPicker;
            this.animationDataProvider = animationDataProvider;
            this.viewportViewModel = viewportViewModel;
            this.dragDropTargetManager = dragDropTargetManager;
            this.undoRedoManager = undoRedoManager;
            this.userSettings = userSettings;
            this.featureSettings = productSettings.FeatureSettings;
        }

        /// <summary>
        /// Determine if given data object is supported.
        /// </summary>
        /// <param name="dataObject">Object to evaluate.</param>
        /// <returns>True if supported.</returns>
        public bool CanHandleDataObject(IDataObject dataObject)
        {
            if (dataObject.GetDataPresent(typeof(IInventoryMaterialDataModel).FullName))
            {
                return true;
            }

            // A node list is accepted only with exactly one element that is a material. For
            // example, a two-node list returns false even if both nodes are materials.
            if (dataObject.GetDataPresent("BaseNodeList") &&
                dataObject.GetData("BaseNodeList") is IList<IBaseDataModel> data &&
                data.Count == 1)
            {
                return data[0] is IInventoryMaterialDataModel;
            }

            return false;
        }

        /// <inheritdoc/>
        public bool CanHandleFile(string file)
        {
            // A null or empty path returns false before the extension check is reached.
            return !string.IsNullOrEmpty(file) && DaldarixFileOperations.ContainsDaldarixMaterialPackageFileExtension(file);
        }

        /// <inheritdoc/>
        public bool CanHandleFiles(string[] files)
        {
            // Every path must be a material package. An empty array yields true because All holds
            // vacuously.
            return files.All(CanHandleFile);
        }

        /// <summary>
        /// Test if the DataObject is the thing acting as the target of the drag/drop handler.
        /// </summary>
        /// <param name="dataObject">Object to evaluate.</param>
        /// <returns>IsActiveDrag return value.</returns>
        public DragDropEffects BeginDrag(IDataObject dataObject)
        {
            // These flags are set before any format check, so they stay set even when None is
            // returned.
            this.viewportViewModel.IsActiveDropTarget = true;
            this.viewportViewModel.ShowDarkeningMask = false;

            // Formats are tried in order: typed material, then node list, then FileDrop, and the
            // first one present decides the result. A node list whose count is not one returns
            // None without looking at files.
            if (dataObject.GetDataPresent(typeof(IInventoryMaterialDataModel).FullName))
            {
                var data = dataObject.GetData(typeof(IInventoryMaterialDataModel).FullName);
                this.materialBeingDragged = data as IInventoryMaterialDataModel;

                return DragDropEffects.Link;
            }
            else if (dataObject.GetDataPresent("BaseNodeList"))
            {
                if (dataObject.GetData("BaseNodeList") is IList<IBaseDataModel> data && data.Count == 1)
                {
                    this.materialBeingDragged = data[0] as IInventoryMaterialDataModel;

                    return DragDropEffects.Link;
                }
            }
            else if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                var data = dataObject.GetData(DataFormats.FileDrop, true);

                if (data is string[] filePaths && filePaths.Any())
                {
                    this.materialFilePathBeingDragged = filePaths.ToList();

                    return DragDropEffects.Link;
                }
                else if (data is IFileViewModel[] fileViewModels)
                {
                    // Cast throws if any element is not an IWebFileViewModel; the list is stored
                    // before the downloading check.
                    this.materialWebFileBeingDragged = fileViewModels.Cast<IWebFileViewModel>().ToList();
                    if (this.materialWebFileBeingDragged.Any(d => d.IsDownloading))
                    {
                        this.viewportViewModel.Context.Get<global::Daldarix.Common.Interfaces.UI.INotifications>().Show(ApplicationLayerResource.PAL_Asset_Download, NotificationButtons.OK, NotificationTypes.AssetInformation);
                        return DragDropEffects.None;
                    }

                    return DragDropEffects.Link;
                }
            }

            return DragDropEffects.None;
        }

        /// <summary>
        /// Preview needs both the user setting and the product feature flag. If either is false,
        /// UpdateDrag only tracks the target and ExecuteDrop makes the assignment directly.
        /// </summary>
        private bool UseMaterialAssignmentPreview
        {
            get
            {
                return this.userSettings.PreviewMaterialAssignment && this.featureSettings.SupportsMaterialAssignmentPreview;
            }
        }

        /// <summary>
        /// Find pickable object under mouse cursor.
        /// </summary>
        /// <param name="point">Cursor's current location.</param>
        /// <returns>UpdateDrag return value.</returns>
        public DragDropEffects UpdateDrag(Point point)
        {
            // Picking is done in part mode, and the result is mapped to the document-side model.
            // Only part instances and decals count as targets and return Copy; anything else falls
            // through and returns Link.
            var pickedNode = this.drawControlPicker.Pick(point, SelectingModes.Part);
            var pickedAnimationNode = this.animationDataProvider.GetMappedDataModelAnimationToDocument<IBaseDataModel>(pickedNode);
            if (pickedAnimationNode != null)
            {
                if (pickedAnimationNode is IPartInstanceDataModel || pickedAnimationNode is IDecalDataModel)
                {
                    if (this.UseMaterialAssignmentPreview)
                    {
                        // Preview is possible only for an inventory material or exactly one file
                        // path. Other drags just remember the target.
                        if (this.materialBeingDragged != null || (this.materialFilePathBeingDragged != null && this.materialFilePathBeingDragged.Count == 1))
                        {
                            // Staying over the same target does nothing, so cursor moves within
                            // one part do not reapply the material on every call.
                            if (pickedAnimationNode != this.materialBeingDroppedOn)
                            {
                                // The previous preview is undone before a new one is applied, so
                                // UndoSingle pops the old assignment and not the new one. Example:
                                // moving from part A to part B undoes A's preview and then assigns
                                // to B.
                                if (this.materialBeingDroppedOn != null && this.materialIsBeingReplaced)
                                {
                                    this.ApplyMaterialTemporarily(true);
                                }

                                this.materialBeingDroppedOn = pickedAnimationNode;
                                if (this.materialBeingDragged != null)
                                {
                                    // If the target already carries this material, no preview is
                                    // made. The flag stays false, so nothing is undone later.
                                    if (!this.IsMaterialSame(this.materialBeingDroppedOn, this.materialBeingDragged))
                                    {
                                        this.ApplyMaterialTemporarily(false);
                                    }
                                }
                                else if (this.materialFilePathBeingDragged != null && this.materialFilePathBeingDragged.Count == 1)
                                {
                                    this.ApplyMaterialTemporarily(false);
                                }
                            }
                        }
                        else
                        {
                            this.materialBeingDroppedOn = pickedAnimationNode;
                        }
                    }
                    else
                    {
                        this.materialBeingDroppedOn = pickedAnimationNode;
                    }

                    return DragDropEffects.Copy;
                }
            }

            // The cursor is over no valid target, so any active preview is reversed and the target
            // is forgotten. A drop here then only imports the files.
            if (this.UseMaterialAssignmentPreview)
            {
                if (this.materialBeingDroppedOn != null)
                {
                    if (this.materialIsBeingReplaced)
                    {
                        if (this.materialBeingDragged != null || (this.materialFilePathBeingDragged != null && this.materialFilePathBeingDragged.Count == 1))
                        {
                            this.ApplyMaterialTemporarily(true);
                        }
                    }

                    this.materialBeingDroppedOn = null;
                }
            }
            else
            {
                this.materialBeingDroppedOn = null;
            }

            return DragDropEffects.Link;
        }

        /// <summary>
        /// Maps the document-side target back to its animation model and stores its current
        /// material, or null if it has none. Targets that are neither part instances nor decals
        /// leave the field unchanged.
        /// </summary>
        private void AssignMaterialBeingReplaced()
        {
            IDecalDataModel decalDataModel =
                    this.materialBeingDroppedOn as IDecalDataModel;
            IPartInstanceDataModel partInstanceDataModel = this.materialBeingDroppedOn as IPartInstanceDataModel;

            if (partInstanceDataModel != null)
            {
                var animationPart = this.animationDataProvider.GetMappedDataModelDocumentToAnimation<IPartInstanceDataModel>(partInstanceDataModel);
                if (animationPart.Material != null)
                {
                    this.materialBeingReplaced = animationPart.Material;
                }
                else
                {
                    this.materialBeingReplaced = null;
                }
            }
            else if (decalDataModel != null)
            {
                var animationPart = this.animationDataProvider.GetMappedDataModelDocumentToAnimation<IDecalDataModel>(decalDataModel);
                if (animationPart.Material != null)
                {
                    this.materialBeingReplaced = animationPart.Material;
                }
                else
                {
                    this.materialBeingReplaced = null;
                }
            }
        }

        /// <summary>
        /// With false, the dragged material is assigned to the current target as an undoable step.
        /// With true, that step is reversed with UndoSingle. Exceptions are logged and swallowed,
        /// so a failed preview does not end the drag.
        /// </summary>
        private void ApplyMaterialTemporarily(bool reverseTempAction)
        {
            if (this.materialBeingDroppedOn == null)
            {
                return;
            }

            try
            {
                if (!reverseTempAction)
                {
                    AssignMaterialBeingReplaced();

                    // Cleared here and set just before each assignment, so a later reversal runs
                    // UndoSingle only when an assignment was attempted, even when it throws.
                    materialIsBeingReplaced = false;

                    if (this.materialBeingDragged != null)
                    {
                        this.viewportViewModel.CancelAllRenders(true);

                        materialIsBeingReplaced = true;
                        this.dragDropTargetManager.DropMaterial(this.context, this.materialBeingDragged, this.materialBeingDroppedOn);
                    }
                    else if (this.materialFilePathBeingDragged != null)
                    {
                        if (this.materialFilePathBeingDragged.Count == 1)
                        {
                            this.viewportViewModel.CancelAllRenders(true);

                            // The file is imported only when its path differs from the last
                            // imported one. Example: hovering over part A imports the file and
                            // records the command; moving on to part B skips the import and reuses
                            // materialFileBeingDragged.
                            if (this.materialFilePathBeingDragged[0] != this.strMaterialFileBeingDragged)
                            {
                                this.strMaterialFileBeingDragged = this.materialFilePathBeingDragged[0];
                                if (File.Exists(this.strMaterialFileBeingDragged))
                                {
                                    // The import is wrapped in a composite command so that
                                    // DeleteTempAddedMaterial can undo the whole import as one
                                    // unit. TheCommand is read inside the using block, while the
                                    // helper is still alive.
                                    using (ICompositeCommandHelper helper = this.undoRedoManager.BeginCompositeCommand())
                                    {
                                        this.materialFileBeingDragged = this.dragDropTargetManager.DropMaterialFile(this.strMaterialFileBeingDragged);
                                        this.tmpMaterialAddedCommand = helper.TheCommand;
                                        // The import produced nothing, so no assignment follows.
                                        // strMaterialFileBeingDragged is already set, so later
                                        // calls for the same path skip both the import and the
                                        // assignment.
                                        if (this.materialFileBeingDragged == null)
                                        {
                                            this.materialIsBeingReplaced = false;
                                            return;
                                        }
                                    }
                                }
                            }

                            if (this.materialFileBeingDragged != null)
                            {
                                if (File.Exists(this.strMaterialFileBeingDragged))
                                {
                                    materialIsBeingReplaced = true;
                                    this.dragDropTargetManager.DropMaterial(this.context, this.materialFileBeingDragged, this.materialBeingDroppedOn);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The flag is cleared before the undo, so an exception from UndoSingle cannot
                    // lead to a second undo on a later call.
                    this.materialIsBeingReplaced = false;
                    this.viewportViewModel.CancelAllRenders(true);

                    this.undoRedoManager.UndoSingle();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error in ApplyMaterialTemporarily.  Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Assign material to picked drawControl.
        /// </summary>
        /// <param name="e">DragEvenArgs.  E.OriginalSource will be the FrameworkElement originating the event.</param>
        /// <param name="point">Cursor's current location.</param>
        public void ExecuteDrop(DragEventArgs e, Point point)
        {
            // If any dragged path no longer exists on disk, the drop is dropped entirely. A null
            // path list skips this check.
            if (this.materialFilePathBeingDragged != null)
            {
                foreach (var mf in materialFilePathBeingDragged)
                {
                    if (!File.Exists(mf))
                    {
                        return;
                    }
                }
            }

            // With no picked target, the files are only imported, all under one composite command,
            // so a single undo removes them all.
            if (this.materialBeingDroppedOn == null)
            {
                if (this.materialFilePathBeingDragged != null)
                {
                    using (ICompositeCommandHelper helper = this.undoRedoManager.BeginCompositeCommand())
                    {
                        if (this.UseMaterialAssignmentPreview)
                        {
                            // The file already imported for preview is skipped so it is not
                            // imported twice. The preview fields are then cleared so that EndDrag
                            // does not delete the import that is being kept.
                            this.materialFilePathBeingDragged.ForEach((mf) =>
                            {
                                if (this.strMaterialFileBeingDragged != null)
                                {
                                    if (mf != this.strMaterialFileBeingDragged)
                                    {
                                        this.dragDropTargetManager.DropMaterialFile(mf);
                                    }
                                }
                                else
                                {
                                    this.dragDropTargetManager.DropMaterialFile(mf);
                                }
                            });

                            this.materialFileBeingDragged = null;
                            this.strMaterialFileBeingDragged = null;
                        }
                        else
                        {
                            this.materialFilePathBeingDragged.ForEach((mf) =>
                            {
                                this.dragDropTargetManager.DropMaterialFile(mf);
                            });
                        }
                    }
                }
                else if (this.materialWebFileBeingDragged != null)
                {
                    using (ICompositeCommandHelper helper = this.undoRedoManager.BeginCompositeCommand())
                    {
                        this.dragDropTargetManager.DropMaterialFiles(this.materialWebFileBeingDragged);
                    }
                }
            }
            else
            {
                // The preview is reversed before the real assignment, so the undo history ends up
                // with only the composite command below.
                if (this.materialIsBeingReplaced)
                {
                    this.ApplyMaterialTemporarily(true);
                }

                // The preview import of the matching file is removed here. That file is imported
                // again by DropMaterialFile(target, path) inside the composite command, keeping
                // the whole drop in one undo step.
                if (this.materialFilePathBeingDragged != null)
                {
                    this.materialFilePathBeingDragged.ForEach((x) =>
                    {
                        if (x == this.strMaterialFileBeingDragged)
                        {
                            this.DeleteTempAddedMaterial();
                        }
                    });
                }

                // if materials are the same, just end.  Leave as soon as possible.
                if (this.materialBeingDragged != null && this.IsMaterialSame(this.materialBeingDroppedOn, this.materialBeingDragged))
                {
                    this.materialBeingDroppedOn = null;

                    return;
                }

                // One composite command covers the whole assignment, so a single undo reverts the
                // drop. Web files take priority, then the inventory material, then the file paths.
                using (ICompositeCommandHelper helper = this.undoRedoManager.BeginCompositeCommand())
                {
                    //// assign the material to the picked drawControl
                    if (this.materialWebFileBeingDragged != null)
                    {
                        this.dragDropTargetManager.DropMaterialFiles(this.context, this.materialBeingDroppedOn, this.materialWebFileBeingDragged);
                    }
                    else if (this.materialBeingDragged != null)
                    {
                        this.dragDropTargetManager.DropMaterial(this.context, this.materialBeingDragged, this.materialBeingDroppedOn);
                    }
                    else if (this.materialFilePathBeingDragged != null)
                    {
                        this.materialFilePathBeingDragged.ForEach((x) =>
                        {
                            this.dragDropTargetManager.DropMaterialFile(this.materialBeingDroppedOn, x);
                        });
                    }

                    // Clearing the target stops EndDrag from reversing a preview that has already
                    // been reversed.
                    this.materialBeingDroppedOn = null;
                }
            }
        }

        /// <summary>
        /// Both the target and the material are mapped to their animation-side models and compared
        /// by reference. A target that is neither a part instance nor a decal has no assigned
        /// material, so the result is true only if the mapped material is also null.
        /// </summary>
        private bool IsMaterialSame(IBaseDataModel part, IInventoryMaterialDataModel material)
        {
            IInventoryMaterialDataModel assignedMaterial = null;

            IBaseDataModel animationPart = this.animationDataProvider.GetMappedDataModelDocumentToAnimation<IBaseDataModel>(part);
            IInventoryMaterialDataModel animationMaterial = this.animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryMaterialDataModel>(material);

            if (animationPart is IPartInstanceDataModel)
            {
                assignedMaterial = (animationPart as IPartInstanceDataModel).Material;
            }
            else if (animationPart is IDecalDataModel)
            {
                assignedMaterial = (animationPart as IDecalDataModel).Material;
            }

            return assignedMaterial == animationMaterial;
        }

        /// <summary>
        /// If the import recorded no composite command, the material is deleted directly; otherwise
        /// the composite command is undone. Either way the preview fields are reset, so the next
        /// preview imports the file afresh.
        /// </summary>
        private void DeleteTempAddedMaterial()
        {
            //// delete the temp material
            if (this.materialFileBeingDragged != null)
            {
                if (this.tmpMaterialAddedCommand == null)
                {
                    this.dragDropTargetManager.DeleteMaterial(this.materialFileBeingDragged);
                }
                else
                {
                    this.undoRedoManager.UndoCompositeCommand(this.tmpMaterialAddedCommand);
                }

                this.strMaterialFileBeingDragged = null;
                this.materialFileBeingDragged = null;
                this.tmpMaterialAddedCommand = null;
            }
        }

        /// <summary>
        /// Set drag and drop to no longer the Active Drop Target.
        /// </summary>
        public void EndDrag()
        {
            // The drag sources are cleared whatever happened. Under preview, any active preview is
            // reversed first and then its import is removed; without preview, only the target
            // needs clearing.
            this.materialWebFileBeingDragged = null;
            this.materialBeingDragged = null;
            this.materialFilePathBeingDragged = null;

            if (this.UseMaterialAssignmentPreview)
            {
                if (this.materialBeingDroppedOn != null && this.materialIsBeingReplaced)
                {
                    this.ApplyMaterialTemporarily(true);
                    this.materialBeingDroppedOn = null;
                }

                if (this.materialFileBeingDragged != null)
                {
                    this.DeleteTempAddedMaterial();
                }
            }
            else
            {
                this.materialBeingDroppedOn = null;
            }
        }
    }
}
