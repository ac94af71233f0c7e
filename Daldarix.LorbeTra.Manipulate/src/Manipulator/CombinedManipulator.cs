/*
 * Combines move, rotate and scale handles into one manipulator for world-positionable models. The
 * constructor fetches the handles from the context, InitializeHandles wires them to four change
 * handlers and DeinitializeHandles unwires them. Which handle groups are shown depends on enable
 * flags that DetermineInitialMatrix recomputes from the selection. Each change handler edits every
 * model in EdittingData through CurrentUiPositionChanger, using the shared Transform as pivot or
 * basis, then calls PostModify and sets Changed, while SetPosition keeps Transform and all handle
 * positions in step. InitializeKeyStates builds keyboard trees that swap the visible handles and
 * start an edit, and right-dragging a centre move handle snaps the selection onto the surface
 * under the last cursor position.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// Inherits Handles, selectedHandle, EdittingData and the key-state properties from
    /// ObjectManipulator, and overrides its lifecycle, drawing, picking and editing hooks to run
    /// all three transform kinds from one set of handles.
    /// </summary>
    public class CombinedManipulator : ObjectManipulator
    {
        protected IManipulatorDrawingToolkit ManipulatorDrawingToolkit { get; }
        /// <summary>
        /// Supplies the matrix operations (rotate around a point, scale from a basis or a point,
        /// translate) that every change handler applies to both the models and Transform.
        /// </summary>
        private readonly ITransformMath transformMath;
        protected IDrawingManager DrawingManager { get; }
        protected IProgressManager ProgressManager { get; }
        protected IProjectDrawingManager ProjectDrawingManager { get; }
        /// <summary>
        /// Frame shared by all handles. Its translation part is the pivot for rotation and point
        /// scaling and the centre of the grey circle drawn in OnDraw. Assigning it directly does
        /// not move the handles; SetPosition does both.
        /// </summary>
        public Matrix34 Transform { get; set; }
        #region AvallonManipulator
        /// <summary>
        /// One translation handle per axis; each gets its Axis in InitializeHandles.
        /// </summary>
        protected readonly AxialMoveManipulatorHandle xAxisMove, yAxisMove, zAxisMove;
        /// <summary>
        /// Three plane handles, identified by the plane normal set in InitializeHandles, plus
        /// freeGrabMove, which uses the camera plane. All four report through
        /// CenterMov_ManipulatorPositionChanged, so the mouse button decides whether a drag moves
        /// or recenters.
        /// </summary>
        protected readonly PlanarMoveManipulatorHandle yzPlanarMove, xzPlanarMove, xyPlanarMove, freeGrabMove;
        /// <summary>
        /// Per-axis rotation handles, each with a relative rotational axis, plus freeRot, which
        /// rotates in the camera plane.
        /// </summary>
        protected readonly PlanarRotationManipulatorHandle xAxisRot, yAxisRot, zAxisRot, freeRot;
        /// <summary>
        /// Per-axis scale handles with their lines hidden, and a uniform scale handle that the
        /// scale key state picks by default.
        /// </summary>
        protected readonly AxialScaleManipulatorHandle xAxisScale, yAxisScale, zAxisScale;
        protected readonly UniformScaleManipulatorHandle uniformScale;
        /// <summary>
        /// Cursor position and control from the most recent OnMouseMove. RecenterOnMousePoint picks
        /// the surface at this point, so it only matches the drag if mouse moves reach this
        /// manipulator.
        /// </summary>
        private Point lastMousePosition;
        private IDrawControl lastControl;
        /// <summary>
        /// Control which handle groups InitializeHandles and ResetHandles add.
        /// DetermineInitialMatrix sets all three back to true and then clears them according to the
        /// selection.
        /// </summary>
        private bool enableMove = true;
        private bool enableRotation = true;
        private bool enableScale = true;
        #endregion

        /// <summary>
        /// Stores the services and fetches each handle with its own Context.Get call. The handles
        /// have no axis and no subscription until InitializeHandles runs, so that call must come
        /// before any drag.
        /// </summary>
        public CombinedManipulator(IHierarchicalContext context, IManipulatorDrawingToolkit manipulatorDrawingToolkit, ITransformMath transformMath, IDrawingManager drawingManager, IProgressManager progressManager, IProjectDrawingManager projectDrawingManager, IManipulateMode manipulateMode)
            : base(context, manipulateMode)
        {
            ManipulatorDrawingToolkit = manipulatorDrawingToolkit;
            ProjectDrawingManager = projectDrawingManager;
            ProgressManager = progressManager;
            DrawingManager = drawingManager;
            this.transformMath = transformMath;
            xAxisRot = Context.Get<PlanarRotationManipulatorHandle>();
            yAxisRot = Context.Get<PlanarRotationManipulatorHandle>();
            zAxisRot = Context.Get<PlanarRotationManipulatorHandle>();
            freeRot = Context.Get<PlanarRotationManipulatorHandle>();

            xAxisMove = Context.Get<AxialMoveManipulatorHandle>();
            yAxisMove = Context.Get<AxialMoveManipulatorHandle>();
            zAxisMove = Context.Get<AxialMoveManipulatorHandle>();

            yzPlanarMove = Context.Get<PlanarMoveManipulatorHandle>();
            xzPlanarMove = Context.Get<PlanarMoveManipulatorHandle>();
            xyPlanarMove = Context.Get<PlanarMoveManipulatorHandle>();
            freeGrabMove = Context.Get<PlanarMoveManipulatorHandle>();

            xAxisScale = Context.Get<AxialScaleManipulatorHandle>();
            yAxisScale = Context.Get<AxialScaleManipulatorHandle>();
            zAxisScale = Context.Get<AxialScaleManipulatorHandle>();

            uniformScale = Context.Get<UniformScaleManipulatorHandle>();
        }

        public void OnTearingDown()
        {
        }

        /// <summary>
        /// Gives each handle its axis, plane normal or camera-plane mode and its change
        /// subscription, then adds the enabled groups before the base initialization runs.
        /// freeGrabMove and freeRot are configured and subscribed here, but only the MoveKeyState
        /// and RotationKeyState entry actions add them to Handles.
        /// </summary>
        public override void InitializeHandles()
        {
            xAxisMove.Axis = Float3.XAxis;
            xAxisMove.ManipulatorPositionChanged += Mov_ManipulatorPositionChanged;
            yAxisMove.Axis = Float3.YAxis;
            yAxisMove.ManipulatorPositionChanged += Mov_ManipulatorPositionChanged;
            zAxisMove.Axis = Float3.ZAxis;
            zAxisMove.ManipulatorPositionChanged += Mov_ManipulatorPositionChanged;

            yzPlanarMove.PlaneNormal = Float3.XAxis;
            yzPlanarMove.ManipulatorPositionChanged += CenterMov_ManipulatorPositionChanged;
            xzPlanarMove.PlaneNormal = Float3.YAxis;
            xzPlanarMove.ManipulatorPositionChanged += CenterMov_ManipulatorPositionChanged;
            xyPlanarMove.PlaneNormal = Float3.ZAxis;
            xyPlanarMove.ManipulatorPositionChanged += CenterMov_ManipulatorPositionChanged;
            // The free grab handle moves in the camera plane on absolute axes and keeps
            // FollowManipulationPositionMode off; freeRot below is set up the same way.
            freeGrabMove.UseCameraPlane = true;
            freeGrabMove.FollowManipulationPositionMode = false;
            freeGrabMove.UseAbsoluteAxis = true;
            freeGrabMove.ManipulatorPositionChanged += CenterMov_ManipulatorPositionChanged;

            xAxisRot.RelativeRotationalAxis = Float3.XAxis;
            xAxisRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;
            yAxisRot.RelativeRotationalAxis = Float3.YAxis;
            yAxisRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;
            zAxisRot.RelativeRotationalAxis = Float3.ZAxis;
            zAxisRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;
            freeRot.UseCameraPlane = true;
            freeRot.FollowManipulationPositionMode = false;
            freeRot.UseAbsoluteAxis = true;
            freeRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;

            xAxisScale.Axis = Float3.XAxis;
            xAxisScale.ManipulatorPositionChanged += Scale_ManipulatorPositionChanged;
            xAxisScale.HideLine();
            yAxisScale.Axis = Float3.YAxis;
            yAxisScale.ManipulatorPositionChanged += Scale_ManipulatorPositionChanged;
            yAxisScale.HideLine();
            zAxisScale.Axis = Float3.ZAxis;
            zAxisScale.ManipulatorPositionChanged += Scale_ManipulatorPositionChanged;
            zAxisScale.HideLine();
            uniformScale.ManipulatorPositionChanged += Scale_ManipulatorPositionChanged;

            // Groups are added in rotation, move, scale order, each only when its flag is set. The
            // flags hold whatever the last DetermineInitialMatrix call found, or true if it has
            // not run yet.
            if (enableRotation)
            {
                AddManipulatorHandle(xAxisRot);
                AddManipulatorHandle(yAxisRot);
                AddManipulatorHandle(zAxisRot);
            }
            if (enableMove)
            {
                AddManipulatorHandle(xAxisMove);
                AddManipulatorHandle(yAxisMove);
                AddManipulatorHandle(zAxisMove);
                AddManipulatorHandle(yzPlanarMove);
                AddManipulatorHandle(xzPlanarMove);
                AddManipulatorHandle(xyPlanarMove);
            }
            if (enableScale)
            {
                AddManipulatorHandle(xAxisScale);
                AddManipulatorHandle(yAxisScale);
                AddManipulatorHandle(zAxisScale);
                AddManipulatorHandle(uniformScale);
            }
            base.InitializeHandles();
        }

        /// <summary>
        /// Rebuilds Handles to the default layout for the current enable flags and drops any
        /// selection. The root key-state exits and the cancel and commit paths call it to undo the
        /// narrowed handle sets that the key states install.
        /// </summary>
        protected override void ResetHandles()
        {
            this.Handles.Clear();
            if (enableRotation)
            {
                AddManipulatorHandle(xAxisRot);
                AddManipulatorHandle(yAxisRot);
                AddManipulatorHandle(zAxisRot);
            }
            if (enableMove)
            {
                AddManipulatorHandle(xAxisMove);
                AddManipulatorHandle(yAxisMove);
                AddManipulatorHandle(zAxisMove);
                AddManipulatorHandle(xzPlanarMove);
                AddManipulatorHandle(yzPlanarMove); 
                AddManipulatorHandle(xyPlanarMove);
            }
            if (enableScale)
            {
                AddManipulatorHandle(xAxisScale);
                AddManipulatorHandle(yAxisScale);
                AddManipulatorHandle(zAxisScale);
                AddManipulatorHandle(uniformScale);
            }
            // The selected handle is deselected and then cleared, so the next pick or key state
            // starts with nothing selected.
            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
                selectedHandle = null;
            }
        }
        /// <summary>
        /// Removes the subscriptions made in InitializeHandles, the free handles' included. Handles
        /// is left as it is.
        /// </summary>
        public override void DeinitializeHandles()
        {
            xAxisMove.ManipulatorPositionChanged -= Mov_ManipulatorPositionChanged;
            yAxisMove.ManipulatorPositionChanged -= Mov_ManipulatorPositionChanged;
            zAxisMove.ManipulatorPositionChanged -= Mov_ManipulatorPositionChanged;

            yzPlanarMove.ManipulatorPositionChanged -= CenterMov_ManipulatorPositionChanged;
            xzPlanarMove.ManipulatorPositionChanged -= CenterMov_ManipulatorPositionChanged;
            xyPlanarMove.ManipulatorPositionChanged -= CenterMov_ManipulatorPositionChanged;
            freeGrabMove.ManipulatorPositionChanged -= CenterMov_ManipulatorPositionChanged;

            xAxisRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;
            yAxisRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;
            zAxisRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;
            freeRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;


            xAxisScale.ManipulatorPositionChanged -= Scale_ManipulatorPositionChanged;
            yAxisScale.ManipulatorPositionChanged -= Scale_ManipulatorPositionChanged;
            zAxisScale.ManipulatorPositionChanged -= Scale_ManipulatorPositionChanged;
            uniformScale.ManipulatorPositionChanged -= Scale_ManipulatorPositionChanged;
        }

        /// <summary>
        /// Draws the grey circle at the translation part of Transform before the base drawing runs.
        /// </summary>
        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            this.ManipulatorDrawingToolkit.DrawGreyCircle(pass, this.Transform.D);
            base.OnDraw(pass, deviceAdapterContext);
        }

        /// <summary>
        /// A model qualifies only if it is world-positionable, both movable and rotatable, and the
        /// base class accepts it too. Scalability is not required here; a non-scalable model clears
        /// enableScale in DetermineInitialMatrix instead.
        /// </summary>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            return dataModel is IWorldPositionableDataModel &&
                    ((IWorldPositionableDataModel)dataModel).IsMovable && ((IWorldPositionableDataModel)dataModel).IsRotatable && base.CanManipulatorEdit(dataModel);
        }
        /// <summary>
        /// Places the manipulator on the current selection before the base activation runs.
        /// </summary>
        public override void OnActivate()
        {
            var initialMatrix = this.DetermineInitialMatrix();
            // The matrix is orthonormalized in place before the handles are placed. The same three
            // steps open OnBeginEdit, OnCancelEdit and OnCommitEdit.
            initialMatrix.Orthonormalize();
            this.SetPosition(initialMatrix);
            base.OnActivate();
        }
        /// <summary>
        /// Re-reads the selection at the start of every edit, including each time a key state is
        /// entered, so Transform and the enable flags match what is about to be edited.
        /// </summary>
        public override void OnBeginEdit()
        {
            var initialMatrix = this.DetermineInitialMatrix();
            initialMatrix.Orthonormalize();
            this.SetPosition(initialMatrix);
            base.OnBeginEdit();
        }
        /// <summary>
        /// Records the cursor and control for a later right-drag recenter, then defers to the base.
        /// </summary>
        public override bool OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs)
        {
            // The cast requires the draw control to also be a WPF IInputElement; any other control
            // throws InvalidCastException here.
            this.lastMousePosition = eventArgs.GetPosition((IInputElement)drawControl);
            this.lastControl = drawControl;
            return base.OnMouseMove(drawControl, eventArgs);
        }

        /// <summary>
        /// Moves the manipulator: it assigns Transform and copies it to the Position of all fifteen
        /// handles, whether or not they are in Handles, so a handle that a key state swaps in later
        /// already sits on Transform. Overrides should keep this behaviour.
        /// </summary>
        protected virtual void SetPosition(Matrix34 newCenterPos)
        {
            this.Transform = newCenterPos;
            this.xAxisMove.Position = this.Transform;
            this.yAxisMove.Position = this.Transform;
            this.zAxisMove.Position = this.Transform;

            this.yzPlanarMove.Position = this.Transform;
            this.xzPlanarMove.Position = this.Transform;
            this.xyPlanarMove.Position = this.Transform;
            this.freeGrabMove.Position = this.Transform;

            this.xAxisRot.Position = this.Transform;
            this.yAxisRot.Position = this.Transform;
            this.zAxisRot.Position = this.Transform;
            this.freeRot.Position = this.Transform;

            this.xAxisScale.Position = this.Transform;
            this.yAxisScale.Position = this.Transform;
            this.zAxisScale.Position = this.Transform;
            this.uniformScale.Position = this.Transform;
        }
        /// <summary>
        /// Repositions the manipulator from the selection, runs the base cancel and then restores
        /// the default handles. ResetHandles comes last, so it sees the enable flags that
        /// DetermineInitialMatrix has just computed.
        /// </summary>
        public override void OnCancelEdit()
        {
            var initialMatrix = this.DetermineInitialMatrix();
            initialMatrix.Orthonormalize();
            this.SetPosition(initialMatrix);
            base.OnCancelEdit();

            ResetHandles();
        }
        /// <summary>
        /// Same order as OnCancelEdit: reposition from the selection, base commit, then the default
        /// handle layout.
        /// </summary>
        public override void OnCommitEdit()
        {
            var initialMatrix = this.DetermineInitialMatrix();
            initialMatrix.Orthonormalize();
            this.SetPosition(initialMatrix);
            base.OnCommitEdit();
            ResetHandles();
        }

        /// <summary>
        /// Only world-positionable models enter EdittingData, and any other model is ignored. The
        /// change handlers rely on this when they cast each element with as and use the result
        /// without a null check.
        /// </summary>
        public override void InitializeEditingData(IBaseDataModel dataModel)
        {
            if (dataModel is IWorldPositionableDataModel)
            {
                AddEditingData(dataModel);
            }
        }
        /// <summary>
        /// Builds three keyboard trees rooted at MoveKeyState, RotationKeyState and ScaleKeyState,
        /// all on Key.None. Under each root sit X, Y and Z states that narrow Handles to a single
        /// axis handle, and each of these has an absolute variant on the same key that flips that
        /// handle's UseAbsoluteAxis. The move tree adds Shift+X, Shift+Y and Shift+Z plane states
        /// with their own absolute variants. Every entry action clears Handles, adds its handles,
        /// marks and picks one, then calls OnBeginEdit.
        /// </summary>
        protected override void InitializeKeyStates()
        {
            // No state is active after this method; one becomes current only when it is entered.
            this.CurrentKeyState = null;
            this.MoveKeyState = new KeyState { Key = Key.None, Modifiers = ModifierKeys.None };
            this.RotationKeyState = new KeyState { Key = Key.None, Modifiers = ModifierKeys.None };
            this.ScaleKeyState = new KeyState { Key = Key.None, Modifiers = ModifierKeys.None };

            // Move root: shows the three axis moves plus the camera-plane grab handle, and selects
            // and picks the grab handle.
            this.MoveKeyState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisMove);
                this.AddManipulatorHandle(this.yAxisMove);
                this.AddManipulatorHandle(this.zAxisMove);
                this.AddManipulatorHandle(this.freeGrabMove);
                // selectedHandle is assigned before it is marked and picked so that exit actions
                // and ResetHandles can later deselect it. OnBeginEdit then repositions the handles
                // from the selection.
                this.selectedHandle = freeGrabMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            // Leaving the move root restores the default handles for the current enable flags.
            this.MoveKeyState.OnExit = () =>
            {
                ResetHandles();
            };

            // Plain axis states carry no ExitKey or ParentKeyState, unlike the absolute variants
            // declared further down.
            var xMoveState = new KeyState { Key = Key.X, Modifiers = ModifierKeys.None };
            var yMoveState = new KeyState { Key = Key.Y, Modifiers = ModifierKeys.None };
            var zMoveState = new KeyState { Key = Key.Z, Modifiers = ModifierKeys.None };

            xMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisMove);
                this.selectedHandle = xAxisMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            // Axis-state exits only deselect. The narrowed Handles list stays until a root exit,
            // cancel or commit calls ResetHandles.
            xMoveState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };

            // Every AttachKeyState call in this method has the same shape: the state, then a root
            // or plain axis state, then the two other states of its kind.
            KeyState.AttachKeyState(xMoveState, this.MoveKeyState, yMoveState, zMoveState);

            yMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.yAxisMove);
                this.selectedHandle = yAxisMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            yMoveState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(yMoveState, this.MoveKeyState, xMoveState, zMoveState);

            zMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.zAxisMove);
                this.selectedHandle = zAxisMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            zMoveState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(zMoveState, this.MoveKeyState, xMoveState, yMoveState);

            // Same keys as the plain axis states, but with ExitKey set to that key and
            // ParentKeyState pointing at the move root rather than at the plain state they are
            // attached to.
            var xAbsMoveState = new KeyState { Key = Key.X, ExitKey = Key.X, Modifiers = ModifierKeys.None, ParentKeyState = this.MoveKeyState };
            var yAbsMoveState = new KeyState { Key = Key.Y, ExitKey = Key.Y, Modifiers = ModifierKeys.None, ParentKeyState = this.MoveKeyState };
            var zAbsMoveState = new KeyState { Key = Key.Z, ExitKey = Key.Z, Modifiers = ModifierKeys.None, ParentKeyState = this.MoveKeyState };

            xAbsMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisMove);
                // Flips the current value rather than forcing true. If the user setting already
                // selects absolute axes, entering this state turns absolute mode off for the X
                // move.
                this.xAxisMove.UseAbsoluteAxis = !this.xAxisMove.UseAbsoluteAxis;
                this.selectedHandle = xAxisMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            // Exit does not flip back; it reloads UseAbsoluteManipulation. For example, with the
            // setting true, entry sets false and exit sets true again, whatever the value was
            // before entry.
            xAbsMoveState.OnExit = () =>
            {
                this.xAxisMove.UseAbsoluteAxis = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.xAxisMove.Selected = false;
            };
            KeyState.AttachKeyState(xAbsMoveState, xMoveState, yAbsMoveState, zAbsMoveState);

            yAbsMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.yAxisMove);
                this.yAxisMove.UseAbsoluteAxis = !this.yAxisMove.UseAbsoluteAxis;
                this.selectedHandle = yAxisMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            yAbsMoveState.OnExit = () =>
            {
                this.yAxisMove.UseAbsoluteAxis = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.yAxisMove.Selected = false;
            };
            KeyState.AttachKeyState(yAbsMoveState, yMoveState, xAbsMoveState, zAbsMoveState);

            zAbsMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.zAxisMove);
                this.zAxisMove.UseAbsoluteAxis = !this.zAxisMove.UseAbsoluteAxis;
                this.selectedHandle = zAxisMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            zAbsMoveState.OnExit = () =>
            {
                this.zAxisMove.UseAbsoluteAxis = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(zAbsMoveState, zMoveState, xAbsMoveState, yAbsMoveState);


            // Shift+X moves in the plane whose normal is X (yz), Shift+Y in xz and Shift+Z in xy,
            // matching the PlaneNormal values set in InitializeHandles. The two in-plane axis
            // handles are shown alongside the plane handle.
            var yzMoveState = new KeyState { Key = Key.X, Modifiers = ModifierKeys.Shift };
            var xzMoveState = new KeyState { Key = Key.Y, Modifiers = ModifierKeys.Shift };
            var xyMoveState = new KeyState { Key = Key.Z, Modifiers = ModifierKeys.Shift };

            yzMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.yAxisMove);
                this.AddManipulatorHandle(this.zAxisMove);
                this.AddManipulatorHandle(this.yzPlanarMove);
                this.selectedHandle = yzPlanarMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            yzMoveState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };

            KeyState.AttachKeyState(yzMoveState, this.MoveKeyState, xzMoveState, xyMoveState);
            xzMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisMove);
                this.AddManipulatorHandle(this.zAxisMove);
                this.AddManipulatorHandle(this.xzPlanarMove);
                this.selectedHandle = xzPlanarMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            xzMoveState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };

            KeyState.AttachKeyState(xzMoveState, this.MoveKeyState, yzMoveState, xyMoveState);

            xyMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisMove);
                this.AddManipulatorHandle(this.yAxisMove);
                this.AddManipulatorHandle(this.xyPlanarMove);
                this.selectedHandle = xyPlanarMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            xyMoveState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };

            KeyState.AttachKeyState(xyMoveState, this.MoveKeyState, yzMoveState, xzMoveState);

            // Shift absolute variants flip the two in-plane axis handles and the plane handle
            // together. Their exits reset all three from the user setting.
            var yzAbsMoveState = new KeyState { Key = Key.X, ExitKey = Key.X, Modifiers = ModifierKeys.Shift, ParentKeyState = this.MoveKeyState };
            var xzAbsMoveState = new KeyState { Key = Key.Y, ExitKey = Key.Y, Modifiers = ModifierKeys.Shift, ParentKeyState = this.MoveKeyState };
            var xyAbsMoveState = new KeyState { Key = Key.Z, ExitKey = Key.Z, Modifiers = ModifierKeys.Shift, ParentKeyState = this.MoveKeyState };

            yzAbsMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.yAxisMove);
                this.AddManipulatorHandle(this.zAxisMove);
                this.AddManipulatorHandle(this.yzPlanarMove);
                this.yAxisMove.UseAbsoluteAxis = !this.yAxisMove.UseAbsoluteAxis;
                this.zAxisMove.UseAbsoluteAxis = !this.zAxisMove.UseAbsoluteAxis;
                this.yzPlanarMove.UseAbsoluteAxis = !this.yzPlanarMove.UseAbsoluteAxis;
                this.selectedHandle = yzPlanarMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            yzAbsMoveState.OnExit = () =>
            {
                var value = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.yAxisMove.UseAbsoluteAxis = value;
                this.zAxisMove.UseAbsoluteAxis = value;
                this.yzPlanarMove.UseAbsoluteAxis = value;
                this.yzPlanarMove.Selected = false;
            };
            KeyState.AttachKeyState(yzAbsMoveState, yzMoveState, yAbsMoveState, xyAbsMoveState);

            xzAbsMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisMove);
                this.AddManipulatorHandle(this.zAxisMove);
                this.AddManipulatorHandle(this.xzPlanarMove);
                this.xAxisMove.UseAbsoluteAxis = !this.xAxisMove.UseAbsoluteAxis;
                this.zAxisMove.UseAbsoluteAxis = !this.zAxisMove.UseAbsoluteAxis;
                this.xzPlanarMove.UseAbsoluteAxis = !this.xzPlanarMove.UseAbsoluteAxis;
                this.selectedHandle = xzPlanarMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            xzAbsMoveState.OnExit = () =>
            {
                var value = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.xAxisMove.UseAbsoluteAxis = value;
                this.zAxisMove.UseAbsoluteAxis = value;
                this.xzPlanarMove.UseAbsoluteAxis = value;
                this.xzPlanarMove.Selected = false;
            };
            KeyState.AttachKeyState(xzAbsMoveState, xzMoveState, yzAbsMoveState, xyAbsMoveState);

            xyAbsMoveState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisMove);
                this.AddManipulatorHandle(this.yAxisMove);
                this.AddManipulatorHandle(this.xyPlanarMove);
                this.xAxisMove.UseAbsoluteAxis = !this.xAxisMove.UseAbsoluteAxis;
                this.yAxisMove.UseAbsoluteAxis = !this.yAxisMove.UseAbsoluteAxis;
                this.xyPlanarMove.UseAbsoluteAxis = !this.xyPlanarMove.UseAbsoluteAxis;
                this.selectedHandle = xyPlanarMove;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            xyAbsMoveState.OnExit = () =>
            {
                var value = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.xAxisMove.UseAbsoluteAxis = value;
                this.yAxisMove.UseAbsoluteAxis = value;
                this.xyPlanarMove.UseAbsoluteAxis = value;
                this.xyPlanarMove.Selected = false;
            };
            KeyState.AttachKeyState(xyAbsMoveState, xyMoveState, yzAbsMoveState, xzAbsMoveState);

            // Rotation root: shows the three rings plus freeRot, and selects and picks the
            // camera-plane rotation.
            this.RotationKeyState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisRot);
                this.AddManipulatorHandle(this.yAxisRot);
                this.AddManipulatorHandle(this.zAxisRot);
                this.AddManipulatorHandle(this.freeRot);
                this.selectedHandle = freeRot;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            // Leaving the rotation root restores the default handles.
            this.RotationKeyState.OnExit = () =>
            {
                this.ResetHandles();
            };

            // Plain rotation states narrow Handles to a single ring; like the move states, they
            // only deselect on exit.
            var xRotateState = new KeyState { Key = Key.X, Modifiers = ModifierKeys.None };
            var yRotateState = new KeyState { Key = Key.Y, Modifiers = ModifierKeys.None };
            var zRotateState = new KeyState { Key = Key.Z, Modifiers = ModifierKeys.None };

            xRotateState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisRot);
                this.selectedHandle = xAxisRot;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            xRotateState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };

            KeyState.AttachKeyState(xRotateState, this.RotationKeyState, yRotateState, zRotateState);

            yRotateState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.yAxisRot);
                this.selectedHandle = yAxisRot;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            yRotateState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(yRotateState, this.RotationKeyState, xRotateState, zRotateState);

            zRotateState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.zAxisRot);
                this.selectedHandle = zAxisRot;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            zRotateState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(zRotateState, this.RotationKeyState, xRotateState, yRotateState);

            // Absolute rotation variants follow the move pattern: they toggle the ring's
            // UseAbsoluteAxis on entry and reload it from the user setting on exit.
            var xAbsRotState = new KeyState { Key = Key.X, ExitKey = Key.X, Modifiers = ModifierKeys.None, ParentKeyState = this.RotationKeyState };
            var yAbsRotState = new KeyState { Key = Key.Y, ExitKey = Key.Y, Modifiers = ModifierKeys.None, ParentKeyState = this.RotationKeyState };
            var zAbsRotState = new KeyState { Key = Key.Z, ExitKey = Key.Z, Modifiers = ModifierKeys.None, ParentKeyState = this.RotationKeyState };

            xAbsRotState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisRot);
                this.xAxisRot.UseAbsoluteAxis = !this.xAxisRot.UseAbsoluteAxis;
                this.selectedHandle = xAxisRot;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            xAbsRotState.OnExit = () =>
            {
                this.xAxisRot.UseAbsoluteAxis = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.xAxisRot.Selected = false;
            };
            KeyState.AttachKeyState(xAbsRotState, xRotateState, yAbsRotState, zAbsRotState);

            yAbsRotState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.yAxisRot);
                this.yAxisRot.UseAbsoluteAxis = !this.yAxisRot.UseAbsoluteAxis;
                this.selectedHandle = yAxisRot;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            yAbsRotState.OnExit = () =>
            {
                this.yAxisRot.UseAbsoluteAxis = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.yAxisRot.Selected = false;
            };
            KeyState.AttachKeyState(yAbsRotState, yRotateState, xAbsRotState, zAbsRotState);

            zAbsRotState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.zAxisRot);
                this.zAxisRot.UseAbsoluteAxis = !this.zAxisRot.UseAbsoluteAxis;
                this.selectedHandle = zAxisRot;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            zAbsRotState.OnExit = () =>
            {
                this.zAxisRot.UseAbsoluteAxis = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.zAxisRot.Selected = false;
            };
            KeyState.AttachKeyState(zAbsRotState, zRotateState, xAbsRotState, yAbsRotState);

            // Scale root: shows the three axis scales plus the uniform handle, and selects and
            // picks the uniform handle.
            this.ScaleKeyState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisScale);
                this.AddManipulatorHandle(this.yAxisScale);
                this.AddManipulatorHandle(this.zAxisScale);
                this.AddManipulatorHandle(this.uniformScale);
                this.selectedHandle = uniformScale;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            this.ScaleKeyState.OnExit = () =>
            {
                this.ResetHandles();
            };

            // Plain scale states narrow Handles to one axis scale handle, with no plane variants.
            var xScaleState = new KeyState { Key = Key.X, Modifiers = ModifierKeys.None };
            var yScaleState = new KeyState { Key = Key.Y, Modifiers = ModifierKeys.None };
            var zScaleState = new KeyState { Key = Key.Z, Modifiers = ModifierKeys.None };

            xScaleState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisScale);
                this.selectedHandle = xAxisScale;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            xScaleState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };

            KeyState.AttachKeyState(xScaleState, this.ScaleKeyState, yScaleState, zScaleState);

            yScaleState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.yAxisScale);
                this.selectedHandle = yAxisScale;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            yScaleState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(yScaleState, this.ScaleKeyState, xScaleState, zScaleState);

            zScaleState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.zAxisScale);
                this.selectedHandle = zAxisScale;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            zScaleState.OnExit = () =>
            {
                this.selectedHandle.Selected = false;
            };
            KeyState.AttachKeyState(zScaleState, this.ScaleKeyState, xScaleState, yScaleState);

            // Absolute scale variants toggle the axis scale handle's UseAbsoluteAxis on entry and
            // reload it from the user setting on exit.
            var xAbsScaleState = new KeyState { Key = Key.X, ExitKey = Key.X, Modifiers = ModifierKeys.None, ParentKeyState = this.ScaleKeyState };
            var yAbsScaleState = new KeyState { Key = Key.Y, ExitKey = Key.Y, Modifiers = ModifierKeys.None, ParentKeyState = this.ScaleKeyState };
            var zAbsScaleState = new KeyState { Key = Key.Z, ExitKey = Key.Z, Modifiers = ModifierKeys.None, ParentKeyState = this.ScaleKeyState };

            xAbsScaleState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.xAxisScale);
                this.xAxisScale.UseAbsoluteAxis = !this.xAxisScale.UseAbsoluteAxis;
                this.selectedHandle = xAxisScale;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            xAbsScaleState.OnExit = () =>
            {
                this.xAxisScale.UseAbsoluteAxis = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.xAxisScale.Selected = false;
            };
            KeyState.AttachKeyState(xAbsScaleState, xScaleState, yAbsScaleState, zAbsScaleState);

            yAbsScaleState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.yAxisScale);
                this.yAxisScale.UseAbsoluteAxis = !this.yAxisScale.UseAbsoluteAxis;
                this.selectedHandle = yAxisScale;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            yAbsScaleState.OnExit = () =>
            {
                this.yAxisScale.UseAbsoluteAxis = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.yAxisScale.Selected = false;
            };
            KeyState.AttachKeyState(yAbsScaleState, yScaleState, xAbsScaleState, zAbsScaleState);

            zAbsScaleState.OnEnter = drawControl =>
            {
                this.Handles.Clear();
                this.AddManipulatorHandle(this.zAxisScale);
                this.zAxisScale.UseAbsoluteAxis = !this.zAxisScale.UseAbsoluteAxis;
                this.selectedHandle = zAxisScale;
                this.selectedHandle.Selected = true;
                this.selectedHandle.OnPicked(drawControl);
                this.OnBeginEdit();
            };
            zAbsScaleState.OnExit = () =>
            {
                this.zAxisScale.UseAbsoluteAxis = this.context.Get<IUserSettings>().UseAbsoluteManipulation;
                this.zAxisScale.Selected = false;
            };
            KeyState.AttachKeyState(zAbsScaleState, zScaleState, xAbsScaleState, yAbsScaleState);
        }

        /// <summary>
        /// Auto-picking is allowed for every draw control.
        /// </summary>
        public override bool CanAutoPickHandle(IDrawControl drawControl) => true;

        /// <summary>
        /// Returns the frame for the manipulator and recomputes the enable flags. Each editable
        /// model in the selection overwrites initialMatrix with its world matrix and may clear
        /// flags. With exactly one editable model its world matrix is returned, with none the
        /// identity, and with two or more only a translation to CalculateCenterPosition, so the
        /// axes stay world-aligned.
        /// </summary>
        protected virtual Matrix34 DetermineInitialMatrix()
        {
            // The flags are reset before the view check, so a missing view context leaves all
            // groups enabled and returns the identity.
            this.enableMove = true;
            this.enableRotation = true;
            this.enableScale = true;
            if (CurrentViewContext == null)
            {
                return Matrix34.Identity;
            }
            Matrix34 initialMatrix = Matrix34.Identity;
            int count = 0;
            foreach (IBaseDataModel baseDataModel in this.CurrentAnimationSelection)
            {
                if (CanManipulatorEdit(baseDataModel))
                {
                    var dataModel = baseDataModel as IWorldPositionableDataModel;
                    // The last editable model wins, but its matrix is used only when the count
                    // ends at one.
                    initialMatrix = dataModel.GetWorldMatrix();
                    count += 1;
                    if (!dataModel.IsMovable)
                    {
                        this.enableMove = false;
                    }
                    if (!dataModel.IsRotatable)
                    {
                        this.enableRotation = false;
                    }
                    // A single non-scalable model removes the scale handles for the whole
                    // selection the next time handles are added.
                    if (!dataModel.IsScalable)
                    {
                        this.enableScale = false;
                    }
                }
            }
            // For example, with three editable models the result is Matrix34.Translation(center),
            // and none of their rotations carry over to the handles.
            if (count > 1)
            {
                Float3 center = CalculateCenterPosition();
                return Matrix34.Translation(center);
            }
            return initialMatrix;
        }

        /// <summary>
        /// Applies the handle's incremental rotation to each edited model about the pivot
        /// Transform.d, all inside one composite command. It then rotates Transform about the same
        /// point, so the handles turn with the models.
        /// </summary>
        protected virtual void Rot_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            using (CurrentUiChanger.BeginCompositeCommand())
            {
                foreach (IWorldPositionableDataModel wpDataModel in EdittingData.Select(data => data as IWorldPositionableDataModel))
                {
                    CurrentUiPositionChanger.ChangeWorldPosition(wpDataModel, transformMath.RotateAroundPoint(wpDataModel.GetWorldMatrix(), eventArgs.IncrementalChange, Transform.d));
                }
            }
            // The manipulator update runs after the composite block and goes through SetPosition,
            // not the position changer.
            SetPosition(transformMath.RotateAroundPoint(Transform, eventArgs.IncrementalChange, Transform.d));
            PostModify();
            Changed = true;
        }
        /// <summary>
        /// Scales the models but leaves Transform and the handles where they are. With one edited
        /// model, or with the left button, each model is scaled with Transform as the basis. With
        /// several models and another button, ScaleLocationFromPoint about Transform.d is used
        /// instead.
        /// </summary>
        protected virtual void Scale_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs e)
        {
            using (CurrentUiChanger.BeginCompositeCommand())
            {
                foreach (IWorldPositionableDataModel wpDataModel in EdittingData.Select(data => data as IWorldPositionableDataModel))
                {
                    // Checked per model but the same for the whole loop. For example, two models
                    // dragged with the right button take the else branch, while a single model
                    // takes this branch whatever the button.
                    if (EdittingData.Count == 1 || CurrentButton == MouseButton.Left)
                    {
                        CurrentUiPositionChanger.ChangeWorldPosition(wpDataModel, transformMath.ScaleFromBasis(wpDataModel.GetWorldMatrix(), e.IncrementalChange, Transform));
                    }
                    else
                    {
                        CurrentUiPositionChanger.ChangeWorldPosition(wpDataModel, transformMath.ScaleLocationFromPoint(wpDataModel.GetWorldMatrix(), e.IncrementalChange, Transform.d));
                    }
                }
            }
            PostModify();
            Changed = true;
        }
        /// <summary>
        /// Plane and free-grab handles land here. A left drag moves like the axis handles, a right
        /// drag recenters on the surface under the cursor, and any other button does nothing.
        /// </summary>
        protected virtual void CenterMov_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            if (CurrentButton == MouseButton.Left)
            {
                this.Mov_ManipulatorPositionChanged(sender, eventArgs);
            }
            else if (CurrentButton == MouseButton.Right)
            {
                this.RecenterOnMousePoint(sender, eventArgs);
            }
        }
        /// <summary>
        /// Moves each model by only the translation part of the increment; unlike the rotation and
        /// scale handlers, these changes are not wrapped in a composite command. Transform then
        /// receives the whole increment about its own origin, which keeps the handles on the moved
        /// selection.
        /// </summary>
        protected virtual void Mov_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            foreach (IWorldPositionableDataModel wpDataModel in EdittingData.Select(data => data as IWorldPositionableDataModel))
            {
                CurrentUiPositionChanger.ChangeWorldPosition(wpDataModel, transformMath.Translate(wpDataModel.GetWorldMatrix(), eventArgs.IncrementalChange.d));
            }
            SetPosition(transformMath.RotateAroundPoint(Transform, eventArgs.IncrementalChange, Transform.d));
            PostModify();
            Changed = true;
        }

        /// <summary>
        /// Runs as a progress job that picks the surface point under lastMousePosition in
        /// lastControl and passes the current selection along as changedObjects. Without a hit
        /// nothing changes. With Shift held, every model and Transform are translated so their
        /// origins land on the hit point. Otherwise the surface normal is also picked, and each
        /// frame is turned so its b axis matches the normal and is moved onto the point.
        /// </summary>
        protected virtual void RecenterOnMousePoint(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            using (var progressManager = this.ProgressManager.CreateJob(ManipulateResource.MoveAndRotateManipulator_Move_to_Point_ProgressState))
            {
                // The selection is copied into one list, which both pick calls receive.
                var changedObjects = new List<IBaseDataModel>();
                foreach (IBaseDataModel dataModel in this.CurrentAnimationSelection)
                {
                    changedObjects.Add(dataModel);
                }
                // Read once, so the position pick and the normal pick use the same cursor point.
                var lastMousePosition = this.lastMousePosition;
                bool hasHit;
                Float3 pickedPosition;
                using (progressManager.CreateTask(0.5f))
                {
                    pickedPosition = this.ProjectDrawingManager.PickPosition(this.CurrentAnimationCurrents, this.CurrentAnimationAssetAccessor, this.lastControl, lastMousePosition, changedObjects, progressManager, out hasHit);
                }
                if (hasHit)
                {
                    // Shift is read from the keyboard when the handler runs, not from the mouse
                    // event.
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.None)
                    {
                        using (CurrentUiChanger.BeginCompositeCommand())
                        {
                            foreach (IWorldPositionableDataModel wpDataModel in EdittingData.Select(data => data as IWorldPositionableDataModel))
                            {
                                // Offset from the model origin to the hit point. For example,
                                // origin (1,2,3) and hit (4,2,0) give (3,0,-3), so the origin ends
                                // at (4,2,0) and the axes are unchanged.
                                CurrentUiPositionChanger.ChangeWorldPosition(wpDataModel, transformMath.Translate(wpDataModel.GetWorldMatrix(), (pickedPosition - wpDataModel.GetWorldMatrix().d)));
                            }
                        }
                        // The manipulator takes the same offset from its own origin, so it ends
                        // exactly on the hit point.
                        SetPosition(transformMath.Translate(Transform, (pickedPosition - Transform.d)));
                        PostModify();
                        Changed = true;
                    }
                    else
                    {
                        bool hasNormal;
                        Float3 pickedNormal;
                        using (var task = progressManager.CreateTask(1.0f))
                        {
                            pickedNormal = this.ProjectDrawingManager.PickNormal(this.CurrentAnimationCurrents, this.CurrentAnimationAssetAccessor, this.lastControl, lastMousePosition,
                                                                             changedObjects, progressManager, out hasNormal);
                        }
                        // If no normal is found, nothing changes even though a position was hit.
                        // Returning inside the using blocks still disposes the progress job.
                        if (!hasNormal)
                        {
                            return;
                        }
                        using (CurrentUiChanger.BeginCompositeCommand())
                        {
                            foreach (IWorldPositionableDataModel wpDataModel in EdittingData.Select(data => data as IWorldPositionableDataModel))
                            {
                                // The rotation axis is perpendicular to both the current b axis
                                // and the normal. The magnitude of the cross product is the sine
                                // and the dot product the cosine of the angle between them, so
                                // Atan2 gives the angle to turn by.
                                var oldAxis = wpDataModel.GetWorldMatrix().b;
                                var axis = Float3.Cross(oldAxis, pickedNormal);
                                // For example, b = (0,1,0) and normal (1,0,0) give a cross product
                                // of length 1 and a dot product of 0, so the angle is atan2(1,0) =
                                // π/2. If b already equals the normal, the cross product is zero
                                // and the dot product 1, so the angle is atan2(0,1) = 0 and the
                                // fallback axis turns nothing.
                                var angle = (float)Math.Atan2(axis.Magnitude(), Float3.Dot(oldAxis, pickedNormal));
                                if (axis.Magnitude() == 0)
                                {
                                    // Opposite vectors have no cross product; the half turn is
                                    // made about the a axis instead.
                                    axis = wpDataModel.GetWorldMatrix().a;
                                }
                                // The axis is normalized only after the zero case is replaced, so
                                // a zero vector is never normalized.
                                var matrix = Matrix34.Rotation(angle, axis.Normalize());
                                // The translation is set to the offset from the model origin to
                                // the hit point, so the one matrix passed to RotateAroundPoint
                                // carries both the turn and the move, about the model's own
                                // origin.
                                matrix.d = pickedPosition - wpDataModel.GetWorldMatrix().d;
                                CurrentUiPositionChanger.ChangeWorldPosition(wpDataModel, transformMath.RotateAroundPoint(wpDataModel.GetWorldMatrix(), matrix, wpDataModel.GetWorldMatrix().d));
                            }
                        }
                        // The manipulator is aligned using its own b axis and origin,
                        // independently of the models' axes.
                        Float3 oldAxis2 = Transform.b;
                        Float3 axis2 = Float3.Cross(oldAxis2, pickedNormal);
                        var angle2 = (float)Math.Atan2(axis2.Magnitude(), Float3.Dot(oldAxis2, pickedNormal));
                        if (axis2.Magnitude() == 0)
                        {
                            axis2 = Transform.a;
                        }
                        Matrix34 matrix2 = Matrix34.Rotation(angle2, axis2.Normalize());
                        matrix2.d = pickedPosition - Transform.d;
                        // Runs after the composite block and goes through SetPosition, so every
                        // handle follows the new frame.
                        SetPosition(transformMath.RotateAroundPoint(Transform, matrix2, Transform.d));
                        PostModify();
                        Changed = true;
                    }
                }

            }
        }

        /// <summary>
        /// Empty virtual hook. Each change handler calls it after updating the models (and
        /// Transform, except when scaling) and just before setting Changed.
        /// </summary>
        protected virtual void PostModify()
        {
        }
    }
}
