using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using System;
using System.Windows.Input;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.Selection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Selections;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// Base class for classes implementing animation manipulation functionality for a given type of animation.  
    /// To use in a view, add a child context to the view and create an instance of the manipulator and add it to the view's context.
    /// </summary>
    public abstract class Manipulator
    {
        /// <summary>
        /// The current context.
        /// </summary>
        protected readonly IHierarchicalContext context;
        /// <summary>
        /// Indicates whether this manipulator is active and receives user events.
        /// </summary>
        private bool active = false;
        /// <summary>
        /// The context of the current view.
        /// </summary>
        private IViewBaseContext currentViewContext;
        /// <summary>
        /// The currently selected animation selection
        /// </summary>
        private IAnimationSelections _currentAnimationSelection;

        /// <summary>
        /// Called when the manipulator has been activated and will process UI inputs on the context's view.
        /// </summary>
        public abstract void OnActivate();
        /// <summary>
        /// Called when the view is about to start editing (or previewing an edit).  If the manipulator is accepting user inputs and changing the UI,
        /// the event should be handled and the changes should be added to a command group which will contain all changes when the group is committed/cancelled.
        /// </summary>
        public abstract void OnBeginEdit();
        /// <summary>
        /// Called when the view should accept all changes to the animation as a result of the user input manipulations.  
        /// The main UI/Animation works within a command group that changes are made on within that group.  The command
        /// group of the manipulator should become part of the main UI/Animation command group, if the main UI/Animation
        /// commits its changes the manipulatoiion command group will commit its changes too.
        /// </summary>
        public abstract void OnCommitEdit();
        /// <summary>
        /// Called when the view should roll back any changes made by the manipulator since the last OnBeginEdit.
        /// </summary>
        public abstract void OnCancelEdit();
        /// <summary>
        /// Called when the manipulator has been de-activated and will no longer process UI inputs on the context's view.
        /// </summary>
        public abstract void OnDeactivate();
        /// <summary>
        /// Called to let the driver of the manipulator know when to not accept new user inputs.
        /// </summary>
        /// <returns>True if busy.</returns>
        public abstract bool IsEditingOrCommittingChanges();

        /// <summary>
        /// Construct the manipulator.
        /// </summary>
        /// <param name="context">The context of the current view.</param>
        protected Manipulator(IHierarchicalContext context)
        {
            // Stored without a null check and fixed for the manipulator's lifetime. The view
            // context, by contrast, can be replaced at any time through CurrentViewContext.
            this.context = context;
        }

        /// <summary>
        /// Indicates whether this manipulator is active and receives user events.
        /// </summary>
        public bool Active
        {
            get { return active; }
            // Only derived classes can change this. The base class never sets it after its initial
            // false value, so each subclass decides when it counts as active.
            protected set { active = value; }
        }

        /// <summary>
        /// The context of the currently active view.
        /// </summary>
        public virtual IViewBaseContext CurrentViewContext
        {
            get { return currentViewContext; }
            set
            {
                currentViewContext = value;
                // A null view context sets every service below to null through the
                // null-conditional calls. Overrides of this setter must call the base setter, or
                // the cached services and the selection subscription will keep pointing at the
                // previous view.
                CurrentAnimationCurrents = currentViewContext?.GetService<IAnimationCurrents>();
                CurrentUiPositionChanger = currentViewContext?.GetService<IUiPositionChanger>();
                CurrentUiChanger = currentViewContext?.GetService<IUiChanger>();
                CurrentAnimationDataProvider = currentViewContext?.GetService<IAnimationDataProvider>();
                // Going through the CurrentAnimationSelection setter, not the field, moves the
                // SelectionChanged handler from the old selection object to the new one.
                CurrentAnimationSelection = currentViewContext?.GetService<IAnimationSelections>();
                CurrentAnimationAssetAccessor = currentViewContext?.GetService<IAnimationAssetAccessor>();
            }
        }

        /// <summary>
        /// Filled from CurrentViewContext in its setter. It is null while no view context is set.
        /// </summary>
        protected IAnimationCurrents CurrentAnimationCurrents { get; set; }

        /// <summary>
        /// Filled from CurrentViewContext in its setter. It is null while no view context is set.
        /// </summary>
        protected IAnimationAssetAccessor CurrentAnimationAssetAccessor { get; set; }

        /// <summary>
        /// The currently active IUiChanger for the animation attached to the CurrentViewContext.
        /// </summary>
        protected IUiChanger CurrentUiChanger { get; set; }

        /// <summary>
        /// The currently active IUiPositionChanger.
        /// </summary>
        protected IUiPositionChanger CurrentUiPositionChanger { get; set; }

        /// <summary>
        /// The currently active IAnimationDataProvider.
        /// </summary>
        protected IAnimationDataProvider CurrentAnimationDataProvider { get; set; }

        /// <summary>
        /// The currently selected IAnimationSelections for the animation attached to the CurrentViewContext.
        /// </summary>
        protected IAnimationSelections CurrentAnimationSelection
        {
            get { return _currentAnimationSelection; }
            set
            {
                // Detach from the outgoing selection first. Otherwise it would keep raising
                // SelectionChanged into this manipulator and keep a reference to it after the view
                // changes.
                if (_currentAnimationSelection != null)
                {
                    _currentAnimationSelection.SelectionChanged -= CurrentAnimationSelection_SelectionChanged;
                }
                // Reassigning the same instance first removes and then re-adds the handler, so it
                // stays subscribed exactly once. Assigning null leaves no subscription.
                _currentAnimationSelection = value;
                if (_currentAnimationSelection != null)
                {
                    _currentAnimationSelection.SelectionChanged += CurrentAnimationSelection_SelectionChanged;
                }
            }
        }

        /// <summary>
        /// By default this does nothing. Derived manipulators override it to react to selection
        /// changes on the selection object currently held in CurrentAnimationSelection. The handler
        /// is attached only while that property is non-null.
        /// </summary>
        protected virtual void CurrentAnimationSelection_SelectionChanged(object sender, SelectionEventArgs<IBaseDataModel> e)
        {
            
        }

        /// <summary>
        /// Accessor for  the context value.
        /// </summary>
        protected IHierarchicalContext Context
        {
            get { return context; }
        }

        /// <summary>
        /// Called to draw updates to the 3D view when the manipulator changes the animation after the original image is cached.  If the manipulator only manipulates 2D elements, then this could be ignored.
        /// </summary>
        /// <param name="drawingPass">The purpose for the draw.</param>
        /// <param name="deviceAdapterContext">The live device adapter context to draw into.</param>
        public virtual void OnDraw(IDrawingPass drawingPass, IDeviceAdapterBaseContext deviceAdapterContext)
        {

        }

        /// <summary>
        /// Called to automatically pick the best handle for the UI (e.g. a bounding box) with the manipulator.
        /// </summary>
        /// <param name="drawControl">The view currently being drawn.</param>
        public virtual void AutoPickHandle(IDrawControl drawControl)
        {
        
        }

        /// <summary>
        /// Called to determine if the auto pick is needed.
        /// </summary>
        /// <param name="drawControl">The view currently being drawn.</param>
        /// <returns>True if appropriate.</returns>
        public virtual bool CanAutoPickHandle(IDrawControl drawControl)
        {
            // Returns true by default. Override it to return false when this manipulator has no
            // handle to pick automatically.
            return true;
        }
        
        /// <summary>
        /// Called when an object has been picked in the 3D view and then enough mouse movement has occurred to identify the pick as a valid user input/command.
        /// </summary>
        /// <param name="picked">The picked object.</param>
        /// <param name="drawControl">The current view.</param>
        /// <param name="eventArgs">The mouse input event.</param>
        /// <returns>True if event is handled.</returns>
        public virtual bool OnPicked(IPickable picked, IDrawControl drawControl, MouseButtonEventArgs eventArgs)
        {
            // Returns false by default, which reports the pick as not handled.
            return false;
        }
        /// <summary>
        /// Called when the current mouse position is over the given object in the next 3D drawing pass.
        /// </summary>
        /// <param name="pickableUnderMouse">The object under the mouse.</param>
        public virtual void OnMouseOver(IPickable pickableUnderMouse)
        {
        }
        /// <summary>
        /// Indicate if the current manipulator requires 3d picking.
        /// </summary>
        public virtual bool RequiresPicking()
        {
            // Returns true by default. Manipulators that do not work with 3D picking should
            // override it to return false.
            return true;
        }
        /// <summary>
        /// Called when the view has a mouse down event and is offered to process it (or to pick).
        /// </summary>
        /// <param name="drawControl">The current view.</param>
        /// <param name="eventArgs">The input event.</param>
        /// <returns>True if the event is handled.</returns>
        public virtual bool OnMouseDown(IDrawControl drawControl, MouseButtonEventArgs eventArgs)
        {
            // Returns false by default, which reports the event as not handled.
            return false;
        }
        /// <summary>
        /// Called when the view has a mouse up event and is dragging an object in process or is offered to process it.
        /// </summary>
        /// <param name="drawControl">The current view.</param>
        /// <param name="eventArgs">The input event.</param>
        /// <returns>True if the event is handled.</returns>
        public virtual bool OnMouseUp(IDrawControl drawControl, MouseButtonEventArgs eventArgs)
        {
            // Returns false by default, which reports the event as not handled.
            return false;
        }
        /// <summary>
        /// Called when the view has a mouse move event and may need to drag an object or is offered to process as a hover input.
        /// </summary>
        /// <param name="drawControl">The current view.</param>
        /// <param name="eventArgs">The input event.</param>
        /// <returns>True if the event is handled.</returns>
        public virtual bool OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs)
        {
            // Returns false by default, which reports the event as not handled.
            return false;
        }
        /// <summary>
        /// Called when the view has a mouse wheel input and is offered to process it.
        /// </summary>
        /// <param name="drawControl">The current view.</param>
        /// <param name="eventArgs">The input event.</param>
        /// <returns>True if the event is handled.</returns>
        public virtual bool OnMouseWheel(IDrawControl drawControl, MouseWheelEventArgs eventArgs)
        {
            // Returns false by default, which reports the event as not handled.
            return false;
        }
        /// <summary>
        /// Called when the view has a click input and is offered to process it.
        /// </summary>
        /// <param name="drawControl">The current view.</param>
        /// <param name="eventArgs">The input event.</param>
        /// <returns>True if the event is handled.</returns>
        public virtual bool OnClick(IDrawControl drawControl, EventArgs eventArgs)
        {
            // Returns false by default, which reports the event as not handled.
            return false;
        }

        /// <summary>
        /// Called when the view has a double-click input and is offered to process it.
        /// </summary>
        /// <param name="drawControl">The current view.</param>
        /// <param name="eventArgs">The input event.</param>
        /// <returns>True if the event is handled.</returns>
        public virtual bool OnDoubleClick(IDrawControl drawControl, EventArgs eventArgs)
        {
            // Returns false by default, which reports the event as not handled.
            return false;
        }
        /// <summary>
        /// Called when the view has a key down input event and is offered to process it.
        /// </summary>
        /// <param name="drawControl">The current view.</param>
        /// <param name="eventArgs">The input event.</param>
        /// <returns>True if the event is handled.</returns>
        public virtual bool OnKeyDown(IDrawControl drawControl, KeyEventArgs eventArgs)
        {
            // Returns false by default, which reports the key as not handled.
            return false;
        }
    }
}
