/*
 * XZYawManipulator moves movable, positionable items in the XZ plane and turns them about the Y
 * axis. Four handles from the context all sit on one shared center matrix. Their change events
 * translate or rotate the world matrix of each editing item by the handle's incremental change,
 * then move the center by the same amount so the handles follow. Key states swap which handles are
 * shown (free move, X or Z lock, absolute-axis locks, rotation), and ResetHandles restores the
 * full set. OnActivate seeds the center from the selection.
 */
namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
	using ObjectPanarchy.Panarchy;
	using Common.AppFramework.Modes;
	using Common.Base.Types;
	using Common.DataModel.DataModels;

	using Common.DataModel.TransformHierarchy;
	using Common.Interfaces.Drawing;
	using Common.Interfaces.System;
	using Handles;
	using System;
	using System.Linq;
	using System.Windows.Input;

	/// <summary>
	/// This manipulator manipulates the XZ an Yaw Axis of the item.
	/// </summary>
	public class XZYawManipulator : ObjectManipulator
	{
		#region Constructor

		/// <summary>
		/// Generic constructor.
		/// </summary>
		public XZYawManipulator(IHierarchicalContext context, ITransformMath transformMath, IManipulateMode manipulateMode)
			: base(context, manipulateMode)
		{
			xAxis = Context.Get<AxialMoveManipulatorHandle>();
			zAxis = Context.Get<AxialMoveManipulatorHandle>();
			centerBox = Context.Get<PlanarMoveManipulatorHandle>();
			yRotate = Context.Get<PlanarRotationManipulatorHandle>();

			// Done once here, so later handle setup and key states only change the rotation axis
			// and subscriptions, never the arc.
			yRotate.SetFullArc();

			this.transformMath = transformMath;
		}

		#endregion Constructor

		#region Methods

		/// <summary>
		/// The add order matches ResetHandles, so the default layout looks the same after any key
		/// state exits. The X, Z and center-box handles share one handler because each reports a
		/// translation in IncrementalChange.d.
		/// </summary>
		public override void InitializeHandles()
		{
			xAxis.Axis = Float3.XAxis;
			xAxis.ManipulatorPositionChanged += pos_ManipulatorPositionChanged;

			zAxis.Axis = Float3.ZAxis;
			zAxis.ManipulatorPositionChanged += pos_ManipulatorPositionChanged;

			yRotate.RelativeRotationalAxis = Float3.YAxis;
			yRotate.ManipulatorPositionChanged += rot_ManipulatorPositionChanged;

			centerBox.PlaneNormal = Float3.YAxis;
			centerBox.ManipulatorPositionChanged += pos_ManipulatorPositionChanged;

			AddManipulatorHandle(yRotate);
			AddManipulatorHandle(xAxis);
			AddManipulatorHandle(zAxis);
			AddManipulatorHandle(centerBox);
			base.InitializeHandles();
		}

		/// <summary>
		/// Detaches exactly the four handlers attached in InitializeHandles; removing a handler
		/// that was never attached is a no-op in C#.
		/// </summary>
		public override void DeinitializeHandles()
		{
			xAxis.ManipulatorPositionChanged -= pos_ManipulatorPositionChanged;
			zAxis.ManipulatorPositionChanged -= pos_ManipulatorPositionChanged;
			yRotate.ManipulatorPositionChanged -= rot_ManipulatorPositionChanged;
			centerBox.ManipulatorPositionChanged -= pos_ManipulatorPositionChanged;
		}

		public override bool CanManipulatorEdit(IBaseDataModel dataModel)
		{
			// Short-circuits: data that is not IPositionableDataModel, or is not movable, returns
			// false before the base check runs.
			return (dataModel is IPositionableDataModel &&
					  (dataModel as IPositionableDataModel).IsMovable &&
					  base.CanManipulatorEdit(dataModel));
		}

		#endregion Methods

		#region Overrides

		public override void OnActivate()
		{
			base.OnActivate();

			// Computed after base.OnActivate, because DetermineInitialMatrix reads the current
			// view context and selection.
			Matrix34 initialMatrix = DetermineInitialMatrix();
			SetPosition(initialMatrix);
		}

		protected override void InitializeKeyStates()
		{
			// No key state is active until one is entered.
			CurrentKeyState = null;

			MoveKeyState = new KeyState { Key = Key.None };
			RotationKeyState = new KeyState { Key = Key.None };

			// MOVE
			MoveKeyState.OnEnter = (drawControl) =>
			{
				// Every OnEnter follows the same steps: clear the handles, add only the ones
				// usable in this mode, select one, call OnPicked with the draw control, then
				// OnBeginEdit.
				Handles.Clear();

				AddManipulatorHandle(xAxis);
				AddManipulatorHandle(zAxis);
				AddManipulatorHandle(centerBox);

				// The center box is chosen so that free movement in the XZ plane is the default in
				// move mode.
				selectedHandle = centerBox;
				selectedHandle.Selected = true;
				selectedHandle.OnPicked(drawControl);
				OnBeginEdit();
			};

			MoveKeyState.OnExit = new Action(ResetHandles);

			KeyState xLock = new KeyState { Key = Key.X };
			KeyState zLock = new KeyState { Key = Key.Z };

			xLock.OnEnter = (drawControl) =>
			{
				Handles.Clear();

				AddManipulatorHandle(xAxis);

				selectedHandle = xAxis;
				selectedHandle.Selected = true;
				selectedHandle.OnPicked(drawControl);

				OnBeginEdit();
			};

			xLock.OnExit = () =>
			{
				selectedHandle.Selected = false;
			};

			// Both axis locks hang off MoveKeyState, each naming the other; the absolute locks
			// below are attached the same way to xLock and zLock.
			KeyState.AttachKeyState(xLock, MoveKeyState, zLock);

			zLock.OnEnter = (drawControl) =>
			{
				Handles.Clear();

				AddManipulatorHandle(zAxis);
				selectedHandle = zAxis;
				selectedHandle.Selected = true;
				selectedHandle.OnPicked(drawControl);

				OnBeginEdit();
			};

			zLock.OnExit = () =>
			{
				selectedHandle.Selected = false;
			};

			KeyState.AttachKeyState(zLock, MoveKeyState, xLock);

			// Each absolute lock uses the same key to enter and exit. Entering flips
			// UseAbsoluteAxis, and exiting resets it from user settings, so the flip never
			// outlasts the lock.
			KeyState xAbsLock = new KeyState { Key = Key.X, ExitKey = Key.X, ParentKeyState = MoveKeyState };
			KeyState zAbsLock = new KeyState { Key = Key.Z, ExitKey = Key.Z, ParentKeyState = MoveKeyState };

			xAbsLock.OnEnter = (drawControl) =>
			{
				Handles.Clear();
				AddManipulatorHandle(xAxis);
				xAxis.UseAbsoluteAxis = !xAxis.UseAbsoluteAxis;
				selectedHandle = xAxis;
				selectedHandle.Selected = true;
				selectedHandle.OnPicked(drawControl);
				OnBeginEdit();
			};

			xAbsLock.OnExit = () =>
			{
				xAxis.UseAbsoluteAxis = context.Get<IUserSettings>().UseAbsoluteManipulation;
				xAxis.Selected = false;
			};

			KeyState.AttachKeyState(xAbsLock, xLock, zAbsLock);

			zAbsLock.OnEnter = (drawControl) =>
			{
				Handles.Clear();
				AddManipulatorHandle(zAxis);
				zAxis.UseAbsoluteAxis = !zAxis.UseAbsoluteAxis;
				selectedHandle = zAxis;
				selectedHandle.Selected = true;
				selectedHandle.OnPicked(drawControl);
				OnBeginEdit();
			};

			zAbsLock.OnExit = () =>
			{
				zAxis.UseAbsoluteAxis = context.Get<IUserSettings>().UseAbsoluteManipulation;
				selectedHandle.Selected = false;
			};

			KeyState.AttachKeyState(zAbsLock, zLock, xAbsLock);

			// ROTATE
			RotationKeyState.OnEnter = (drawControl) =>
			{
				Handles.Clear();

				AddManipulatorHandle(yRotate);

				selectedHandle = yRotate;
				selectedHandle.Selected = true;
				selectedHandle.OnPicked(drawControl);

				OnBeginEdit();
			};

			RotationKeyState.OnExit = new Action(ResetHandles);
		}

		/// <summary>
		/// The null check covers exits from states where no handle was selected.
		/// </summary>
		protected override void ResetHandles()
		{
			Handles.Clear();

			AddManipulatorHandle(yRotate);
			AddManipulatorHandle(xAxis);
			AddManipulatorHandle(zAxis);
			AddManipulatorHandle(centerBox);

			if (selectedHandle != null)
			{
				selectedHandle.Selected = false;
				selectedHandle = null;
			}
		}

		#endregion Overrides

		#region Private Methods

		/// <summary>
		/// All four handles share one matrix, so they draw at one pivot; the translation part of
		/// centerPosition is also the rotation pivot.
		/// </summary>
		private void SetPosition(Matrix34 worldMatrix)
		{
			centerPosition = worldMatrix;

			xAxis.Position = centerPosition;
			yRotate.Position = centerPosition;
			zAxis.Position = centerPosition;
			centerBox.Position = centerPosition;
		}

		#endregion Private Methods

		#region Methods

		/// <summary>
		/// With no view context the result is identity. With exactly one editable item it is that
		/// item's full world matrix, so the handles take its orientation. Otherwise it is a pure
		/// translation to the selection center, with no rotation.
		/// </summary>
		public Matrix34 DetermineInitialMatrix()
		{
			if (CurrentViewContext == null)
			{
				return Matrix34.Identity;
			}
			if (CurrentAnimationSelection.Count() == 1)
			{
				var obj = CurrentAnimationSelection.FirstOrDefault();

				if (CanManipulatorEdit(obj))
				{
					return (obj as IPositionableDataModel).GetWorldMatrix();
				}
			}
			return Matrix34.Translation(CalculateCenterPosition());
		}

		public override void InitializeEditingData(IBaseDataModel dataModel)
		{
			AddEditingData(dataModel);
		}

		#endregion Methods

		#region EventHandlers

		/// <summary>
		/// Event handler for manipulator position change.
		/// </summary>
		private void pos_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
		{
			// Only the translation part of the change is used. For example, an item at (2,0,5)
			// with d = (1,0,-1) moves to (3,0,4).
			foreach (var edittingData in EdittingData
				.Select(data => data as IPositionableDataModel))
			{
				CurrentUiPositionChanger.ChangeWorldPosition(edittingData, transformMath.Translate(edittingData.GetWorldMatrix(), eventArgs.IncrementalChange.d));
			}

			Changed = true;
			// The center moves by the same delta after the items, so the handles stay on them.
			SetPosition(transformMath.Translate(centerPosition, eventArgs.IncrementalChange.d));
		}

		private void rot_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
		{
			foreach (var edittingData in EdittingData
				.Select(data => data as IPositionableDataModel))
			{
				// Each item is rotated about the shared pivot centerPosition.d, not its own
				// origin, so several items orbit together.
				CurrentUiPositionChanger.ChangeWorldPosition(edittingData, transformMath.RotateAroundPoint(edittingData.GetWorldMatrix(), eventArgs.IncrementalChange, centerPosition.d));
			}

			Changed = true;
			// Runs after the loop, so every item used the same pivot. Rotating the center about
			// its own translation keeps its position and changes only its orientation.
			SetPosition(transformMath.RotateAroundPoint(centerPosition, eventArgs.IncrementalChange, centerPosition.d));
		}

		#endregion EventHandlers

		#region Fields

		/// <summary>
		/// Obtained in the constructor and configured in InitializeHandles; key states add and
		/// remove them from Handles but never replace them.
		/// </summary>
		private readonly AxialMoveManipulatorHandle xAxis;
		private readonly AxialMoveManipulatorHandle zAxis;
		private readonly PlanarMoveManipulatorHandle centerBox;
		private readonly PlanarRotationManipulatorHandle yRotate;

		/// <summary>
		/// The center position of the manipulator.
		/// </summary>
		private Matrix34 centerPosition = Matrix34.Identity;

		/// <summary>
		/// Math drivers for do an atomic transformation on an asset.
		/// </summary>
		private ITransformMath transformMath;

		#endregion Fields
	}
}
