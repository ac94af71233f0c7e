/*
 * Chooses which manipulator is active for the current view and forwards drawing, pick, mouse and
 * key events to it. The constructor subscribes to mode changes, draw-control switches and
 * data-model changes, and the private CurrentViewContext setter moves the selection and currents
 * subscriptions to the new view's context. Every restart goes through RestartManipulation: it asks
 * the mouse-actor manager first and the object manager second, commits and deactivates the old
 * manipulator if it is active, activates the new one, and queues a frame even when something
 * throws. OnPicked sets the draw-control manager's OngoingAsyncCompositeCommand flag and OnMouseUp
 * clears it, so only one pick reaches the manipulator per press. Selection changes can also switch
 * the toolbar's transform mode on for decals and physical-sky backgrounds, and switch it back when
 * the selection empties.
 */
namespace Daldarix.LorbeTra.Manipulate.Manage
{
	using System;
	using System.Linq;
	using System.Windows.Input;

	using Daldarix.Common.AppFramework.Modes;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.DataModel.Manage;
	using Daldarix.Common.DataModel.Project;
	using Daldarix.Common.DataModel.Currents;
	using Daldarix.Common.DataModel.Selections;
	using Daldarix.Common.Interfaces.Contexts;
	using Daldarix.Common.Interfaces.Drawing;
	using Daldarix.Common.Interfaces.Framework;
	using Daldarix.Common.Interfaces.Selection;
	using Daldarix.Common.Interfaces.ViewModels;
	using Daldarix.LorbeTra.Drawing.Interfaces;
	using Daldarix.LorbeTra.Manipulate.Interfaces;
	using Daldarix.LorbeTra.Manipulate.Manipulator;
	using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

	/// <summary>
	/// Provides functionality for monitoring changes that may need a new manipulator to be activated
	/// </summary>
	public class ManipulatorManager : IManipulatorManager
	{
		/// <summary>
		/// Supplies the current view context and holds the OngoingAsyncCompositeCommand flag that
		/// OnPicked and OnMouseUp toggle.
		/// </summary>
		private readonly IDrawControlManager drawControlManager;
		private readonly IObjectManipulatorManager objectManipulatorManager;
		private readonly IMouseActorManipulatorManager mouseActorManipulatorManager;
		private readonly IManipulateMode manipulateMode;
		/// <summary>
		/// These three fields follow the current view; the selections and currents are read from
		/// currentViewContext and carry this class's handlers only while that view is current.
		/// </summary>
		private IViewBaseContext currentViewContext;
		private IAnimationSelections currentSelections;
		private IAnimationCurrents currentProjectCurrents;

		/// <summary>
		/// Receives all forwarded events; it is null when neither manager supplies a manipulator,
		/// and then every forwarding method returns false or does nothing.
		/// </summary>
		private Manipulator currentManipulator;

		private readonly ISelectingMode selectingMode;
		private readonly IFrameQueueing frameQueueing;

		// Hack to make the transform mode active when decal is clicked.
		// No other way to guess if decal/background is clicked.
        private bool mIsLastSelectionDecal = false;
        /// <summary>
        /// The Prev fields hold the toolbar's transform-mode value from before it was forced on,
        /// and are written back once the selection becomes empty.
        /// </summary>
        private bool mPrevTransformModeActiveForDecal;
        private bool mIsLastSelectionBackground = false;
        private bool mPrevTransformModeActiveForBackground;
        
		public ManipulatorManager(
			IDrawControlManager drawControlManager,
			IManipulateMode manipulateMode,
            IObjectManipulatorManager objectManipulatorManager,
            IMouseActorManipulatorManager mouseActorManipulatorManager,
			IFrameQueueing frameQueueing,
			IAnimationChanges changes,
			ISelectingMode selectingMode)
		{
			// A null drawControlManager, manipulateMode, selectingMode or changes argument throws
			// when its event is subscribed below.
			this.drawControlManager = drawControlManager;
			this.selectingMode = selectingMode;
			this.manipulateMode = manipulateMode;
			this.objectManipulatorManager = objectManipulatorManager;
			this.mouseActorManipulatorManager = mouseActorManipulatorManager;
			this.frameQueueing = frameQueueing;

			this.manipulateMode.ModeChanged += this.manipulateMode_ModeChanged;
			this.selectingMode.ModeChanged += this.selectingMode_ModeChanged;
			this.drawControlManager.CurrentChanged += this.drawControlManager_CurrentChanged;

			// Data changes are not acted on directly;
			// RestartManipulationIfSelectionIsDependentOnNode decides whether they touch the
			// selection.
			changes.ReferenceAdded += this.changes_ReferenceAdded;
			changes.ReferenceRemoved += this.changes_ReferenceRemoved;
			changes.PropertyChanged += this.changes_PropertyChanged;

			// Assigned last so that all fields are ready. If no draw control is current yet, the
			// value is null, which equals the field's initial null, so the setter returns without
			// hooking anything and without a first restart.
			this.CurrentViewContext = drawControlManager.CurrentViewContext;
		}

		private IViewBaseContext CurrentViewContext
		{
			set
			{
				// The equality check keeps repeated CurrentChanged events for the same context
				// from committing and restarting the manipulator.
				if (this.currentViewContext == value)
				{
					return;
				}

				// A pending edit of the active manipulator is committed while the view it was made
				// in is still current.
				this.OnCommit();

				// Handlers are removed from the old view's sources so that selection or currents
				// changes in a view that is no longer current stop restarting manipulation.
				if (this.currentSelections != null)
				{
					this.currentSelections.SelectionChanged -= this.Selections_SelectionChanged;
				}
				if (this.currentProjectCurrents != null)
				{
					this.currentProjectCurrents.CurrentsChanged -= this.ProjectCurrents_CurrentsChanged;
				}

				this.currentViewContext = value;

				// A null context gives null selections and currents, so no handlers are attached
				// until a view becomes current again.
				this.currentSelections = this.currentViewContext == null ? null : this.currentViewContext.Get<IAnimationSelections>();
				this.currentProjectCurrents = this.currentViewContext == null ? null : this.currentViewContext.Get<IAnimationCurrents>();

				if (this.currentSelections != null)
				{
					this.currentSelections.SelectionChanged += this.Selections_SelectionChanged;
				}
				if (this.currentProjectCurrents != null)
				{
					this.currentProjectCurrents.CurrentsChanged += this.ProjectCurrents_CurrentsChanged;
				}

				// The manipulator depends on the new view's selection and currents, so it is
				// chosen again.
				this.RestartManipulation();
			}
		}



		#region IManager methods to fulfill
		/// <summary>
		/// Forwards the event to the closest Selection Manipulator
		/// </summary>
		/// <param name="strategy"></param>
		/// <param name="pass">Pass to draw.</param>
		/// <param name="deviceAdapterContext">A deviceAdapterContext</param>
		public void OnDraw(IProjectDrawingStrategy strategy, IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
		{
			if (!pass.FrameContext.DrawingSettings.ShowManipulators)
			{
				return;
			}

			// A reference comparison limits drawing to the strategy that renders the current
			// view's currents; other views drawn through the same manager show no manipulator.
			if (strategy.SimpleCurrents != this.currentProjectCurrents)
			{
				return;
			}

			// manipulators should not be drawn if snapshotting or if it is a super sampled frame
			if (this.currentManipulator != null && !(pass.FrameContext.DrawingSettings.EnableSnapshotMode || pass.FrameContext.DrawingSettings.SuperSamplingOn))
			{
				this.currentManipulator.OnDraw(pass, deviceAdapterContext);
			}
		}

		/// <summary>
		/// Only an active manipulator is committed, whereas OnCancel below cancels whether or not
		/// it is active.
		/// </summary>
		public void OnCommit()
		{
			if (this.currentManipulator != null && this.currentManipulator.Active)
			{
				this.currentManipulator.OnCommitEdit();
			}
		}

		public void OnCancel()
		{
			if (this.currentManipulator != null)
			{
				this.currentManipulator.OnCancelEdit();
			}
		}

		public bool OnPicked(IPickable picked, IDrawControl drawControl, MouseButtonEventArgs eventArgs)
		{
			// The flag is set before forwarding and stays set until OnMouseUp, so any further pick
			// in that time returns false without reaching the manipulator.
			if (this.currentManipulator != null && !this.drawControlManager.OngoingAsyncCompositeCommand)
			{
				this.drawControlManager.OngoingAsyncCompositeCommand = true;
				return this.currentManipulator.OnPicked(picked, drawControl, eventArgs);
			}
			else
			{
				return false;
			}
		}

		/// <param name="pickableUnderMouse">Pickable that the mouse is one top of.</param>
		public void OnMouseOver(IPickable pickableUnderMouse)
		{
			if (this.currentManipulator != null)
			{
				this.currentManipulator.OnMouseOver(pickableUnderMouse);
			}
		}



		public bool OnMouseDown(IDrawControl drawControl, MouseButtonEventArgs eventArgs)
		{
			// Like the other forwarding methods, this returns false through the short-circuit when
			// there is no manipulator.
			return this.currentManipulator != null && this.currentManipulator.OnMouseDown(drawControl, eventArgs);
		}

		public bool OnMouseUp(IDrawControl drawControl, MouseButtonEventArgs eventArgs)
		{
			// The flag is cleared even when the manipulator went away after the pick, so later
			// picks are not refused.
			this.drawControlManager.OngoingAsyncCompositeCommand = false;

			if (this.currentManipulator == null)
			{
				return false;
			}

			return this.currentManipulator.OnMouseUp(drawControl, eventArgs);
		}

		public bool OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs)
		{
			return this.currentManipulator != null && this.currentManipulator.OnMouseMove(drawControl, eventArgs);
		}

		public bool OnMouseWheel(IDrawControl drawControl, MouseWheelEventArgs eventArgs)
		{
			return this.currentManipulator != null && this.currentManipulator.OnMouseWheel(drawControl, eventArgs);
		}

		public bool OnClick(IDrawControl drawControl, EventArgs eventArgs)
		{
			return this.currentManipulator != null && this.currentManipulator.OnClick(drawControl, eventArgs);
		}

		public bool OnDoubleClick(IDrawControl drawControl, EventArgs eventArgs)
		{
			return this.currentManipulator != null && this.currentManipulator.OnDoubleClick(drawControl, eventArgs);
		}

		public bool OnKeyDown(IDrawControl drawControl, KeyEventArgs eventArgs)
		{
			return this.currentManipulator != null && this.currentManipulator.OnKeyDown(drawControl, eventArgs);
		}
		#endregion

		#region Private Helpers
		/// <summary>
		/// Call to tell the Manager that the conditions for manipulator activation have changed
		/// </summary>
		/// <param name="selectionOnly">Flag to optimize what needs to be done after restarting the manipulation.</param>
		public void RestartManipulation(bool selectionOnly = false)
		{
			// The finally block queues a frame even if choosing or activating throws;
			// selectionOnly, passed by the selection handler, asks for a SelectionOnly frame
			// instead of a full one.
			try
			{
				var newManipulator = this.DetermineManipulator();
				// An inactive manipulator is replaced without OnDeactivate. When the lookup
				// returns the same active instance, it is committed, deactivated and activated
				// again.
				if (this.currentManipulator != null && this.currentManipulator.Active)
				{
					this.currentManipulator.OnCommitEdit();
					this.currentManipulator.OnDeactivate();
				}

				this.currentManipulator = newManipulator;

				if (this.currentManipulator != null)
				{
					this.currentManipulator.OnActivate();
				}
			}
			finally
			{
				if (selectionOnly)
				{
					this.frameQueueing.QueueFrame(QueueFrameType.SelectionOnly);
				}
				else
				{
					this.frameQueueing.QueueFrame();
				}
			}
		}

		public void AutoPickManipulatorHandle(IDrawControl drawControl)
		{
			if (this.currentManipulator != null)
			{
				this.currentManipulator.AutoPickHandle(drawControl);
			}
		}

		/// <summary>
		/// Previews the manipulator a given mode would get without making it current. Measure mode
		/// never allows auto-picking, and the mouse-actor manager is not consulted here, unlike in
		/// DetermineManipulator.
		/// </summary>
		public bool CanAutoPickManipulatorHandle(IDrawControl drawControl, ManipulateModes mode)
		{
			if (this.selectingMode.CurrentMode == SelectingModes.Measure)
			{
				return false;
			}

			var newManipulator = this.objectManipulatorManager.AcquireManipulator(mode, this.selectingMode.CurrentMode);

			// If the object manager gives nothing for that mode, the current manipulator answers
			// instead; with no current manipulator the result is false.
			if (newManipulator == null && this.currentManipulator != null)
			{
				return this.currentManipulator.CanAutoPickHandle(drawControl);
			}
			else if (newManipulator == null)
			{
				return false;
			}

			return newManipulator.CanAutoPickHandle(drawControl);
		}

		private Manipulator DetermineManipulator()
		{
			// The mouse-actor manager takes priority: if both managers return a manipulator for
			// the current mode, the mouse-actor one is used.
			var mouseManipulator = this.mouseActorManipulatorManager.AcquireManipulator(this.manipulateMode.CurrentMode);
			if (mouseManipulator != null)
			{
				return mouseManipulator;
			}

			var newManipulator = this.objectManipulatorManager.AcquireManipulator(this.manipulateMode.CurrentMode, this.selectingMode.CurrentMode);
			if (newManipulator != null)
			{
				return newManipulator;
			}

			return null;
		}

		/// <summary>
		/// A convenience property for querying whether there are selected items in the selection
		/// </summary>
		public bool HasCurrentSelections
		{
			get
			{
				// Count() enumerates the whole selection to test for a single item.
				return this.currentSelections.Count() > 0;
			}
		}

		/// <summary>
		/// Call to find out whether the current manipulator needs to pick an object.
		/// This is necessary because some manipulators freeze all mouse events while active.
		/// </summary>
		/// <returns>True if the current manipulator requires pickable objects</returns>
		public bool CurrentManipulatorRequiresPicking()
		{
			if (this.currentManipulator == null)
			{
				return false;
			}

			return this.currentManipulator.RequiresPicking();
		}

		/// <summary>
		/// The checks run in a fixed order and the first match restarts manipulation once and
		/// returns. A change that reaches the end without matching leaves the current manipulator
		/// in place.
		/// </summary>
		private void RestartManipulationIfSelectionIsDependentOnNode(IBaseDataModel baseDataModel)
		{
			// If there is no manipulator, starting one would be allowed
			if (baseDataModel is IInventoryPartDataModel && this.currentManipulator == null)
			{
				this.RestartManipulation();
				return;
			}

			// Don't restart while manipulating, unless the manipulation is an ObjectManipulator
			if (this.currentManipulator != null)
			{
				// As a result, any manipulator that is not an ObjectManipulator, including a
				// mouse-actor one, is never restarted by data changes here.
				if (this.currentManipulator.IsEditingOrCommittingChanges() || this.currentManipulator as ObjectManipulator == null)
				{
					return;
				}
			}

			if (this.currentViewContext == null)
			{
				return;
			}

			// An object node would restart the manipulator if it is directly selected
			if (baseDataModel != null && this.currentSelections != null && this.currentSelections.IsSelected(baseDataModel))
			{
				// A directly selected node matches whatever its type.
				this.RestartManipulation();
				return;
			}

			// If a part has changed, see whether the part is used by the selection...
			if (baseDataModel is IInventoryPartDataModel)
			{
				// A changed inventory part restarts manipulation when a selected part instance is
				// built from it.
				foreach (var selection in this.currentSelections)
				{
					var part = selection as IPartInstanceDataModel;
					if (part != null && part.InventoryPart == baseDataModel)
					{
						this.RestartManipulation();
						return;
					}
				}
			}

			if (this.currentSelections == null)
			{
				return;
			}

			if (baseDataModel is IPositionableDataModel)
			{
				foreach (var selection in this.currentSelections)
				{
					// Walks each selected item's Parent chain. For example, with C selected, C's
					// parent B and B's parent A, a change on A visits C, B and A and then
					// restarts.
					for (var parent = selection as IPositionableDataModel; parent != null; parent = parent.Parent)
					{
						if (parent == baseDataModel)
						{
							this.RestartManipulation();
							return;
						}
					}
				}
			}

			// When the first selected item is a keyframe, a change to any positionable that has a
			// parent restarts manipulation, whether or not it is related to the keyframe.
			if (this.currentSelections.FirstOrDefault() is IAnimationKeyframeDataModel &&
				baseDataModel is IPositionableDataModel &&
				(baseDataModel as IPositionableDataModel).Parent != null)
			{
				this.RestartManipulation();
				return;
			}
		}
		#endregion

		#region Event Hooks

		private void manipulateMode_ModeChanged(object sender, EventArgs eventArgs)
		{
			this.RestartManipulation();
		}

		/// <summary>
		/// A selecting-mode change restarts manipulation only when the manipulate-mode test passes;
		/// in other modes the current manipulator is kept.
		/// </summary>
		private void selectingMode_ModeChanged(object sender, EventArgs e)
		{
			//Restart manipulation on mode change.
			if (this.manipulateMode.CurrentMode == ManipulateModes.Move || (this.manipulateMode.CurrentMode & ManipulateModes.None) != 0 || (this.manipulateMode.CurrentMode & ManipulateModes.None) != 0)
			{
				this.RestartManipulation();
			}
		}

		private void Selections_SelectionChanged(object sender, EventArgs eventArgs)
		{
			// Transform-mode handling applies only when the sender is an AnimationSelection; the
			// restart at the end runs for any sender that reaches it.
			var selectionObj = sender as AnimationSelection;

			if (selectionObj != null)
			{
				var tmp = this.currentViewContext.Get<IViewportViewModel>();
				var toolbarVM = tmp.ToolbarViewModel;

				// The selection is copied to an array so that its Length can be checked after the
				// loop.
				IBaseDataModel[] new_selection = selectionObj.Selection.ToArray();

				foreach (IBaseDataModel item in new_selection)
				{
					DecalDataModel selected_decal = item as DecalDataModel;
					if (selected_decal != null)
					{
						// The first decal found while transform mode is off turns the mode on and
						// returns, so this event skips the restart at the end. If transform mode
						// is already on, the loop goes on to the next item.
						if (!toolbarVM.IsTransformModeActive)
						{
							// turn on transform mode
							mPrevTransformModeActiveForDecal = toolbarVM.IsTransformModeActive;
							toolbarVM.IsTransformModeActive = true;

							// remember that transform mode was just turned on
							mIsLastSelectionDecal = true;
							return;
						}
					}

					BackgroundDataModel selected_background = item as BackgroundDataModel;
					// A background counts only when physical sky is on and its Guid matches the
					// current background taken from the draw-control manager's currents.
					if (selected_background != null &&
						selected_background.EnablePhysicalSky &&
						selected_background.Guid == this.drawControlManager.CurrentProjectCurrents.CurrentBackground.Guid)
					{
						if (!toolbarVM.IsTransformModeActive)
						{
							// turn on transform mode
							mPrevTransformModeActiveForBackground = toolbarVM.IsTransformModeActive;
							toolbarVM.IsTransformModeActive = true;

							// remember that transform mode was just turned on
							mIsLastSelectionBackground = true;
							return;
						}
					}
				}

				// The mode is restored only when the selection becomes empty. For example,
				// selecting a decal with transform mode off turns it on, and clearing the
				// selection turns it off again; selecting something else keeps it on and the flag
				// stays set.
				if (this.mIsLastSelectionDecal && new_selection.Length == 0)
				{
					toolbarVM.IsTransformModeActive = this.mPrevTransformModeActiveForDecal;
					this.mIsLastSelectionDecal = false;
				}

				if (this.mIsLastSelectionBackground && new_selection.Length == 0)
				{
					toolbarVM.IsTransformModeActive = this.mPrevTransformModeActiveForBackground;
					this.mIsLastSelectionBackground = false;
				}
			}

			// Selection-only changes request a SelectionOnly frame.
			this.RestartManipulation(true);
		}

		private void changes_ReferenceAdded(object sender, ReferenceAddedEventArgs eventArgs)
		{
			// Non-data references are ignored. Both ends are checked because either one may be
			// selected or lie on a selected item's parent chain.
			if (!eventArgs.IsDataReference)
			{
				return;
			}

			this.RestartManipulationIfSelectionIsDependentOnNode(eventArgs.Referrer);
			this.RestartManipulationIfSelectionIsDependentOnNode(eventArgs.Referent);
		}

		private void changes_ReferenceRemoved(object sender, ReferenceRemovedEventArgs eventArgs)
		{
			if (!eventArgs.IsDataReference)
			{
				return;
			}

			this.RestartManipulationIfSelectionIsDependentOnNode(eventArgs.Referrer);
			this.RestartManipulationIfSelectionIsDependentOnNode(eventArgs.Referent);
		}

		private void changes_PropertyChanged(object sender, DataModelPropertyChangedEventArgs eventArgs)
		{
			this.RestartManipulationIfSelectionIsDependentOnNode(eventArgs.DataModel);
		}

		#endregion

		#region Event Hooks

		private void drawControlManager_CurrentChanged(object sender, EventArgs eventArgs)
		{
			// The setter ignores a context that has not changed.
			this.CurrentViewContext = this.drawControlManager.CurrentViewContext;
		}

		private void ProjectCurrents_CurrentsChanged(object sender, EventArgs e)
		{
			// A currents change may change which manipulator applies, so it is chosen again.
			this.RestartManipulation();
		}

		#endregion
	}
}
