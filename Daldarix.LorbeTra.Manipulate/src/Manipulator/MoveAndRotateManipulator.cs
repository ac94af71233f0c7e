/*
 * Moves and rotates the world-positionable models in the selection, using nine drag handles that
 * share one center frame. The constructor takes three move-axis handles, three move-plane handles
 * and three rotation handles from the hierarchical context. InitializeHandles gives each handle
 * its axis, subscribes its change event and shows the enabled groups. OnActivate and OnBeginEdit
 * rebuild the center from the selection, and SetPosition copies it to every handle. When a handle
 * reports an incremental change, each editing model's world matrix is translated or rotated about
 * the center, the center follows, and PostModify runs; key states built in InitializeKeyStates
 * narrow the visible handles to one axis and ResetHandles restores them.
 */
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// Builds on ObjectManipulator, which supplies Context, Handles, selectedHandle, the key-state
    /// slots, the current selection and the UI changers used here.
    /// </summary>
    public class MoveAndRotateManipulator : ObjectManipulator
    {
        #region Handles
        /// <summary>
        /// Axis-constrained move handles; their axes are set in InitializeHandles and their drags
        /// go to Mov_ManipulatorPositionChanged.
        /// </summary>
        private readonly AxialMoveManipulatorHandle xAxis;
        private readonly AxialMoveManipulatorHandle yAxis;
        private readonly AxialMoveManipulatorHandle zAxis;
        /// <summary>
        /// Plane move handles named after their plane, so each normal is the remaining axis
        /// (yzPlane has normal X); their drags go to CenterMov_ManipulatorPositionChanged, which
        /// chooses between moving and recentering by mouse button.
        /// </summary>
        private readonly PlanarMoveManipulatorHandle yzPlane;
        private readonly PlanarMoveManipulatorHandle xzPlane;
        private readonly PlanarMoveManipulatorHandle xyPlane;

        /// <summary>
        /// Rotation handles whose axes are set relative to the center frame; their drags go to
        /// Rot_ManipulatorPositionChanged.
        /// </summary>
        private readonly PlanarRotationManipulatorHandle xAxisRot;
        private readonly PlanarRotationManipulatorHandle yAxisRot;
        private readonly PlanarRotationManipulatorHandle zAxisRot;
        #endregion

        #region Properties
        protected IManipulatorDrawingToolkit ManipulatorDrawingToolkit { get; }
        protected IDrawingManager DrawingManager { get; }
        protected IProgressManager ProgressManager { get; }
        protected IProjectDrawingManager ProjectDrawingManager { get; }

        /// <summary>
        /// The shared frame for all handles: its d column is the pivot for rotations and the spot
        /// where the grey circle is drawn. Change it through SetPosition, not directly, or the
        /// handles fall out of step with it.
        /// </summary>
        protected Matrix34 CenterPosition { get; set; } = Matrix34.Identity;
        #endregion

        /// <summary>
        /// Both start true and are reset to true by DetermineInitialMatrix, which clears one if an
        /// editable model can't move or rotate; InitializeHandles and ResetHandles read them to
        /// choose which handle groups to show.
        /// </summary>
        private bool enableMove = true;
        private bool enableRotation = true;

        /// <summary>
        /// Set on every mouse move and read by RecenterOnMousePoint as the pick point and control;
        /// both stay at their defaults until the first move arrives.
        /// </summary>
        private Point lastMousePosition;
        private IDrawControl lastControl;

        private readonly ITransformMath transformMath;

        #region CTor
        public MoveAndRotateManipulator(
            IHierarchicalContext context,
            IManipulatorDrawingToolkit manipulatorDrawingToolkit,
            ITransformMath transformMath,
            IDrawingManager drawingManager,
            IProgressManager progressManager,
            IProjectDrawingManager projectDrawingManager,
            IManipulateMode manipulateMode)
            : base(context, manipulateMode)
        {
            ManipulatorDrawingToolkit = manipulatorDrawingToolkit;
            ProjectDrawingManager = projectDrawingManager;
            ProgressManager = progressManager;
            DrawingManager = drawingManager;
            this.transformMath = transformMath;

            // One Get call per field; each result gets its own axis in InitializeHandles, so if
            // the context handed back a shared instance, the last assignment would apply to all
            // three fields.
            xAxisRot = Context.Get<PlanarRotationManipulatorHandle>();
            yAxisRot = Context.Get<PlanarRotationManipulatorHandle>();
            zAxisRot = Context.Get<PlanarRotationManipulatorHandle>();

            xAxis = Context.Get<AxialMoveManipulatorHandle>();
            yAxis = Context.Get<AxialMoveManipulatorHandle>();
            zAxis = Context.Get<AxialMoveManipulatorHandle>();

            yzPlane = Context.Get<PlanarMoveManipulatorHandle>();
            xzPlane = Context.Get<PlanarMoveManipulatorHandle>();
            xyPlane = Context.Get<PlanarMoveManipulatorHandle>();
        }
        #endregion

        public void OnTearingDown() { }

        /// <summary>
        /// Every handle gets its axis and handler, whatever the flags, so DeinitializeHandles can
        /// unsubscribe all nine without checks; only the enabled groups become visible. The base
        /// call comes last, after the handle list is filled.
        /// </summary>
        public override void InitializeHandles()
        {
            xAxis.Axis = Float3.XAxis;
            xAxis.ManipulatorPositionChanged += Mov_ManipulatorPositionChanged;
            yAxis.Axis = Float3.YAxis;
            yAxis.ManipulatorPositionChanged += Mov_ManipulatorPositionChanged;
            zAxis.Axis = Float3.ZAxis;
            zAxis.ManipulatorPositionChanged += Mov_ManipulatorPositionChanged;
            // A plane handle takes its normal, so X here constrains the drag to the YZ plane.
            yzPlane.PlaneNormal = Float3.XAxis;
            yzPlane.ManipulatorPositionChanged += CenterMov_ManipulatorPositionChanged;
            xzPlane.PlaneNormal = Float3.YAxis;
            xzPlane.ManipulatorPositionChanged += CenterMov_ManipulatorPositionChanged;
            xyPlane.PlaneNormal = Float3.ZAxis;
            xyPlane.ManipulatorPositionChanged += CenterMov_ManipulatorPositionChanged;

            xAxisRot.RelativeRotationalAxis = Float3.XAxis;
            xAxisRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;
            yAxisRot.RelativeRotationalAxis = Float3.YAxis;
            yAxisRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;
            zAxisRot.RelativeRotationalAxis = Float3.ZAxis;
            zAxisRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;

            // Rotation handles are added before move handles; ResetHandles keeps the same order.
            if (enableRotation)
            {
                AddManipulatorHandle(xAxisRot);
                AddManipulatorHandle(yAxisRot);
                AddManipulatorHandle(zAxisRot);
            }
            if (enableMove)
            {
                AddManipulatorHandle(xAxis);
                AddManipulatorHandle(yAxis);
                AddManipulatorHandle(zAxis);
                AddManipulatorHandle(yzPlane);
                AddManipulatorHandle(xzPlane);
                AddManipulatorHandle(xyPlane);
            }

            base.InitializeHandles();
        }
        /// <summary>
        /// Removes exactly the subscriptions InitializeHandles added, so a later InitializeHandles
        /// call doesn't attach the handlers twice.
        /// </summary>
        public override void DeinitializeHandles()
        {
            xAxis.ManipulatorPositionChanged -= Mov_ManipulatorPositionChanged;
            yAxis.ManipulatorPositionChanged -= Mov_ManipulatorPositionChanged;
            zAxis.ManipulatorPositionChanged -= Mov_ManipulatorPositionChanged;
            yzPlane.ManipulatorPositionChanged -= CenterMov_ManipulatorPositionChanged;
            xzPlane.ManipulatorPositionChanged -= CenterMov_ManipulatorPositionChanged;
            xyPlane.ManipulatorPositionChanged -= CenterMov_ManipulatorPositionChanged;

            xAxisRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;
            yAxisRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;
            zAxisRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;

        }

        #region Drawing
        /// <summary>
        /// Marks the pivot with a grey circle at the center's translation before the base drawing
        /// runs.
        /// </summary>
        public override void OnDraw(IDrawingPass pass, Common.Interfaces.Contexts.IDeviceAdapterBaseContext deviceAdapterContext)
        {
            ManipulatorDrawingToolkit.DrawGreyCircle(pass, CenterPosition.d);
            base.OnDraw(pass, deviceAdapterContext);
        }
        #endregion

        #region Locic management
        /// <summary>
        /// Accepts a model only if it is world-positionable, movable and rotatable, and the base
        /// class also accepts it.
        /// </summary>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            return dataModel is IWorldPositionableDataModel worldPositionableDataModel
                && worldPositionableDataModel.IsMovable
                && worldPositionableDataModel.IsRotatable
                && base.CanManipulatorEdit(dataModel);
        }
        #endregion

        #region Activation Management
        /// <summary>
        /// Orthonormalizing removes scale and skew from the selection's matrix, so the handle axes
        /// stay unit length and perpendicular. The handles are placed before base activation runs.
        /// </summary>
        public override void OnActivate()
        {
            var newMatrix = DetermineInitialMatrix();
            newMatrix.Orthonormalize();
            SetPosition(newMatrix);
            base.OnActivate();
        }
        /// <summary>
        /// Every key state that picks a single handle calls this, so entering such a state
        /// re-centers the handles on the current selection before editing starts.
        /// </summary>
        public override void OnBeginEdit()
        {
            var newMatrix = DetermineInitialMatrix();
            newMatrix.Orthonormalize();
            SetPosition(newMatrix);
            base.OnBeginEdit();
        }
        #endregion

        #region Mouse Management
        /// <summary>
        /// The position is taken relative to the control that raised the event, the same control
        /// later passed to the picking calls.
        /// </summary>
        public override bool OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs)
        {
            lastMousePosition = eventArgs.GetPosition(drawControl);
            lastControl = drawControl;
            return base.OnMouseMove(drawControl, eventArgs);
        }
        #endregion

        /// <summary>
        /// Builds two trees of key states, one for moving and one for rotating. Each root has
        /// Key.None and shows its whole handle group. Pressing X, Y or Z leaves only that axis's
        /// handle, preselected and picked. Pressing the same key again toggles between the handle's
        /// local and absolute axis.
        /// </summary>
        protected override void InitializeKeyStates()
        {
            CurrentKeyState = null;

            // Motion
            MoveKeyState = new KeyState { Key = Key.None };
            // Shows only the move handles and preselects the XZ plane handle (normal Y), so a drag
            // starts as a horizontal move at once.
            MoveKeyState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(yzPlane);
                AddManipulatorHandle(xzPlane);
                AddManipulatorHandle(xyPlane);
                AddManipulatorHandle(xAxis);
                AddManipulatorHandle(yAxis);
                AddManipulatorHandle(zAxis);

                selectedHandle = xzPlane;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            // Leaving move mode restores the default handle set and clears the selection.
            MoveKeyState.OnExit = ResetHandles;

            // Single-axis move states; each shows one axial handle and ends with that handle
            // deselected.
            var xState = new KeyState { Key = Key.X };
            var yState = new KeyState { Key = Key.Y };
            var zState = new KeyState { Key = Key.Z };

            // Clearing Handles first leaves the X axis handle as the only one that can be hit or
            // drawn.
            xState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(xAxis);

                selectedHandle = xAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            xState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };
            // Links the X state to the move root and to its Y and Z sibling states; the Y and Z
            // states below are linked the same way.
            KeyState.AttachKeyState(xState, MoveKeyState, yState, zState);

            yState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(yAxis);

                selectedHandle = yAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            yState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(yState, MoveKeyState, xState, zState);

            zState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(zAxis);

                selectedHandle = zAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            zState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(zState, MoveKeyState, xState, yState);

            // Global axis override, absolute axis
            var xAbsState = new KeyState { Key = Key.X, ExitKey = Key.X, ParentKeyState = MoveKeyState };
            var yAbsState = new KeyState { Key = Key.Y, ExitKey = Key.Y, ParentKeyState = MoveKeyState };
            var zAbsState = new KeyState { Key = Key.Z, ExitKey = Key.Z, ParentKeyState = MoveKeyState };

            // Toggling, rather than setting, lets the second X press flip the handle to whichever
            // axis mode it wasn't in. Example: with absolute manipulation off in the settings, the
            // handle switches from local to global.
            xAbsState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(xAxis);
                xAxis.UseAbsoluteAxis = !xAxis.UseAbsoluteAxis;

                selectedHandle = xAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            // Exit restores the user setting instead of toggling back, so a run of presses can't
            // leave the handle in the wrong mode.
            xAbsState.OnExit = () =>
            {
                xAxis.UseAbsoluteAxis = Context.Get<IUserSettings>().UseAbsoluteManipulation;
                xAxis.Selected = false;
            };
            KeyState.AttachKeyState(xAbsState, xState, yAbsState, zAbsState);

            yAbsState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(yAxis);
                yAxis.UseAbsoluteAxis = !yAxis.UseAbsoluteAxis;

                selectedHandle = yAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            yAbsState.OnExit = () =>
            {
                yAxis.UseAbsoluteAxis = Context.Get<IUserSettings>().UseAbsoluteManipulation;
                yAxis.Selected = false;
            };
            KeyState.AttachKeyState(yAbsState, yState, xAbsState, zAbsState);

            zAbsState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(zAxis);
                zAxis.UseAbsoluteAxis = !zAxis.UseAbsoluteAxis;

                selectedHandle = zAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            zAbsState.OnExit = () =>
            {
                zAxis.UseAbsoluteAxis = Context.Get<IUserSettings>().UseAbsoluteManipulation;
                selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(zAbsState, zState, xAbsState, yAbsState);

            // Rotation
            RotationKeyState = new KeyState { Key = Key.None };
            // Shows only the three rotation rings. Unlike the move root, it preselects no handle
            // and doesn't recompute the center here.
            RotationKeyState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(xAxisRot);
                AddManipulatorHandle(yAxisRot);
                AddManipulatorHandle(zAxisRot);
            };
            RotationKeyState.OnExit = ResetHandles;

            // Single-axis rotation states, built the same way as the move ones but with the
            // rotation handles.
            var xAxisRotState = new KeyState { Key = Key.X };
            var yAxisRotState = new KeyState { Key = Key.Y };
            var zAxisRotState = new KeyState { Key = Key.Z };

            // Leaves only the X rotation ring, selects and picks it, then re-centers through
            // OnBeginEdit.
            xAxisRotState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(xAxisRot);

                selectedHandle = xAxisRot;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            xAxisRotState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(xAxisRotState, RotationKeyState, yAxisRotState, zAxisRotState);

            yAxisRotState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(yAxisRot);

                selectedHandle = yAxisRot;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            yAxisRotState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(yAxisRotState, RotationKeyState, xAxisRotState, zAxisRotState);

            zAxisRotState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(zAxisRot);

                selectedHandle = zAxisRot;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            zAxisRotState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(zAxisRotState, RotationKeyState, xAxisRotState, yAxisRotState);

            // Global axis override, absolute axis rotation
            var xAbsRotState = new KeyState { Key = Key.X, ExitKey = Key.X, ParentKeyState = RotationKeyState };
            var yAbsRotState = new KeyState { Key = Key.Y, ExitKey = Key.Y, ParentKeyState = RotationKeyState };
            var zAbsRotState = new KeyState { Key = Key.Z, ExitKey = Key.Z, ParentKeyState = RotationKeyState };

            // Same toggle as the move override: a second X press switches the X ring between its
            // relative and absolute axis. The user setting is restored on exit.
            xAbsRotState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(xAxisRot);
                xAxisRot.UseAbsoluteAxis = !xAxisRot.UseAbsoluteAxis;

                selectedHandle = xAxisRot;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            xAbsRotState.OnExit = () =>
            {
                xAxisRot.UseAbsoluteAxis = Context.Get<IUserSettings>().UseAbsoluteManipulation;
                xAxisRot.Selected = false;
            };
            KeyState.AttachKeyState(xAbsRotState, xAxisRotState, yAbsRotState, zAbsRotState);

            yAbsRotState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(yAxisRot);
                yAxisRot.UseAbsoluteAxis = !yAxisRot.UseAbsoluteAxis;

                selectedHandle = yAxisRot;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            yAbsRotState.OnExit = () =>
            {
                yAxisRot.UseAbsoluteAxis = Context.Get<IUserSettings>().UseAbsoluteManipulation;
                yAxisRot.Selected = false;
            };
            KeyState.AttachKeyState(yAbsRotState, yAxisRotState, xAbsRotState, zAbsRotState);

            zAbsRotState.OnEnter = (drawControl) =>
            {
                Handles.Clear();

                AddManipulatorHandle(zAxisRot);
                zAxisRot.UseAbsoluteAxis = !zAxisRot.UseAbsoluteAxis;

                selectedHandle = zAxisRot;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            zAbsRotState.OnExit = () =>
            {
                zAxisRot.UseAbsoluteAxis = Context.Get<IUserSettings>().UseAbsoluteManipulation;
                zAxisRot.Selected = false;
            };
            KeyState.AttachKeyState(zAbsRotState, zAxisRotState, xAbsRotState, yAbsRotState);
        }


        /// <summary>
        /// Rebuilds the list in the same order and under the same flags as InitializeHandles. The
        /// selection is cleared last, and only when set, so a handle's Selected flag doesn't
        /// outlive the key state that chose it.
        /// </summary>
        protected override void ResetHandles()
        {
            Handles.Clear();
            if (enableRotation)
            {
                AddManipulatorHandle(xAxisRot);
                AddManipulatorHandle(yAxisRot);
                AddManipulatorHandle(zAxisRot);
            }
            if (enableMove)
            {
                AddManipulatorHandle(xAxis);
                AddManipulatorHandle(yAxis);
                AddManipulatorHandle(zAxis);
                AddManipulatorHandle(yzPlane);
                AddManipulatorHandle(xzPlane);
                AddManipulatorHandle(xyPlane);
            }

            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
                selectedHandle = null;
            }
        }

        /// <summary>
        /// The single place that keeps all nine handles on the same frame as CenterPosition; it
        /// runs after every edit so the handles travel with the models.
        /// </summary>
        public void SetPosition(Matrix34 newCenterPos)
        {
            CenterPosition = newCenterPos;
            xAxis.Position = CenterPosition;
            yAxis.Position = CenterPosition;
            zAxis.Position = CenterPosition;

            yzPlane.Position = CenterPosition;
            xzPlane.Position = CenterPosition;
            xyPlane.Position = CenterPosition;

            xAxisRot.Position = CenterPosition;
            yAxisRot.Position = CenterPosition;
            zAxisRot.Position = CenterPosition;
        }

        /// <summary>
        /// Only world-positionable models become editing data; the drag handlers cast each entry
        /// with `as` and depend on this filter.
        /// </summary>
        public override void InitializeEditingData(IBaseDataModel dataModel)
        {
            if (dataModel is IWorldPositionableDataModel)
            {
                AddEditingData(dataModel);
            }
        }

        /// <summary>
        /// Computes the frame for the handles. With exactly one editable model it returns that
        /// model's world matrix, so the handles align with its axes. With two or more it returns a
        /// pure translation to CalculateCenterPosition, with world-aligned axes. With none it
        /// returns Identity. Example: two models selected means Matrix34.Translation of their
        /// center.
        /// </summary>
        private Matrix34 DetermineInitialMatrix()
        {
            enableMove = true;
            enableRotation = true;

            // Without a view context it returns Identity, with both flags already set back to
            // true.
            if (CurrentViewContext == null)
            {
                return Matrix34.Identity;
            }

            var pos = Matrix34.Identity;
            var count = 0;

            foreach (var dataModel in CurrentAnimationSelection)
            {
                if (CanManipulatorEdit(dataModel))
                {
                    var wpdm = dataModel as IWorldPositionableDataModel;
                    // Overwritten on each match; the last value is used only when count ends at 1.
                    pos = wpdm.GetWorldMatrix();
                    count++;

                    if (!wpdm.IsMovable)
                    {
                        enableMove = false;
                    }
                    if (!wpdm.IsRotatable)
                    {
                        enableRotation = false;
                    }
                }
            }

            return count > 1
                ? Matrix34.Translation(CalculateCenterPosition())
                : pos;
        }

        /// <summary>
        /// IncrementalChange is applied around the center's translation to every model inside one
        /// composite command, so the per-model changes are grouped. The center is then rotated by
        /// the same increment so the rings stay on the models.
        /// </summary>
        private void Rot_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            using (CurrentUiChanger.BeginCompositeCommand())
            {
                foreach (var dataModel in EdittingData.Select((data) => data as IWorldPositionableDataModel))
                {
                    CurrentUiPositionChanger.ChangeWorldPosition(dataModel,
                    transformMath.RotateAroundPoint(dataModel.GetWorldMatrix(),
                        eventArgs.IncrementalChange, CenterPosition.d));
                }
            }

            SetPosition(transformMath.RotateAroundPoint(CenterPosition,
                eventArgs.IncrementalChange, CenterPosition.d));
            PostModify();
            Changed = true;
        }
        /// <summary>
        /// The left button moves along the picked plane; the right button recenters on the point
        /// under the mouse; any other button is ignored.
        /// </summary>
        private void CenterMov_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            if (CurrentButton == MouseButton.Left)
            {
                Mov_ManipulatorPositionChanged(sender, eventArgs);
            }
            else if (CurrentButton == MouseButton.Right)
            {
                RecenterOnMousePoint(sender, eventArgs);
            }
        }
        /// <summary>
        /// Models are shifted by only the d part of the increment through Translate, while the
        /// center receives the whole increment through RotateAroundPoint about its own origin.
        /// </summary>
        private void Mov_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            foreach (var dataModel in EdittingData.Select((data) => data as IWorldPositionableDataModel))
            {
                CurrentUiPositionChanger.ChangeWorldPosition(dataModel,
                    transformMath.Translate(dataModel.GetWorldMatrix(),
                    eventArgs.IncrementalChange.d));
            }

            SetPosition(transformMath.RotateAroundPoint(CenterPosition,
                eventArgs.IncrementalChange, CenterPosition.d));
            PostModify();
            Changed = true;
        }
        /// <summary>
        /// Picks a surface point under the last mouse position, passing the selection as a list,
        /// inside a progress job. An invalid pick returns before any change. With Shift held, the
        /// models are only moved onto the point. Otherwise a surface normal is also picked, and
        /// each model's b axis is turned onto it before the move.
        /// </summary>
        private void RecenterOnMousePoint(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            using (var job = ProgressManager.CreateJob(ManipulateResource.MoveAndRotateManipulator_Move_to_Point_ProgressState))
            {
                var list = new List<IBaseDataModel>();
                foreach (var dataModel in CurrentAnimationSelection)
                {
                    list.Add(dataModel);
                }

                var point = lastMousePosition;

                Float3 newWorldPos;
                // The position pick is weighted 0.5 and the normal pick 1; returning inside the
                // using blocks still disposes the task and the job.
                using (job.CreateTask(.5f))
                {
                    newWorldPos = ProjectDrawingManager.PickPosition(CurrentAnimationCurrents,
                        CurrentAnimationAssetAccessor,
                        lastControl,
                        point,
                        list,
                        job,
                        out var valid);

                    if (!valid)
                    {
                        return;
                    }
                }

                // Keyboard.Modifiers is read when the event arrives, so Shift must be held at the
                // moment of the drag.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    //reset center
                    using (CurrentUiChanger.BeginCompositeCommand())
                    {
                        // Translating by the point minus the model's own origin puts every origin
                        // exactly on the point. Example: origin (1,2,3), point (4,2,0), delta
                        // (3,0,-3); several models therefore end up at one position.
                        foreach (var dataModel in EdittingData.Select((data) => data as IWorldPositionableDataModel))
                        {
                            CurrentUiPositionChanger.ChangeWorldPosition(dataModel,
                                transformMath.Translate(dataModel.GetWorldMatrix(),
                                newWorldPos - dataModel.GetWorldMatrix().d));
                        }
                    }

                    // The center is moved onto the same point so the handles stay on the models.
                    SetPosition(transformMath.Translate(CenterPosition,
                        newWorldPos - CenterPosition.d));
                    PostModify();
                    Changed = true;

                    return;
                }

                bool normalValid;

                Float3 normal;
                using (var taskPickNormal = job.CreateTask(1))
                {
                    normal = ProjectDrawingManager.PickNormal(CurrentAnimationCurrents,
                        CurrentAnimationAssetAccessor,
                        lastControl,
                        point,
                        list,
                        job,
                        out normalValid);
                }

                // An invalid normal aborts after the position pick, so nothing is moved in that
                // case.
                if (!normalValid)
                {
                    return;
                }

                //Rotate to normal and move to new position
                using (CurrentUiChanger.BeginCompositeCommand())
                {
                    foreach (var dataModel in EdittingData.Select((data) => data as IWorldPositionableDataModel))
                    {
                        var cross = dataModel.GetWorldMatrix().b;
                        // Example: b = (0,1,0) and normal = (1,0,0) give axis (0,0,-1) with length
                        // 1 and dot 0, so the angle is pi/2 about -Z.
                        var axis = Float3.Cross(cross, normal);
                        // The cross product of the object's b axis and the picked normal gives the
                        // rotation axis. Its length is the sine and the dot product the cosine of the
                        // angle between them, so Atan2 yields the angle itself: parallel vectors
                        // give 0, so no turn is requested. Opposite vectors have no cross product,
                        // so their half turn is made about the a axis.
                        var angle = (float)Math.Atan2(axis.Magnitude(), Float3.Dot(cross, normal));
                        // A zero-length axis cannot be normalized, so the model's a axis stands
                        // in; at angle 0 any axis gives no turn.
                        if (axis.Magnitude() == 0)
                        {
                            axis = dataModel.GetWorldMatrix().a;
                        }
                        var rot = Matrix34.Rotation(angle, axis.Normalize());
                        // The rotation pivots on the model's own origin, while d carries the
                        // offset that brings that origin to the picked point.
                        rot.d = newWorldPos - dataModel.GetWorldMatrix().d;
                        CurrentUiPositionChanger.ChangeWorldPosition(dataModel,
                            transformMath.RotateAroundPoint(dataModel.GetWorldMatrix(),
                            rot, dataModel.GetWorldMatrix().d));
                    }
                }

                // The center goes through the same alignment using its own b and a axes, so the
                // handles land on the point facing the new normal.
                var centerCross = CenterPosition.b;
                var centerAxis = Float3.Cross(centerCross, normal);
                var centerAngle = (float)Math.Atan2(centerAxis.Magnitude(), Float3.Dot(centerCross, normal));
                if (centerAxis.Magnitude() == 0)
                {
                    centerAxis = CenterPosition.a;
                }
                var transform = Matrix34.Rotation(centerAngle, centerAxis.Normalize());
                transform.d = newWorldPos - CenterPosition.d;
                SetPosition(transformMath.RotateAroundPoint(CenterPosition, transform, CenterPosition.d));
                PostModify();
                Changed = true;
            }
        }
        /// <summary>
        /// Hook called after every edit this class applies; it does nothing here and is there for
        /// subclasses to override.
        /// </summary>
        protected virtual void PostModify() { }
    }
}
