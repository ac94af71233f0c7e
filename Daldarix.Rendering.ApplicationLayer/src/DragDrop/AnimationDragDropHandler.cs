using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.DragAndDrop;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System.Collections.Generic;
using System.Windows;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    /// <summary>
    /// Defines the standard implementation of drag and drop operations of animations.
    /// </summary>
    /// <seealso cref="IDragDropHandler" />
    public class AnimationDragDropHandler : IDragDropHandler
    {
        #region Fields

        /// <summary>
        /// These six dependencies are set once in the constructor; the fields after them hold state
        /// for a single drag.
        /// </summary>
        private readonly IContext _context;

        private readonly IDrawControlPicker _drawControlPicker;

        private readonly IDragDropTargetManager _dragDropTargetManager;

        private readonly IViewportViewModel _viewportViewModel;

        private readonly IAnimationDataProvider _animationDataProvider;

        private readonly IProjectSelection _projectSelection;

        /// <summary>
        /// Set by BeginDrag and not cleared by EndDrag, so it stays valid only until the next
        /// BeginDrag replaces it.
        /// </summary>
        private SelectingModes _selectingMode;

        /// <summary>
        /// Target under the cursor, mapped to its document model. It is null until a pick succeeds.
        /// </summary>
        private IAnimatableDataModel _dataModel;

        /// <summary>
        /// Owner of the dragged animation, mapped to its document model; CanDrop compares it with
        /// the target.
        /// </summary>
        private IAnimatableDataModel _sourceDataModel;

        private IAnimationViewModel _draggedAnimation;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationDragDropHandler"/> class.
        /// </summary>
        /// <param name="context">The context to use.</param>
        /// <param name="drawControlPicker">The draw control picker to use.</param>
        /// <param name="dragDropTargetManager">The manager to use for drag/drop targets.</param>
        /// <param name="viewportViewModel">The viewport to use.</param>
        /// <param name="animationDataProvider">The provider to use for animations.</param>
        /// <param name="projectSelection">The project selection to use.</param>
        public AnimationDragDropHandler(
            IContext context,
            IDrawControlPicker drawControlPicker,
            IDragDropTargetManager dragDropTargetManager,
            IViewportViewModel viewportViewModel,
            IAnimationDataProvider animationDataProvider,
            IProjectSelection projectSelection)
        {
            _context = context;
            _drawControlPicker = drawControlPicker;
            _dragDropTargetManager = dragDropTargetManager;
            _viewportViewModel = viewportViewModel;
            _animationDataProvider = animationDataProvider;
            _projectSelection = projectSelection;
        }

        #endregion Constructors

        #region Implementation of IDragDropHandler

        /// <summary>
        /// Determines whether this instance of the drag handler can handle the object.
        /// Called when a drag/drop operation is entering a drop target.
        /// Selection of the drop target can be done in UpdateDrag().
        /// </summary>
        /// <param name="dataObject">Internal object being transferred in the drag operation.</param>
        /// <returns>
        ///   <c>true</c> if this instance can handle the data object; otherwise, <c>false</c>.
        /// </returns>
        public bool CanHandleDataObject(IDataObject dataObject)
        {
            // Accepts only data stored under the full interface type name, matching the key
            // BeginDrag reads with.
            if (dataObject.GetDataPresent(typeof (IAnimationViewModel).FullName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether this instance can handle the specified file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>
        /// <c>true</c> if this instance [can handle file] the specified file; otherwise, <c>false</c>.
        /// </returns>
        public bool CanHandleFile(string file)
        {
            // File drops are never handled by this handler.
            return false;
        }

        /// <summary>
        /// Determines whether this instance [can handle files] the specified files.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <returns>
        /// <c>true</c> if this instance [can handle files] the specified files; otherwise, <c>false</c>.
        /// </returns>
        public bool CanHandleFiles(string[] files)
        {
            return false;
        }

        /// <summary>
        /// Called when a drag operation starts (when an object is being dragged).
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <returns>The effect.</returns>
        public DragDropEffects BeginDrag(IDataObject dataObject)
        {
            // Marks the viewport as a drop target before picking starts.
            _viewportViewModel.IsActiveDropTarget = true;

            // Assumes CanHandleDataObject accepted this object; any other payload gives null and
            // fails on the next line.
            _draggedAnimation = (IAnimationViewModel)dataObject.GetData(typeof (IAnimationViewModel).FullName);
            _sourceDataModel = _animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimatableDataModel>(_draggedAnimation.AnimatableDataModel);

            // The owner type decides what the picker may hit, so an animation can only land on an
            // object of the same kind.
            switch (_draggedAnimation.OwnerType)
            {
                case AnimationOwnerType.Model:
                    _selectingMode = SelectingModes.Model;
                    break;
                case AnimationOwnerType.Light:
                    _selectingMode = SelectingModes.Light;
                    break;
                case AnimationOwnerType.Camera:
                    _selectingMode = SelectingModes.Camera;
                    break;
                // Unknown owner types disable picking; UpdateDrag then always returns None.
                default:
                    _selectingMode = SelectingModes.None;
                    break;
            }

            // Begin reports no effect; UpdateDrag decides the effect while the cursor moves.
            return DragDropEffects.None;
        }

        /// <summary>
        /// Normally called when a drag operation moves (when a drag/drop object is being dragged over a drag/drop target).
        /// </summary>
        /// <param name="point">The point to use.</param>
        /// <returns>The effect.</returns>
        public DragDropEffects UpdateDrag(Point point)
        {
            if (_selectingMode == SelectingModes.None)
            {
                return DragDropEffects.None;
            }

            // The cast leaves null for picked objects that are not animatable, and those give no
            // drop effect.
            var dataModel = _drawControlPicker.Pick(point, _selectingMode) as IAnimatableDataModel;

            if (dataModel != null)
            {
                // Stored even when CanDrop fails, so ExecuteDrop re-checks CanDrop rather than
                // trusting this field.
                _dataModel = _animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimatableDataModel>(dataModel);
                
                if (CanDrop())
                {
                    // Selecting the hover target highlights it while dragging; the selection stays
                    // after the drag ends.
                    _projectSelection.SetSelectedComponents(new List<IBaseDataModel> { _dataModel });
                    return DragDropEffects.Copy;
                }
            }

            return DragDropEffects.None;
        }

        /// <summary>
        /// Called when a drag/drop operation ends (when a drag/drop object is dropped).
        /// This is called when the drop target at point has been selected in the drop target manager.
        /// </summary>
        /// <param name="e">The drag/drop event.</param>
        /// <param name="point">The drop point.</param>
        public void ExecuteDrop(DragEventArgs e, Point point)
        {
            // Reads _draggedAnimation before the null check, so BeginDrag must run first in the
            // same drag.
            var draggedDataModel = _animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimationDataModel>(_draggedAnimation.AnimationDataModel);
            
            if (_dataModel == null)
            {
                return;
            }

            // Re-checked because the last hovered target may have been rejected.
            if (CanDrop())
            {
                // The source owner is passed as well, so the manager can copy from it to the
                // target.
                _dragDropTargetManager.DropAnimation(_context, draggedDataModel, _dataModel, _sourceDataModel);
            }
        }

        /// <summary>
        /// Normally called when a drag/drop operation finishes (either by dropping or cancelling)
        /// </summary>
        public void EndDrag()
        {
            // Clears per-drag state so a later drop cannot reuse a stale target; the selecting
            // mode is kept.
            _dataModel = null;
            _draggedAnimation = null;
            _sourceDataModel = null;
        }

        /// <summary>
        /// True only for a different object of exactly the same runtime type, with an owner type of
        /// Model, Light or Camera.
        /// </summary>
        private bool CanDrop()
        {
            // Reference comparison: dropping onto the owner itself is rejected.
            if (_sourceDataModel == _dataModel)
            {
                return false;
            }

            // Each clause fails only when its owner type matches and the types are equal. The
            // whole test therefore rejects unless the types are equal and the owner type is one of
            // the three kinds.
            if (((_draggedAnimation.OwnerType != AnimationOwnerType.Model) || (_sourceDataModel.GetType() != _dataModel.GetType()))
                && ((_draggedAnimation.OwnerType != AnimationOwnerType.Light) || (_sourceDataModel.GetType() != _dataModel.GetType()))
                && ((_draggedAnimation.OwnerType != AnimationOwnerType.Camera) || (_sourceDataModel.GetType() != _dataModel.GetType())))
            {
                return false;
            }

            return true;
        }

        #endregion Implementation of IDragDropHandler
    }
}
