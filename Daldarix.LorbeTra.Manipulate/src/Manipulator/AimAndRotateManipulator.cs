/*
 * Lets the user edit models that have both a world position and an aim target, using one focal
 * point at the object and one at its aim target. BuildFocalPointHandles creates the two focal
 * points and places them from the selection. BuildManipulatorHandles then creates move handles and
 * rotation rings, and which ones it builds and which callbacks they drive depend on the current
 * focal point. Each drag callback translates or rotates the world and aim-target matrices inside
 * one composite command. SetPositionMatrix, SetAimedMatrix and UpdateAimedManipulators keep the
 * handles and the aim-line axes in step. InitializeKeyStates builds a keyboard state tree that
 * narrows the visible handles to one axis, plane or ring.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    
    /// <summary>
    /// Fills the Handles list, focal point handles, key states and editing data kept by
    /// FocalObjectManipulator. The current focal point decides whether handle drags act on the
    /// object or on its aim target.
    /// </summary>
    public class AimAndRotateManipulator : FocalObjectManipulator
    {
        /// <summary>
        /// Used only in OnDraw, to draw the grey circle at the current focal point.
        /// </summary>
        private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;
        /// <summary>
        /// Supplies the Translate and RotateAroundPoint math that the drag callbacks apply to world
        /// and aim-target matrices.
        /// </summary>
        private readonly ITransformMath transformMath;
        /// <summary>
        /// Focal point at the object's world matrix. Its translation (.d) is the pivot for
        /// object-centred rotation and one end of the aim line.
        /// </summary>
        private FocalPointHandle movehandle;
        /// <summary>
        /// Focal point at the aim target. It is created first and marked selected, and its
        /// translation is the pivot for the rotations driven by aimRot.
        /// </summary>
        private FocalPointHandle aimhandle;
        /// <summary>
        /// Full-arc rotation ring, built only while the aim focal point is current and null
        /// otherwise. UpdateAimedManipulators keeps its axis horizontal and perpendicular to the
        /// aim line.
        /// </summary>
        private PlanarRotationManipulatorHandle aimPitchHandle;
        /// <summary>
        /// Axial move handle along the object-to-aim direction. It is built only while the object
        /// focal point is current and is null otherwise.
        /// </summary>
        private AxialMoveManipulatorHandle objectToAimHandle;
        /// <summary>
        /// Axial move handle along the aim-to-object direction, built only while the aim focal
        /// point is current. It is wired to the object move callback, so dragging it slides the
        /// object along the aim line.
        /// </summary>
        private AxialMoveManipulatorHandle aimToObjectHandle;
        /// <summary>
        /// Decides whether rings are added. BuildFocalPointHandles and SetInitialMatrices overwrite
        /// it from the first selected model, so the default of true only lasts until then.
        /// </summary>
        private bool enableRotators = true;
        /// <summary>
        /// Decides whether move handles are added. It is overwritten from the first selected model
        /// in the same way as enableRotators.
        /// </summary>
        private bool enableMovers = true;
        #region Constructors and Destructors

        /// <summary>
        /// Context and mode go to the base class. The toolkit and transform math are kept for
        /// drawing and for the drag callbacks.
        /// </summary>
        public AimAndRotateManipulator(IHierarchicalContext context, IManipulatorDrawingToolkit manipulatorDrawingToolkit, ITransformMath transformMath, IManipulateMode manipulateMode) :
            base(context, manipulateMode)
        {
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
            this.transformMath = transformMath;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A model is accepted only if all of these hold: it is both aimable and
        /// world-positionable, it is movable or rotatable, it is aimable, and the base check
        /// accepts it. Spherical cameras are then turned away even when every other test passes.
        /// </summary>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            var res = dataModel is IWorldAimableDataModel &&
                      dataModel is IWorldPositionableDataModel &&
                      ((dataModel as IWorldAimableDataModel).IsMovable || (dataModel as IWorldAimableDataModel).IsRotatable) && (dataModel as IWorldAimableDataModel).IsAimable &&
                      base.CanManipulatorEdit(dataModel);
            // The null-conditional access gives null for models that are not cameras, so only
            // cameras whose type is Spherical are rejected here.
            var camera = dataModel as ICameraDataModel;
            if ((camera?.CameraType == CameraTypes.Spherical) && res)
            {
                return false;
            }

            return res;
        }

        /// <summary>
        /// In the world pass, once both focal points exist, draws a green line between their
        /// translations and a grey circle at the current focal point.
        /// </summary>
        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            if (FocalPointHandles.Count == 2 && pass.DrawingPassType == DrawingPassTypes.World)
            {
                var toolkit = deviceAdapterContext.GetService<IToolKit>();
                // The translations of the two focal points become the endpoints of the line.
                var a = FocalPointHandles[0].Position.d;
                var b = FocalPointHandles[1].Position.d;
                // A new solid green material is built on each call; its alpha of 1 makes it
                // opaque.
                var colorMaterial = new ColorMaterial();
                colorMaterial.Color = new Color4F(0, 1, 0, 1);
                // The matrix built from a and b positions the toolkit's line mesh. The line is
                // queued with cutting planes disabled and in the separate-depth sublist.
                pass.DrawList.AddDrawable(colorMaterial, toolkit.LineMesh, Drawing.Low.DrawHelpers.GetLineDrawingMatrix(a, b), null, null, false, Guid.Empty, Guid.Empty, new Common.Graphics.Material.DrawState() { EnableCuttingPlanes = false }, Drawing.Pass.DrawableSubListCategories.SeparateDepthObjects);
                manipulatorDrawingToolkit.DrawGreyCircle(pass, CurrentFocalPointHandle.Position.d);
            }

            // The base drawing runs on every pass, whether or not the line was drawn.
            base.OnDraw(pass, deviceAdapterContext);
        }

        protected override void BuildFocalPointHandles()
        {
            // Only the first selected model is read. The hard cast to the aimable interface throws
            // if that model is not aimable.
            var tempModel = CurrentAnimationSelection.FirstOrDefault();
            var positionalDataModel = (IWorldAimableDataModel)tempModel;
            var previousEditinData = tempModel as IWorldPositionableDataModel;
            var worldZeroReference = CurrentViewContext.Get<Manipulate.Interfaces.ITextureCoordinateMappingTransformHelpers>();
            // Builds Single FocalPoint Position handle
            enableMovers = previousEditinData.IsMovable;
            enableRotators = previousEditinData.IsRotatable;
            // The aim handle is added first, selected, and tagged with the model's Guid. The move
            // handle follows with no tag.
            aimhandle = Context.Get<FocalPointHandle>();
            aimhandle.Selected = true;
            aimhandle.Tag = tempModel.Guid;
            AddFocalPointHandle(aimhandle, true);
            movehandle = Context.Get<FocalPointHandle>();
            movehandle.Tag = null;
            AddFocalPointHandle(movehandle, false);

            // Aim-axis handles from an earlier build are dropped. BuildManipulatorHandles
            // recreates the one that fits the current focal point.
            aimToObjectHandle = null;
            objectToAimHandle = null;
            // Places both focal points from the selection and refreshes the enable flags.
            SetInitialMatrices();
        }

        /// <inheritdoc />
        protected override void InitializeKeyStates()
        {
            // Which optional states get built depends on the focal point that is current when this
            // runs. Absolute/relative toggles and the X and Z ring states exist only for the
            // object focal point; the pitch state exists only for the aim focal point.
            CurrentKeyState = null;

            // Both root states use Key.None. Each child state, when entered, clears Handles down
            // to the relevant handles, selects one, picks it with the draw control and begins an
            // edit. Each one exits through ResetHandles.
            MoveKeyState = new KeyState { Key = Key.None };
            RotationKeyState = new KeyState { Key = Key.None };

            #region Move

            // The handles are looked up by tag before Handles is cleared, because any lookup after
            // the clear would find nothing.
            MoveKeyState.OnEnter = drawControl =>
            {
                var allXHandle = Handles.FirstOrDefault(h => h.Tag == "xAxis");
                var allYHandle = Handles.FirstOrDefault(h => h.Tag == "yAxis");
                var allZHandle = Handles.FirstOrDefault(h => h.Tag == "zAxis");
                var xzHandle = Handles.FirstOrDefault(h => h.Tag == "xzPlane");
                var yzHandle = Handles.FirstOrDefault(h => h.Tag == "yzPlane");
                var xyHandle = Handles.FirstOrDefault(h => h.Tag == "xyPlane");

                Handles.Clear();

                AddManipulatorHandle(allXHandle);
                AddManipulatorHandle(allYHandle);
                AddManipulatorHandle(allZHandle);
                AddManipulatorHandle(xzHandle);
                AddManipulatorHandle(yzHandle);
                AddManipulatorHandle(xyHandle);

                // Only the aim-line handle matching the current focal point is re-added. The other
                // one is null after BuildManipulatorHandles.
                if (CurrentFocalPointHandle == movehandle)
                {
                    AddManipulatorHandle(objectToAimHandle);
                }
                else
                {
                    AddManipulatorHandle(aimToObjectHandle);
                }

                // Entering the move state starts a drag on the xz-plane handle, whose plane normal
                // is the Y axis, so movement begins in the horizontal plane.
                selectedHandle = xzHandle;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };
            MoveKeyState.OnExit = ResetHandles;

            // Single-key substates of the move state: T selects the aim-line axis, and X, Y and Z
            // each select one world axis.
            var tKs = new KeyState { Key = Key.T };
            var xKs = new KeyState { Key = Key.X };
            var yKs = new KeyState { Key = Key.Y };
            var zKs = new KeyState { Key = Key.Z };

            // T keeps only the aim-line handle for the current focal point: object-to-aim at the
            // object, aim-to-object at the aim target.
            tKs.OnEnter = drawControl =>
            {
                Handles.Clear();
                ManipulatorHandle aimAxisHandle;
                if (CurrentFocalPointHandle == movehandle)
                {
                    aimAxisHandle = objectToAimHandle;
                    AddManipulatorHandle(objectToAimHandle);
                }
                else
                {
                    aimAxisHandle = aimToObjectHandle;
                    AddManipulatorHandle(aimToObjectHandle);
                }

                selectedHandle = aimAxisHandle;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            tKs.OnExit = ResetHandles;

            // Links the T state with the move state and the three axis states. Each axis state
            // below is linked the same way, with its own siblings.
            KeyState.AttachKeyState(tKs, MoveKeyState, xKs, yKs, zKs);

            // As in the move state, the tagged handle must be found before Handles.Clear removes
            // it from the list.
            xKs.OnEnter = drawControl =>
            {
                var xHandle = Handles.FirstOrDefault(h => h.Tag == "xAxis");
                Handles.Clear();
                AddManipulatorHandle(xHandle);

                selectedHandle = xHandle;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            xKs.OnExit = ResetHandles;

            KeyState.AttachKeyState(xKs, MoveKeyState, tKs, yKs, zKs);

            yKs.OnEnter = drawControl =>
            {
                var yHandle = Handles.FirstOrDefault(h => h.Tag == "yAxis");
                Handles.Clear();
                AddManipulatorHandle(yHandle);

                selectedHandle = yHandle;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            yKs.OnExit = ResetHandles;

            KeyState.AttachKeyState(yKs, MoveKeyState, tKs, xKs, zKs);

            zKs.OnEnter = drawControl =>
            {
                var zHandle = Handles.FirstOrDefault(h => h.Tag == "zAxis");
                Handles.Clear();
                AddManipulatorHandle(zHandle);

                selectedHandle = zHandle;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            zKs.OnExit = ResetHandles;

            KeyState.AttachKeyState(zKs, MoveKeyState, tKs, xKs, yKs);

            // These toggle states let the user press an axis key again to switch that axis between
            // absolute and relative mode. They exist only for the object focal point; the aim
            // branch builds its handles with UseAbsoluteAxis fixed to true.
            if (CurrentFocalPointHandle == movehandle)
            {
                // Each toggle uses its key as both entry and exit key and records the move state
                // as its parent.
                var absoluteRelativeKeyState = new KeyState
                {
                    Key = Key.X,
                    ExitKey = Key.X,
                    ParentKeyState = MoveKeyState
                };

                var yabsoluteRelativeKeyState = new KeyState
                {
                    Key = Key.Y,
                    ExitKey = Key.Y,
                    ParentKeyState = MoveKeyState
                };

                var zabsoluteRelativeKeyState = new KeyState
                {
                    Key = Key.Z,
                    ExitKey = Key.Z,
                    ParentKeyState = MoveKeyState
                };

                absoluteRelativeKeyState.OnEnter = drawControl =>
                {
                    var xHandle = Handles.FirstOrDefault(h => h.Tag == "xAxis") as AxialMoveManipulatorHandle;

                    Handles.Clear();
                    AddManipulatorHandle(xHandle);

                    // Inverts the axis mode. The exit handler resets it to the user setting, so
                    // the inversion lasts only while this state is active.
                    xHandle.UseAbsoluteAxis = !xHandle.UseAbsoluteAxis;

                    selectedHandle = xHandle;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);
                    OnBeginEdit();
                };

                absoluteRelativeKeyState.OnExit = () =>
                {
                    var xHandle = Handles.FirstOrDefault(h => h.Tag == "xAxis") as AxialMoveManipulatorHandle;
                    // Restores the axis mode from the user's UseAbsoluteManipulation setting
                    // before resetting the handles.
                    xHandle.UseAbsoluteAxis = context.Get<Common.Interfaces.System.IUserSettings>().UseAbsoluteManipulation;
                    ResetHandles();
                };

                // Links the X toggle with the X axis state, the T state and the other two toggles.
                KeyState.AttachKeyState(absoluteRelativeKeyState, xKs, tKs, yabsoluteRelativeKeyState, zabsoluteRelativeKeyState);

                yabsoluteRelativeKeyState.OnEnter = drawControl =>
                {
                    var yHandle = Handles.FirstOrDefault(h => h.Tag == "yAxis") as AxialMoveManipulatorHandle;

                    Handles.Clear();
                    AddManipulatorHandle(yHandle);

                    // Same inversion as for X, undone on exit.
                    yHandle.UseAbsoluteAxis = !yHandle.UseAbsoluteAxis;

                    selectedHandle = yHandle;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);
                    OnBeginEdit();
                };

                yabsoluteRelativeKeyState.OnExit = () =>
                {
                    var yHandle = Handles.FirstOrDefault(h => h.Tag == "yAxis") as AxialMoveManipulatorHandle;
                    yHandle.UseAbsoluteAxis = context.Get<Common.Interfaces.System.IUserSettings>().UseAbsoluteManipulation;
                    ResetHandles();
                };

                KeyState.AttachKeyState(yabsoluteRelativeKeyState, yKs, tKs, absoluteRelativeKeyState, zabsoluteRelativeKeyState);

                zabsoluteRelativeKeyState.OnEnter = drawControl =>
                {
                    var zHandle = Handles.FirstOrDefault(h => h.Tag == "zAxis") as AxialMoveManipulatorHandle;

                    Handles.Clear();
                    AddManipulatorHandle(zHandle);

                    // Same inversion as for X, undone on exit.
                    zHandle.UseAbsoluteAxis = !zHandle.UseAbsoluteAxis;

                    selectedHandle = zHandle;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);
                    OnBeginEdit();
                };

                zabsoluteRelativeKeyState.OnExit = () =>
                {
                    var zHandle = Handles.FirstOrDefault(h => h.Tag == "zAxis") as AxialMoveManipulatorHandle;
                    zHandle.UseAbsoluteAxis = context.Get<Common.Interfaces.System.IUserSettings>().UseAbsoluteManipulation;
                    ResetHandles();
                };

                KeyState.AttachKeyState(zabsoluteRelativeKeyState, zKs, tKs, absoluteRelativeKeyState, yabsoluteRelativeKeyState);
            }
            #endregion Move

            #region Rotate

            // At the object focal point this shows the X, Y and Z rings. At the aim focal point,
            // where only the Y ring and the pitch ring exist, it shows those two. In both cases it
            // then starts a drag on the Y ring.
            RotationKeyState.OnEnter = drawControl =>
            {
                // return the all rot axis
                PlanarRotationManipulatorHandle xHandle = null;
                PlanarRotationManipulatorHandle zHandle = null;

                // The X and Z rings are looked up only at the object focal point. Elsewhere the
                // locals stay null and the null checks below skip them.
                if (CurrentFocalPointHandle == movehandle)
                {
                    xHandle = Handles.FirstOrDefault(h => h.Tag == "xRot") as PlanarRotationManipulatorHandle;
                    zHandle = Handles.FirstOrDefault(h => h.Tag == "zRot") as PlanarRotationManipulatorHandle;
                }

                var yHandle = Handles.FirstOrDefault(h => h.Tag == "yRot");
                Handles.Clear();
                if (xHandle != null)
                {
                    AddManipulatorHandle(xHandle);
                }

                AddManipulatorHandle(yHandle);

                if (zHandle != null)
                {
                    AddManipulatorHandle(zHandle);
                }

                // The pitch ring belongs only to the aim focal point; at the object focal point
                // the field is null.
                if (CurrentFocalPointHandle != movehandle)
                {
                    AddManipulatorHandle(aimPitchHandle);
                }

                AddManipulatorHandle(yHandle);

                // The Y ring is always the active one when rotation starts, since it is the only
                // ring built for both focal points.
                selectedHandle = yHandle;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            RotationKeyState.OnExit = ResetHandles;

            // Rotation substates: X and Z exist only for the object focal point, T (pitch) only
            // for the aim focal point, and Y for both. States that were not built stay null.
            KeyState aimTKs = null;
            KeyState xRotKs = null;
            var yRotKs = new KeyState { Key = Key.Y };
            KeyState zRotKs = null;

            if (CurrentFocalPointHandle == movehandle)
            {
                xRotKs = new KeyState { Key = Key.X };
                zRotKs = new KeyState { Key = Key.Z };
            }
            else
            {
                // At the aim target, T shows only the pitch ring and starts dragging it.
                aimTKs = new KeyState
                {
                    Key = Key.T,
                    OnEnter = drawControl =>
                    {
                        Handles.Clear();
                        AddManipulatorHandle(aimPitchHandle);

                        selectedHandle = aimPitchHandle;
                        selectedHandle.Selected = true;
                        selectedHandle.OnPicked(drawControl);
                        OnBeginEdit();
                    },
                    OnExit = ResetHandles
                };

                KeyState.AttachKeyState(aimTKs, RotationKeyState, yRotKs);
            }

            // Guarded because xRotKs is null at the aim focal point.
            if (xRotKs != null)
            {
                xRotKs.OnEnter = drawControl =>
                {
                    var xHandle = Handles.FirstOrDefault(h => h.Tag == "xRot");

                    Handles.Clear();
                    AddManipulatorHandle(xHandle);

                    selectedHandle = xHandle;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);
                    OnBeginEdit();
                };

                xRotKs.OnExit = ResetHandles;

                KeyState.AttachKeyState(xRotKs, RotationKeyState, yRotKs, zRotKs);
            }

            yRotKs.OnEnter = drawControl =>
            {
                var yHandle = Handles.FirstOrDefault(h => h.Tag == "yRot");

                Handles.Clear();
                AddManipulatorHandle(yHandle);

                selectedHandle = yHandle;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            yRotKs.OnExit = ResetHandles;

            // The Y state is linked to different siblings depending on which set of rotation
            // states was built.
            if (CurrentFocalPointHandle == movehandle)
                KeyState.AttachKeyState(yRotKs, RotationKeyState, xRotKs, zRotKs);
            else
                KeyState.AttachKeyState(yRotKs, RotationKeyState, aimTKs);

            // Guarded because zRotKs is null at the aim focal point.
            if (zRotKs != null)
            {
                zRotKs.OnEnter = drawControl =>
                {
                    var zHandle = Handles.FirstOrDefault(h => h.Tag == "zRot");

                    Handles.Clear();
                    AddManipulatorHandle(zHandle);

                    selectedHandle = zHandle;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);
                    OnBeginEdit();
                };

                zRotKs.OnExit = ResetHandles;

                KeyState.AttachKeyState(zRotKs, RotationKeyState, xRotKs, yRotKs);
            }

            // The same absolute/relative toggles as for the move states, applied to the rings and
            // only at the object focal point.
            if (CurrentFocalPointHandle == movehandle)
            {
                var absoluteRelativeRotKeyState = new KeyState
                {
                    Key = Key.X,
                    ExitKey = Key.X,
                    ParentKeyState = RotationKeyState
                };

                var yabsoluteRelativeRotKeyState = new KeyState
                {
                    Key = Key.Y,
                    ExitKey = Key.Y,
                    ParentKeyState = RotationKeyState
                };

                var zabsoluteRelativeRotKeyState = new KeyState
                {
                    Key = Key.Z,
                    ExitKey = Key.Z,
                    ParentKeyState = RotationKeyState
                };

                absoluteRelativeRotKeyState.OnEnter = drawControl =>
                {
                    var xHandle = Handles.FirstOrDefault(h => h.Tag == "xRot") as PlanarRotationManipulatorHandle;

                    Handles.Clear();
                    AddManipulatorHandle(xHandle);

                    // Inverts the ring's axis mode while this state is active.
                    xHandle.UseAbsoluteAxis = !xHandle.UseAbsoluteAxis;

                    selectedHandle = xHandle;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);
                    OnBeginEdit();
                };

                absoluteRelativeRotKeyState.OnExit = () =>
                {
                    var xHandle = Handles.FirstOrDefault(h => h.Tag == "xRot") as PlanarRotationManipulatorHandle;
                    // Restores the ring's axis mode from the user setting before resetting the
                    // handles.
                    xHandle.UseAbsoluteAxis = context.Get<Common.Interfaces.System.IUserSettings>().UseAbsoluteManipulation;
                    ResetHandles();
                };

                // Links the X ring toggle with the X ring state and the other two ring toggles.
                KeyState.AttachKeyState(absoluteRelativeRotKeyState, xRotKs, yabsoluteRelativeRotKeyState, zabsoluteRelativeRotKeyState);

                yabsoluteRelativeRotKeyState.OnEnter = drawControl =>
                {
                    var yHandle = Handles.FirstOrDefault(h => h.Tag == "yRot") as PlanarRotationManipulatorHandle;

                    Handles.Clear();
                    AddManipulatorHandle(yHandle);

                    // Same inversion as for the X ring, undone on exit.
                    yHandle.UseAbsoluteAxis = !yHandle.UseAbsoluteAxis;

                    selectedHandle = yHandle;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);
                    OnBeginEdit();
                };

                yabsoluteRelativeRotKeyState.OnExit = () =>
                {
                    var yHandle = Handles.FirstOrDefault(h => h.Tag == "yRot") as PlanarRotationManipulatorHandle;
                    yHandle.UseAbsoluteAxis = context.Get<Common.Interfaces.System.IUserSettings>().UseAbsoluteManipulation;
                    ResetHandles();
                };

                KeyState.AttachKeyState(yabsoluteRelativeRotKeyState, yRotKs, absoluteRelativeRotKeyState, zabsoluteRelativeRotKeyState);

                zabsoluteRelativeRotKeyState.OnEnter = drawControl =>
                {
                    var zHandle = Handles.FirstOrDefault(h => h.Tag == "zRot") as PlanarRotationManipulatorHandle;

                    Handles.Clear();
                    AddManipulatorHandle(zHandle);

                    // Same inversion as for the X ring, undone on exit.
                    zHandle.UseAbsoluteAxis = !zHandle.UseAbsoluteAxis;

                    selectedHandle = zHandle;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);
                    OnBeginEdit();
                };

                zabsoluteRelativeRotKeyState.OnExit = () =>
                {
                    var zHandle = Handles.FirstOrDefault(h => h.Tag == "zRot") as PlanarRotationManipulatorHandle;
                    zHandle.UseAbsoluteAxis = context.Get<Common.Interfaces.System.IUserSettings>().UseAbsoluteManipulation;
                    ResetHandles();
                };

                KeyState.AttachKeyState(zabsoluteRelativeRotKeyState, zRotKs, absoluteRelativeRotKeyState, yabsoluteRelativeRotKeyState);
            }

            #endregion Rotate
        }

        /// <summary>
        /// Assigns the focal point positions directly rather than through SetPositionMatrix, so
        /// manipulator handles and aim-line axes are not updated here. The enable flags are
        /// refreshed only when a view context exists.
        /// </summary>
        private void SetInitialMatrices()
        {
            movehandle.Position = DetermineInitialPositionMatrix();
            aimhandle.Position = DetermineInitialAimTargetMatrix();
            if (CurrentViewContext == null)
            {
                return;
            }

            // If the first selected model is not positionable, the flags set earlier are kept.
            var data = CurrentAnimationSelection.FirstOrDefault() as IWorldPositionableDataModel;
            if (data != null)
            {
                this.enableMovers = data.IsMovable;
                this.enableRotators = data.IsRotatable;
            }

        }

        /// <summary>
        /// Recomputes the axes that depend on the line between the two focal points. Each handle is
        /// updated only if the current build created it.
        /// </summary>
        private void UpdateAimedManipulators()
        {
            if (aimToObjectHandle != null)
            {
                // Points from the aim target to the object. For example, an object at (0,0,5) with
                // its aim at the origin gives (0,0,1).
                aimToObjectHandle.Axis = (movehandle.Position.d - aimhandle.Position.d).Normalize();
            }

            if (objectToAimHandle != null)
            {
                // Points from the object toward the aim target: (0,0,-1) in the same example.
                objectToAimHandle.Axis = -(movehandle.Position.d - aimhandle.Position.d).Normalize();
            }

            if (aimPitchHandle != null)
            {
                var pitchAxis = CalculatePitchAxis();
                // A new axis pointing almost opposite the current one is ignored and the old axis
                // is kept. The threshold is a dot product below -0.95, about 162 degrees apart.
                // For example, a current axis of (-1,0,0) against a new (1,0,0) gives -1 and
                // returns early.
                if (Float3.Dot(aimPitchHandle.RelativeRotationalAxis, pitchAxis) < -0.95f)
                {
                    return;
                }

                aimPitchHandle.RelativeRotationalAxis = pitchAxis;
            }
        }

        /// <summary>
        /// Moves the object focal point. When it is the current focal point, every manipulator
        /// handle moves onto it too.
        /// </summary>
        private void SetPositionMatrix(Matrix34 posMat)
        {
            movehandle.Position = posMat;

            // If the current focal point is the center of all objects then modify
            // the smaller focal points as well.
            if (CurrentFocalPointHandle == movehandle)
            {
                // Update overall manipulation matrix
                foreach (var handle in Handles)
                    handle.Position = movehandle.Position;
            }
            // Runs even when the object focal point is not current, because the aim handles' axes
            // depend on the object's position.
            UpdateAimedManipulators();
        }

        /// <summary>
        /// Counterpart of SetPositionMatrix for the aim focal point; the handles follow it only
        /// while it is current.
        /// </summary>
        private void SetAimedMatrix(Matrix34 aimedMatrix)
        {
            aimhandle.Position = aimedMatrix;
            // If the current focal point is the center of all objects then modify
            // the smaller focal points as well.
            if (CurrentFocalPointHandle == aimhandle)
            {
                foreach (var handle in Handles)
                    handle.Position = aimhandle.Position;
            }
            UpdateAimedManipulators();
        }

        /// <summary>
        /// No view context gives identity. If no editable positionable model is selected the result
        /// is identity; one gives its world matrix. Several give a pure translation to
        /// CalculateCenterPosition with no rotation.
        /// </summary>
        private Matrix34 DetermineInitialPositionMatrix()
        {
            if (CurrentViewContext == null)
            {
                return Matrix34.Identity;
            }

            var value = Matrix34.Identity;
            var modelCount = 0;
            foreach (var model in CurrentAnimationSelection)
            {
                if (this.CanManipulatorEdit(model))
                {
                    var positionalModel = model as IWorldPositionableDataModel;
                    if (positionalModel != null)
                    {
                        // Overwritten for each model, so with exactly one match this holds that
                        // model's matrix.
                        value = positionalModel.GetWorldMatrix();
                        modelCount++;
                    }
                }
            }
            if (modelCount <= 1)
            {
                return value;
            }

            return Matrix34.Translation(CalculateCenterPosition());
        }

        /// <summary>
        /// Works like DetermineInitialPositionMatrix but reads aim targets. Several matching models
        /// give identity rather than a centre.
        /// </summary>
        private Matrix34 DetermineInitialAimTargetMatrix()
        {
            if (CurrentViewContext == null)
            {
                return Matrix34.Identity;
            }

            var value = Matrix34.Identity;
            var modelCount = 0;
            foreach (var model in CurrentAnimationSelection)
            {
                if (CanManipulatorEdit(model))
                {
                    var positionalModel = model as IWorldAimableDataModel;

                    if (positionalModel != null)
                    {
                        value = positionalModel.GetAimTargetMatrix();
                        modelCount++;
                    }
                }
            }

            if (modelCount <= 1)
            {
                return value;
            }

            return Matrix34.Identity;
        }

        /// <summary>
        /// Crosses the normalized aim-to-object direction with world Y to get a horizontal axis
        /// perpendicular to the aim line. For example, an object at (0,0,5) aimed at the origin
        /// gives (0,0,1) × (0,1,0) = (-1,0,0). When the object sits straight above or below its aim
        /// target, or on it, the cross product is zero before normalizing.
        /// </summary>
        private Float3 CalculatePitchAxis()
        {
            var aimPosition = aimhandle.Position.d;
            var mainPosition = movehandle.Position.d;
            var axis = mainPosition - aimPosition;
            var dir = Float3.Cross(axis.Normalize(), Float3.YAxis).Normalize();
            return dir;
        }

        /// <summary>
        /// Rebuilds the handles for the current focal point. At the object, the moves and rings
        /// drive the object callbacks. At the aim target, the moves drive aimMove and the rings
        /// pivot about the aim target. Handles are created even when their group is disabled, but
        /// only enabled groups are added to Handles.
        /// </summary>
        protected override void BuildManipulatorHandles()
        {
            if (CurrentFocalPointHandle == null)
                return;

            // Cleared so that UpdateAimedManipulators only touches the handles of this build.
            aimToObjectHandle = null;
            objectToAimHandle = null;
            aimPitchHandle = null;

            if (CurrentFocalPointHandle == movehandle)
            {
                // Its Axis comes from UpdateAimedManipulators at the end of this method. It has no
                // tag, so the tag lookups in the key states never find it.
                objectToAimHandle = Context.Get<AxialMoveManipulatorHandle>();
                objectToAimHandle.ManipulatorPositionChanged += posMove_ManipulatorPositionChanged;
                objectToAimHandle.UseAbsoluteAxis = true;
                objectToAimHandle.FollowManipulationPositionMode = false;

                // The world-axis moves use posMove, which translates the object and, with the
                // right mouse button held, its aim target too.
                var xMove = Context.Get<AxialMoveManipulatorHandle>();
                xMove.Tag = "xAxis";
                xMove.Axis = Float3.XAxis;
                xMove.ManipulatorPositionChanged += posMove_ManipulatorPositionChanged;
                var yMove = Context.Get<AxialMoveManipulatorHandle>();
                yMove.Tag = "yAxis";
                yMove.Axis = Float3.YAxis;
                yMove.ManipulatorPositionChanged += posMove_ManipulatorPositionChanged;
                var zMove = Context.Get<AxialMoveManipulatorHandle>();
                zMove.Tag = "zAxis";
                zMove.Axis = Float3.ZAxis;
                zMove.ManipulatorPositionChanged += posMove_ManipulatorPositionChanged;
                // Each plane handle gets the axis normal to its plane: xz uses Y, yz uses X and xy
                // uses Z.
                var xzMove = Context.Get<PlanarMoveManipulatorHandle>();
                xzMove.Tag = "xzPlane";
                xzMove.ManipulatorPositionChanged += posMove_ManipulatorPositionChanged;
                xzMove.PlaneNormal = Float3.YAxis;
                var yzMove = Context.Get<PlanarMoveManipulatorHandle>();
                yzMove.Tag = "yzPlane";
                yzMove.ManipulatorPositionChanged += posMove_ManipulatorPositionChanged;
                yzMove.PlaneNormal = Float3.XAxis;
                var xyMove = Context.Get<PlanarMoveManipulatorHandle>();
                xyMove.Tag = "xyPlane";
                xyMove.ManipulatorPositionChanged += posMove_ManipulatorPositionChanged;
                xyMove.PlaneNormal = Float3.ZAxis;

                // The rings rotate about X, Y and Z and call posRot, which pivots about the object
                // focal point.
                var xRot = Context.Get<PlanarRotationManipulatorHandle>();
                xRot.Tag = "xRot";
                xRot.RelativeRotationalAxis = Float3.XAxis;
                xRot.ManipulatorPositionChanged += posRot_ManipulatorPositionChanged;
                var yRot = Context.Get<PlanarRotationManipulatorHandle>();
                yRot.Tag = "yRot";
                yRot.RelativeRotationalAxis = Float3.YAxis;
                yRot.ManipulatorPositionChanged += posRot_ManipulatorPositionChanged;
                var zRot = Context.Get<PlanarRotationManipulatorHandle>();
                zRot.Tag = "zRot";
                zRot.RelativeRotationalAxis = Float3.ZAxis;
                zRot.ManipulatorPositionChanged += posRot_ManipulatorPositionChanged;

                if (enableRotators)
                {
                    // Add the rotation OCMs if rotators are enabled
                    AddManipulatorHandle(xRot);
                    AddManipulatorHandle(yRot);
                    AddManipulatorHandle(zRot);
                }

                if (enableMovers)
                {
                    // Add the move OCMs if movers are enabled
                    AddManipulatorHandle(xMove);
                    AddManipulatorHandle(yMove);
                    AddManipulatorHandle(zMove);
                    AddManipulatorHandle(objectToAimHandle);
                    AddManipulatorHandle(xzMove);
                    AddManipulatorHandle(yzMove);
                    AddManipulatorHandle(xyMove);
                }
            }
            else
            {
                // Tagged aimAxis but wired to posMove, so dragging it slides the object along the
                // aim line. The aim target stays put unless the right button is held.
                aimToObjectHandle = Context.Get<AxialMoveManipulatorHandle>();
                aimToObjectHandle.Tag = "aimAxis";
                aimToObjectHandle.FollowManipulationPositionMode = false;
                aimToObjectHandle.UseAbsoluteAxis = true;
                aimToObjectHandle.ManipulatorPositionChanged += posMove_ManipulatorPositionChanged;

                // Full-arc pitch ring. The X axis is only a starting value;
                // UpdateAimedManipulators replaces it with the horizontal perpendicular to the aim
                // line.
                aimPitchHandle = Context.Get<PlanarRotationManipulatorHandle>();
                aimPitchHandle.SetFullArc();
                aimPitchHandle.RelativeRotationalAxis = Float3.XAxis;
                aimPitchHandle.UseAbsoluteAxis = true;
                aimPitchHandle.ManipulatorPositionChanged += aimRot_ManipulatorPositionChanged;
                aimPitchHandle.FollowManipulationPositionMode = false;


                // In this branch every move handle has a fixed absolute axis, does not follow the
                // manipulation position, and calls aimMove, which translates the aim target.
                var xMove = Context.Get<AxialMoveManipulatorHandle>();
                xMove.Tag = "xAxis";
                xMove.Axis = Float3.XAxis;
                xMove.FollowManipulationPositionMode = false;
                xMove.UseAbsoluteAxis = true;
                xMove.ManipulatorPositionChanged += aimMove_ManipulatorPositionChanged;
                var yMove = Context.Get<AxialMoveManipulatorHandle>();
                yMove.Tag = "yAxis";
                yMove.Axis = Float3.YAxis;
                yMove.FollowManipulationPositionMode = false;
                yMove.UseAbsoluteAxis = true;
                yMove.ManipulatorPositionChanged += aimMove_ManipulatorPositionChanged;
                var zMove = Context.Get<AxialMoveManipulatorHandle>();
                zMove.Tag = "zAxis";
                zMove.Axis = Float3.ZAxis;
                zMove.FollowManipulationPositionMode = false;
                zMove.UseAbsoluteAxis = true;
                zMove.ManipulatorPositionChanged += aimMove_ManipulatorPositionChanged;
                var xzMove = Context.Get<PlanarMoveManipulatorHandle>();
                xzMove.Tag = "xzPlane";
                xzMove.ManipulatorPositionChanged += aimMove_ManipulatorPositionChanged;
                xzMove.FollowManipulationPositionMode = false;
                xzMove.UseAbsoluteAxis = true;
                xzMove.PlaneNormal = Float3.YAxis;
                var yzMove = Context.Get<PlanarMoveManipulatorHandle>();
                yzMove.Tag = "yzPlane";
                yzMove.ManipulatorPositionChanged += aimMove_ManipulatorPositionChanged;
                yzMove.FollowManipulationPositionMode = false;
                yzMove.UseAbsoluteAxis = true;
                yzMove.PlaneNormal = Float3.XAxis;
                var xyMove = Context.Get<PlanarMoveManipulatorHandle>();
                xyMove.Tag = "xyPlane";
                xyMove.ManipulatorPositionChanged += aimMove_ManipulatorPositionChanged;
                xyMove.FollowManipulationPositionMode = false;
                xyMove.UseAbsoluteAxis = true;
                xyMove.PlaneNormal = Float3.ZAxis;

                // Y ring wired to aimRot, which swings the object around the aim point.
                var yRot = Context.Get<PlanarRotationManipulatorHandle>();
                yRot.Tag = "yRot";
                yRot.RelativeRotationalAxis = Float3.YAxis;
                yRot.ManipulatorPositionChanged += aimRot_ManipulatorPositionChanged;
                yRot.UseAbsoluteAxis = true;
                yRot.FollowManipulationPositionMode = false;

                if (enableMovers)
                {
                    // Add the move OCMs if movers are enabled
                    AddManipulatorHandle(xMove);
                    AddManipulatorHandle(yMove);
                    AddManipulatorHandle(zMove);
                    AddManipulatorHandle(aimToObjectHandle);
                    AddManipulatorHandle(xzMove);
                    AddManipulatorHandle(yzMove);
                    AddManipulatorHandle(xyMove);
                }

                if (enableRotators)
                {
                    // Add the rotation OCMs if rotators are enabled
                    AddManipulatorHandle(aimPitchHandle);
                    AddManipulatorHandle(yRot);
                }
            }

            // Passing the focal points' own positions moves the new handles onto whichever focal
            // point is current and sets the aim-line axes.
            SetPositionMatrix(movehandle.Position);
            SetAimedMatrix(aimhandle.Position);
            UpdateAimedManipulators();
        }

        /// <summary>
        /// Only aimable models become editing data. The callbacks view each entry through the
        /// positionable or aimable interface.
        /// </summary>
        public override void InitializeEditingData(IBaseDataModel dataModel)
        {
            if (dataModel is IWorldAimableDataModel)
            {
                AddEditingData(dataModel);
            }
        }

        #region Manipulator Handle Callbacks

        /// <summary>
        /// Translates each edited model's world matrix by the translation part of the drag
        /// increment and moves the object focal point with it. With the right mouse button, the aim
        /// targets get the same translation, so object and target move together. All changes form
        /// one composite command.
        /// </summary>
        private void posMove_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            using (CurrentUiChanger.BeginCompositeCommand())
            {
                foreach (var model in EdittingData.Select(data => data as IWorldPositionableDataModel))
                {
                    CurrentUiPositionChanger.ChangeWorldPosition(model,
                        transformMath.Translate(model.GetWorldMatrix(), eventArgs.IncrementalChange.d));
                    // Handles follow the model after each change; with several models the focal
                    // point ends on the last one.
                    SetPositionMatrix(model.GetWorldMatrix());
                }

                if (CurrentButton == MouseButton.Right)
                {
                    foreach (var model in EdittingData.Select(data => data as IWorldAimableDataModel))
                    {
                        CurrentUiPositionChanger.ChangeAimTargetPosition(model,
                            transformMath.Translate(model.GetAimTargetMatrix(), eventArgs.IncrementalChange.d));
                        SetAimedMatrix(model.GetAimTargetMatrix());
                    }
                }
            }

            // Set after the composite command has closed.
            Changed = true;
        }

        /// <summary>
        /// Mirror of the object move: the aim targets always move, and the objects move only while
        /// the right button is held.
        /// </summary>
        private void aimMove_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            using (CurrentUiChanger.BeginCompositeCommand())
            {
                foreach (var model in EdittingData.Select(data => data as IWorldAimableDataModel))
                {
                    CurrentUiPositionChanger.ChangeAimTargetPosition(model, transformMath.Translate(model.GetAimTargetMatrix(), eventArgs.IncrementalChange.d));
                    SetAimedMatrix(model.GetAimTargetMatrix());
                }

                if (CurrentButton == MouseButton.Right)
                {
                    foreach (var model in EdittingData.Select(data => data as IWorldPositionableDataModel))
                    {
                        CurrentUiPositionChanger.ChangeWorldPosition(model, transformMath.Translate(model.GetWorldMatrix(), eventArgs.IncrementalChange.d));
                        SetPositionMatrix(model.GetWorldMatrix());
                    }

                }
            }
            Changed = true;
        }

        /// <summary>
        /// Applies the drag's incremental rotation to both world matrices and aim targets, pivoting
        /// about the object focal point. For a single model the object turns in place while its
        /// target swings around it.
        /// </summary>
        private void posRot_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            using (CurrentUiChanger.BeginCompositeCommand())
            {
                foreach (var model in EdittingData.Select(data => data as IWorldPositionableDataModel))
                {
                    // The pivot is read from movehandle for each model, and SetPositionMatrix
                    // updates it after each change.
                    CurrentUiPositionChanger.ChangeWorldPosition(model, transformMath.RotateAroundPoint(model.GetWorldMatrix(),
                        eventArgs.IncrementalChange, movehandle.Position.d));
                    SetPositionMatrix(model.GetWorldMatrix());
                }

                // The aim targets are rotated after the objects, about the object focal point as
                // the first loop left it.
                foreach (var model in EdittingData.Select(data => data as IWorldAimableDataModel))
                {
                    CurrentUiPositionChanger.ChangeAimTargetPosition(model, transformMath.RotateAroundPoint(model.GetAimTargetMatrix(),
                        eventArgs.IncrementalChange, movehandle.Position.d));
                    SetAimedMatrix(model.GetAimTargetMatrix());
                }
            }
            Changed = true;
        }

        /// <summary>
        /// Same rotation, but pivoting about the aim focal point: the object orbits its aim target,
        /// and for a single model the target turns in place.
        /// </summary>
        private void aimRot_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            using (CurrentUiChanger.BeginCompositeCommand())
            {
                foreach (var model in EdittingData.Select(data => data as IWorldPositionableDataModel))
                {
                    CurrentUiPositionChanger.ChangeWorldPosition(model, transformMath.RotateAroundPoint(model.GetWorldMatrix(),
                        eventArgs.IncrementalChange, aimhandle.Position.d));
                    SetPositionMatrix(model.GetWorldMatrix());
                }

                foreach (var model in EdittingData.Select(data => data as IWorldAimableDataModel))
                {
                    // The pivot is the aim focal point as left by the first loop; SetAimedMatrix
                    // then moves it to each updated target.
                    CurrentUiPositionChanger.ChangeAimTargetPosition(model, transformMath.RotateAroundPoint(model.GetAimTargetMatrix(),
                        eventArgs.IncrementalChange, aimhandle.Position.d));
                    SetAimedMatrix(model.GetAimTargetMatrix());
                }
            }

            Changed = true;
        }

        #endregion // Manipulator Handle Callbacks

        #endregion // Methods
    }


}
