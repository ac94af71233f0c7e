/*
 * Lets a viewport drop place a decal onto a part instance. The decal can arrive under the decal
 * data model format or as a one-element node list. BeginDrag stores the decal, and UpdateDrag
 * picks what lies under the pointer on each move and keeps it when it is a part instance.
 * ExecuteDrop needs both a decal and a part, then hands the decal and a screen point to the target
 * manager inside a composite undo command and a progress job. A successful drop of a video texture
 * decal also asks the animation command handlers to create a video texture animation.
 */
using System.Collections.Generic;
using System.Windows;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.DragAndDrop;
using Daldarix.Rendering.ApplicationLayer.CommandHandlers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    public class DecalDragDropHandler : IDragDropHandler
    {
        private readonly IContext context;
        private readonly IDrawControlPicker drawControlPicker;
        private readonly IDragDropTargetManager dragDropTargetManager;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly ViewportViewModel viewportViewModel;
        private readonly IDrawController drawController;
        private readonly IProgressManager progressManager;
        private IDecalDataModel decalBeingDragged;
        /// <summary>
        /// Written only by UpdateDrag when the pick under the pointer is a part instance.
        /// ExecuteDrop checks only that it is non-null.
        /// </summary>
        private IPartInstanceDataModel partBeingDroppedOn;

        public DecalDragDropHandler(IDrawControlPicker drawControlPicker, IDragDropTargetManager dragDropTargetManager, IUndoRedoManager undoRedoManager, IContext context, ViewportViewModel viewportViewModel, IDrawController drawController, IProgressManager progressManager)
        {
            this.drawControlPicker = drawControlPicker;
            this.progressManager = progressManager;
            this.drawController = drawController;
            this.viewportViewModel = viewportViewModel;
            this.context = context;
            this.dragDropTargetManager = dragDropTargetManager;
            this.undoRedoManager = undoRedoManager;
        }

        public bool CanHandleDataObject(IDataObject dataObject)
        {
            if (dataObject.GetDataPresent(typeof(IDecalDataModel).FullName))
            {
                return true;
            }

            if (dataObject.GetDataPresent("BaseNodeList"))
            {
                var list = dataObject.GetData("BaseNodeList") as IList<IBaseDataModel>;
                if (list != null && list.Count == 1)
                {
                    return list[0] is IDecalDataModel;
                }
            }

            return false;
        }

        public bool CanHandleFile(string file)
        {
            // Decals are taken only from data objects, so single files are refused here.
            return false;
        }

        public bool CanHandleFiles(string[] files)
        {
            // Lists of files are refused for the same reason.
            return false;
        }

        public DragDropEffects BeginDrag(IDataObject dataObject)
        {
            viewportViewModel.IsActiveDropTarget = true;
            // The viewport is marked as the target but, unlike camera and environment drags,
            // without the darkening mask.
            viewportViewModel.ShowDarkeningMask = false;
            if (dataObject.GetDataPresent(typeof(IDecalDataModel).FullName))
            {
                decalBeingDragged =
                    (IDecalDataModel)dataObject.GetData(typeof(IDecalDataModel).FullName);
                // Both accepted sources answer Link.
                return DragDropEffects.Link;
            }

            if (dataObject.GetDataPresent("BaseNodeList"))
            {
                var list = dataObject.GetData("BaseNodeList") as IList<IBaseDataModel>;
                if (list != null && list.Count == 1)
                {
                    // If the single element is not a decal, the cast leaves the field null while
                    // Link is still returned. ExecuteDrop then returns early.
                    decalBeingDragged = list[0] as IDecalDataModel;
                    return DragDropEffects.Link;
                }
            }

            return DragDropEffects.None;
        }

        public DragDropEffects UpdateDrag(Point point)
        {
            // Skip current drag and drop because can't apply the decal to the subscene part directly. Here can only be IPartInstanceDataModel.
            var dataModel = drawControlPicker.Pick(point, SelectingModes.Part);
            // The pick runs in part mode. Only a part instance answers Copy; an empty pick or any
            // other model answers None.
            if (dataModel != null && dataModel is IPartInstanceDataModel)
            {
                partBeingDroppedOn = dataModel as PartInstanceDataModel;
                return DragDropEffects.Copy;
            }

            return DragDropEffects.None;
        }

        public void ExecuteDrop(DragEventArgs e, Point point)
        {
            // A drop with no decal from BeginDrag or no part from UpdateDrag does nothing, and no
            // undo command or job is opened.
            if (partBeingDroppedOn == null || decalBeingDragged == null)
            {
                return;
            }

            using (undoRedoManager.BeginCompositeCommand())
            {
                using (var task = progressManager.CreateJob(ApplicationLayerResource.DDDH_Dropping_Decal_ProgressTask))
                {
                    // The point arrives relative to the draw control and is converted to screen
                    // coordinates, because DropDecal receives the control and a screen point.
                    var screenPointFromDrawControl = drawController.DrawControl.PointToScreen(point);
                    // The && short-circuits, so the video texture test and the timeline run only
                    // after DropDecal reports success.
                    if (dragDropTargetManager.DropDecal(drawController.DrawControl, screenPointFromDrawControl, decalBeingDragged, task)
                        && decalBeingDragged is IVideoTextureDataModel)
                    {
                        GenerateVideoTextureAnimationTimeline();
                    }
                }
            }             
        }

        private void GenerateVideoTextureAnimationTimeline()
        {
            // Both arguments are passed as null to the animation command handler fetched from the
            // context.
            context.Get<AnimationCommandHandlers>().CreateVideoTextureAnimation(null, null);
        }

        public void EndDrag()
        {
            // Only the decal is cleared; the picked part is left as UpdateDrag last set it.
            decalBeingDragged = null;
        }
    }
}
