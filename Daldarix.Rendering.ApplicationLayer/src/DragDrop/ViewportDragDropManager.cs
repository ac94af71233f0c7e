/*
 * Builds the viewport's set of drag-drop handlers by adding them to the inherited dragDropHandlers
 * list in a fixed order. It maps drag positions from view coordinates into the renderer's
 * coordinate space through the viewport controller. When a drag ends, it runs the base cleanup and
 * then resets the viewport view model's drop state. The project and model handlers are also
 * exposed as public fields, so other code can reach them directly as well as through the list.
 */
using System.Windows;
using Daldarix.Presentation.BasicControls.DragAndDrop;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    public class ViewportDragDropManager : DragDropManagerBase
    {
        private readonly ViewportViewModel viewportViewModel;
        private readonly MainViewportController viewportController;

        /// <summary>
        /// These fields refer to the same instances added to dragDropHandlers, not to copies.
        /// </summary>
        public ProjectDragDropHandler ProjectDragDropHandler;
        public ModelDragDropHandler ModelDragDropHandler;

        public ViewportDragDropManager(
            ViewportViewModel viewportViewModel,
            EnvironmentDragDropHandler environmentDragDropHandler,
            ModelDragDropHandler modelDragDropHandler,
            MaterialDragDropHandler materialDragDropHandler,
            AnimationDragDropHandler animationDragDropHandler,
            ImageDragDropHandler imageDragDropHandler,
            CameraDragDropHandler cameraDragDropHandler,
            DecalDragDropHandler decalDragDropHandler,
            ProjectDragDropHandler projectDragDropHandler,
            MainViewportController viewportController,
            IesFileDragDropHandler iesFileDragDropHandler
            )
        {
            this.viewportViewModel = viewportViewModel;
            this.viewportController = viewportController;

            // The handlers are stored in this order: decal first, then material, animation, model,
            // environment, image, camera, project, and IES last.
            this.dragDropHandlers.Add(decalDragDropHandler);
            this.dragDropHandlers.Add(materialDragDropHandler);
            this.dragDropHandlers.Add(animationDragDropHandler);
            this.dragDropHandlers.Add(modelDragDropHandler);
            this.dragDropHandlers.Add(environmentDragDropHandler);
            this.dragDropHandlers.Add(imageDragDropHandler);
            this.dragDropHandlers.Add(cameraDragDropHandler);
            this.dragDropHandlers.Add(projectDragDropHandler);
            this.dragDropHandlers.Add(iesFileDragDropHandler);
            
            this.ProjectDragDropHandler = projectDragDropHandler;
            this.ModelDragDropHandler = modelDragDropHandler;
        }

        protected override Point GetDragPosition(DragEventArgs e)
        {
            // Keeps the base position lookup and only transforms its result, so anything reading
            // the returned point gets renderer coordinates rather than view coordinates.
            var point = base.GetDragPosition(e);
            //convert point to the correct coordinate space for Neuray
            return this.viewportController.ConvertViewPositionToNeurayPosition(point);
        }

        protected override void EndDrag()
        {
            // The base cleanup runs before the view model is reset.
            base.EndDrag();

            // Clears the drop contents and info, marks the viewport as no longer an active drop
            // target, and removes the darkening mask, which returns the viewport to its non-drag
            // look.
            viewportViewModel.DropContents = null;
            viewportViewModel.DropInfo = null;
            viewportViewModel.IsActiveDropTarget = false;
            viewportViewModel.ShowDarkeningMask = false;
        }
    }
}
