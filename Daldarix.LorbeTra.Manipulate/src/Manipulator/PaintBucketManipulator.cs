/*
 * Lets a Shift+right-click paint the part under the cursor with a material taken from the current
 * selection. OnBuiltUp registers one right-button actor and hands it rightMouseClick and
 * rightMouseConsumption. Both read the selection the same way: they try the first selected node,
 * then the first node of CurrentAnimationSelection, and accept either a material or a part
 * instance's material. The click picks the part or model at the cursor and maps both it and the
 * material from animation to document data models. It then passes them to the view's
 * IDragDropTargetManager.DropMaterial. mouseDragHandler follows the same pick, map and drop path,
 * but steps to the next or previous inventory material instead of copying one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix;
using Daldarix.Common;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using Daldarix.LorbeTra.Manipulate.Mouse;
using Microsoft.Practices.ObjectBuilder;
using Point = System.Windows.Point;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// Implements IBuilderAware so the mouse actor is registered in OnBuiltUp, once the builder has
    /// supplied the constructor dependencies.
    /// </summary>
    public class PaintBucketManipulator : MouseActorManipulator, IBuilderAware
    {
        /// <summary>
        /// Runs the hit test that finds the part or model under the cursor, in both the click and
        /// the drag handling.
        /// </summary>
        readonly IProjectDrawingManager projectDrawingManager;
        readonly IContextManager contextManager;
        readonly IMouseActorManager mouseActorManager;
        /// <summary>
        /// Maps animation-side data models to their document counterparts. DropMaterial only ever
        /// receives the mapped ones.
        /// </summary>
        readonly IAnimationDataProvider animationDataProvider;

        public PaintBucketManipulator(IHierarchicalContext context, IContextManager contextManager, IMouseActorManager mouseActorManager, IProjectDrawingManager projectDrawingManager, IAnimationDataProvider animationDataProvider)
            : base(context)
        {
            this.projectDrawingManager = projectDrawingManager;
            this.animationDataProvider = animationDataProvider;
            this.mouseActorManager = mouseActorManager;
            this.contextManager = contextManager;
        }

        /// <summary>
        /// Decides whether this tool claims a right-click. It applies the same Shift, selection and
        /// material checks as rightMouseClick but does no picking, so a click is claimed only when
        /// the click handler has a material to paint with.
        /// </summary>
        private bool rightMouseConsumption(IViewport viewport, Point point)
        {
            // Without Shift held, the click is left to other right-button actors.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                return false;

            var selectedNodes = GetSelectionService();

            if (selectedNodes == null) return false;

            // Both selections empty means there is no source to take a material from.
            if (selectedNodes.Count() == 0 && CurrentAnimationSelection.Count() == 0)
                return false;

            // The selected node wins when it yields a material. Otherwise the first entry of the
            // animation selection is tried, so a selected plain model falls through to a material
            // chosen in the animation selection.
            var selectedNode = selectedNodes.FirstOrDefault();
            var material = GetMaterialFromSelectedNode(selectedNode);
            if (material is null)
            {
                selectedNode = CurrentAnimationSelection.FirstOrDefault();
                material = GetMaterialFromSelectedNode(selectedNode);
            }

            if (material is null) return false;

            return true;
        }

        /// <summary>
        /// Returns the node itself when it is a material and the Material of a part instance. It
        /// returns null for any other node and for null input, because both type tests fail on
        /// null.
        /// </summary>
        private IInventoryMaterialDataModel GetMaterialFromSelectedNode(IBaseDataModel selected)
        {
            IInventoryMaterialDataModel material = null;
            if (selected is IInventoryMaterialDataModel)
            {
                material = selected as IInventoryMaterialDataModel;
            }
            else if (selected is IPartInstanceDataModel)
            {
                material = (selected as IPartInstanceDataModel).Material;
            }
            return material;
        }

        /// <summary>
        /// Performs the paint: the same gating as rightMouseConsumption, then a pick at the click
        /// point inside a progress job, then DropMaterial on the document-side target and material.
        /// </summary>
        private bool rightMouseClick(IViewport viewport, System.Windows.Point point)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                return false;

            var targetManager = CurrentViewContext.Get<IDragDropTargetManager>();
            var selectedNodes = GetSelectionService();

            if (selectedNodes == null) return false;

            if (selectedNodes.FirstOrDefault() == null && CurrentAnimationSelection.FirstOrDefault() == null)
                return false;

            var selectedNode = selectedNodes.FirstOrDefault();
            var material = GetMaterialFromSelectedNode(selectedNode);
            if (material is null)
            {
                selectedNode = CurrentAnimationSelection.FirstOrDefault();
                material = GetMaterialFromSelectedNode(selectedNode);
            }

            if (material is null) return false;

            // The progress job wraps both the pick and the drop, and its state is handed to
            // PickNode so the pick reports into it.
            using (var state = ProgressManager.CreateJob(ManipulateResource.PaintBucketManipulator_Painting_Manipulator_ProgressState))
            {
                // Only parts and models are accepted as pick targets.
                var node = projectDrawingManager.PickNode(CurrentAnimationCurrents, CurrentAnimationAssetAccessor, viewport.DrawControl, point, PickTarget.Part | PickTarget.Model, allowClosestPicked: true, drawingSettings: null, progressState: state);
                // A miss, or a hit without a document data model, still returns true: once the
                // material checks passed the click counts as consumed, but nothing is painted.
                if (node is null || !(node is IDocumentPickable))
                    return true;

                // DropMaterial receives document-side models, so the picked model and the selected
                // material are both mapped before the drop.
                var documentNode = animationDataProvider.GetMappedDataModelAnimationToDocument<IBaseDataModel>((node as IDocumentPickable).DataModel);
                var documentMaterial = animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryMaterialDataModel>(material);
                targetManager.DropMaterial(CurrentViewContext, documentMaterial, documentNode);
            }

            return true;
        }

        /// <summary>
        /// Cycles the material of the part under currentLoc through the project's inventory list.
        /// It steps forward when newLoc.Y is positive and backward otherwise, wrapping at both
        /// ends.
        /// </summary>
        private bool mouseDragHandler(IViewport viewport, Point currentLoc, Point newLoc)
        {
            using (var state = ProgressManager.CreateJob("Painting"))
            {
                IBaseDataModel selectedNode = null;
                // The pick runs as a task weighted 0.5 within the painting job.
                using (state.CreateTask(0.5f))
                {
                    var node = projectDrawingManager.PickNode(CurrentAnimationCurrents, CurrentAnimationAssetAccessor, viewport.DrawControl, currentLoc, PickTarget.Part | PickTarget.Model, allowClosestPicked: true, drawingSettings: null, progressState: state);

                    if (node is IDocumentPickable)
                                        selectedNode = (node as IDocumentPickable).DataModel;
                }

                // If nothing with a data model lies under the point, the drag is left unhandled.
                if (selectedNode == null)
                    return false;

                var selectedMaterial = GetMaterialFromSelectedNode(selectedNode);
                // The inventory list sets the cycling order. With no materials there is nothing to
                // step to, so the drag is not handled.
                var materials = CurrentAnimationDataProvider.Project.Inventory.Materials.ToList();
                if (materials.Count == 0)
                    return false;

                IInventoryMaterialDataModel newMaterial;

                if (selectedMaterial != null)
                {
                    // Finds the current material's position by reference comparison. The index
                    // stays -1 when the material is not in the inventory; if it appears twice, the
                    // last match wins because the loop never breaks.
                    var materialIndex = -1;
                    int i = 0;
                    foreach (var mat in materials)
                    {
                        if (mat == selectedMaterial)
                        {
                            materialIndex = i;
                        }
                        i++;
                    }

                    if (newLoc.Y > 0)
                    {
                       
                        // A forward step wraps past the end. With 3 materials, index 2 goes to 0
                        // and index 0 goes to 1, and an index of -1 (not found) also starts at 0.
                        if (materialIndex >= materials.Count - 1 || materialIndex < 0)
                            newMaterial = materials[0];
                        else
                            newMaterial = materials[materialIndex + 1];
                    }
                    else
                    {
                       
                        // A backward step wraps before the start. With 3 materials, index 0 goes
                        // to 2 and index 2 goes to 1, and -1 also lands on the last entry.
                        if (materialIndex <= 0)
                            newMaterial = materials[materials.Count - 1];
                        else
                            newMaterial = materials[materialIndex - 1];
                    }
                }
                else
                {
                    // A node without a material starts at the first inventory entry, whichever way
                    // the drag goes.
                    newMaterial = materials[0];
                }

                // Same mapping and drop as rightMouseClick, but with the stepped material.
                var documentNode = animationDataProvider.GetMappedDataModelAnimationToDocument<IBaseDataModel>(selectedNode);
                var documentMaterial = animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryMaterialDataModel>(newMaterial);
                var targetManager = CurrentViewContext.Get<IDragDropTargetManager>();
                targetManager.DropMaterial(CurrentViewContext, documentMaterial, documentNode);
            }

            return true;
        }

        /// <summary>
        /// Left empty, because the right-button actor is registered in OnBuiltUp instead.
        /// </summary>
        protected override void SetMouseActors(IMouseActorManager mouseActorManager, IProgressState progressState)
        {
        }

        protected override void UnsetMouseActors(IMouseActorManager mouseActorManager)
        {
        }

        /// <summary>
        /// Returns the view's IAnimationSelections as data models, or null when there is no current
        /// view context. Both right-click paths treat null as nothing to paint.
        /// </summary>
        private IEnumerable<IBaseDataModel> GetSelectionService()
        {
            if (CurrentViewContext == null)
                return null;
            return CurrentViewContext.Get<IAnimationSelections>();
           }

        #region IBuilderAware Members

        public void OnBuiltUp(string id)
        {
            // Registers under the overlay category for the right button, so rightMouseConsumption
            // gates the click and rightMouseClick paints.
            mouseActorManager.SetMouseActor(MouseButton.Right, ManipulatorToolCategory.Overlay, new DelegatedMouseClickActor(rightMouseClick, rightMouseConsumption));
        }

        public void OnTearingDown()
        {
        }

        #endregion IBuilderAware Members

    }
}
