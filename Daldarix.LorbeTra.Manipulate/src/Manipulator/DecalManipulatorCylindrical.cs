/*
 * Lets the user edit one cylindrically mapped decal with on-screen handles: a uniform scaler, a
 * full-arc rotator, a scaler and a mover for the direction around the cylinder, and a mover and a
 * scaler along its axis. The handles come from the context in the constructor, are wired to change
 * handlers in InitializeHandles and unwired in DeinitializeHandles. Each handler turns the
 * handle's incremental matrix into a new TextureOperations clone or LocalSpaceProjection, writes
 * it through CurrentUiChanger.ChangeProperty, can reproject across parts, and then moves the
 * handles to the shared worldMatrix. worldMatrix is rebuilt from the decal and its part on
 * activation and at each edit lifecycle step. Key states let one key show and pick a single
 * handle, and OnDraw adds a cylinder outline in the overlay pass.
 */
using System.Linq;
using System.Windows.Input;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using  Daldarix.Common.DataModel.Manage;
using  Daldarix.Common.DataModel.TransformHierarchy;
using  Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using  Daldarix.Common.Interfaces.Contexts;
using  Daldarix.Common.Interfaces.Draw;
using  Daldarix.Common.Interfaces.Drawing;
using  Daldarix.Common.Interfaces.Progress;
using  Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Base;
using  Daldarix.LorbeTra.Drawing.Interfaces;
using  Daldarix.LorbeTra.Drawing.Low;
using  Daldarix.LorbeTra.Drawing.Pass;
using  Daldarix.LorbeTra.Manipulate.Manipulator.Handles;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// Works only on data models that CanManipulatorEdit accepts: attached decals with a part and
    /// cylindrical coordinate mapping.
    /// </summary>
    public class DecalManipulatorCylindrical : ObjectManipulator
    {
        private readonly UniformScaleManipulatorHandle uniformScalor;
        private readonly PlanarRotationManipulatorHandle aroundCylinderRotator;
        private readonly AxialScaleManipulatorHandle aroundCylinderScalor;
        private readonly AxialMoveManipulatorHandle aroundCylinderMover;
        private readonly AxialMoveManipulatorHandle alongAxisMover;
        private readonly AxialScaleManipulatorHandle alongAxisScalor;
        private readonly IProgressManager progressManager;
        private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;
        /// <summary>
        /// Frame shared by every handle. DeriveAndSetPosition rebuilds it, the scale handlers
        /// multiply its axes in place, and SetPosition pushes it to the handles.
        /// </summary>
        private Matrix34 worldMatrix = Matrix34.Identity;
        /// <summary>
        /// Set on each mouse move, before the base class handles the event, together with
        /// lastControl.
        /// </summary>
        private System.Windows.Point lastMousePosition;
        private IDrawControl lastControl;

        public DecalManipulatorCylindrical(IHierarchicalContext context,
            IProgressManager progressManager, IManipulatorDrawingToolkit manipulatorDrawingToolkit,
IManipulateMode manipulateMode)
            : base(context, manipulateMode)
        {
            this.progressManager = progressManager;
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
            // Each handle is fetched from the context by its type, so both movers and both axial
            // scalers come from the same Get calls.
            uniformScalor = Context.Get<UniformScaleManipulatorHandle>();
            aroundCylinderRotator = Context.Get<PlanarRotationManipulatorHandle>();
            // Full-arc mode is set here, once, before InitializeHandles sets the rotator's other
            // options.
            aroundCylinderRotator.SetFullArc();
            aroundCylinderScalor = Context.Get<AxialScaleManipulatorHandle>();
            aroundCylinderMover = Context.Get<AxialMoveManipulatorHandle>();
            alongAxisMover = Context.Get<AxialMoveManipulatorHandle>();
            alongAxisScalor = Context.Get<AxialScaleManipulatorHandle>();
        }

        #region ManipulatorOverloads

        /// <summary>
        /// Every handle works on local axes (UseAbsoluteAxis false) and does not follow the
        /// manipulation position. Each += here has a matching -= in DeinitializeHandles. Calling
        /// this twice without a deinitialize in between subscribes each handler twice, so every
        /// drag is applied twice.
        /// </summary>
        public override void InitializeHandles()
        {
            uniformScalor.UseAbsoluteAxis = false;
            uniformScalor.FollowManipulationPositionMode = false;
            uniformScalor.ManipulatorPositionChanged += uniformScalor_ManipulatorPositionChanged;
            aroundCylinderRotator.RotateByAbsoluteAxis = true;
            aroundCylinderRotator.UseAbsoluteAxis = false;
            aroundCylinderRotator.FollowManipulationPositionMode = false;
            aroundCylinderRotator.ManipulatorPositionChanged += aroundCylinderRotator_ManipulatorPositionChanged;
            // The axes chosen here match what the handlers read: the around-cylinder scaler reads
            // the X scale (A.X), and both along-axis handles work on local Y (B.Y or the B axis).
            aroundCylinderScalor.Axis = Float3.XAxis;
            aroundCylinderScalor.UseAbsoluteAxis = false;
            aroundCylinderScalor.FollowManipulationPositionMode = false;
            aroundCylinderScalor.ManipulatorPositionChanged += aroundCylinderScalor_ManipulatorPositionChanged;
            aroundCylinderScalor.HideLine();
            aroundCylinderMover.Axis = Float3.ZAxis;
            aroundCylinderMover.UseAbsoluteAxis = false;
            aroundCylinderMover.FollowManipulationPositionMode = false;
            aroundCylinderMover.ManipulatorPositionChanged += mover_ManipulatorPositionChanged;
            alongAxisMover.Axis = Float3.YAxis;
            alongAxisMover.UseAbsoluteAxis = false;
            alongAxisMover.FollowManipulationPositionMode = false;
            alongAxisMover.ManipulatorPositionChanged += alongAxisMover_ManipulatorPositionChanged;
            alongAxisScalor.Axis = Float3.YAxis;
            alongAxisScalor.UseAbsoluteAxis = false;
            alongAxisScalor.FollowManipulationPositionMode = false;
            alongAxisScalor.ManipulatorPositionChanged += alongAxisScalor_ManipulatorPositionChanged;
            alongAxisScalor.HideLine();
            // These are the same five handles that ResetHandles restores, added in the same order,
            // before the base initialization runs.
            AddManipulatorHandle(uniformScalor);
            AddManipulatorHandle(aroundCylinderRotator);
            AddManipulatorHandle(aroundCylinderScalor);
            AddManipulatorHandle(alongAxisMover);
            AddManipulatorHandle(alongAxisScalor);
            base.InitializeHandles();
        }

        /// <summary>
        /// Removes the six subscriptions that InitializeHandles made, one for one.
        /// </summary>
        public override void DeinitializeHandles()
        {
            uniformScalor.ManipulatorPositionChanged -= uniformScalor_ManipulatorPositionChanged;
            aroundCylinderRotator.ManipulatorPositionChanged -= aroundCylinderRotator_ManipulatorPositionChanged;
            aroundCylinderScalor.ManipulatorPositionChanged -= aroundCylinderScalor_ManipulatorPositionChanged;
            aroundCylinderMover.ManipulatorPositionChanged -= mover_ManipulatorPositionChanged;
            alongAxisMover.ManipulatorPositionChanged -= alongAxisMover_ManipulatorPositionChanged;
            alongAxisScalor.ManipulatorPositionChanged -= alongAxisScalor_ManipulatorPositionChanged;
        }

        /// <summary>
        /// After the base hook runs, the frame is derived again from the model, so the handles
        /// match the decal as it now stands.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            DeriveAndSetPosition();
        }

        public override void OnBeginEdit()
        {
            base.OnBeginEdit();
            DeriveAndSetPosition();
        }

        public override void OnCommitEdit()
        {
            base.OnCommitEdit();
            DeriveAndSetPosition();
        }

        /// <summary>
        /// Deriving again after a cancel throws away any in-place scaling of worldMatrix that the
        /// scale handlers made during the edit.
        /// </summary>
        public override void OnCancelEdit()
        {
            base.OnCancelEdit();
            DeriveAndSetPosition();
        }

        /// <summary>
        /// Left empty, so this manipulator never picks a handle on its own.
        /// </summary>
        public override void AutoPickHandle(IDrawControl drawControl)
        {
        }

        /// <summary>
        /// Move, Rotation and Scale start with Key.None. X and Y are substates attached to Scale.
        /// Move, Rotation, X and Y each show one handle, select it, pick it with the state argument
        /// and start an edit. Scale only narrows the view to the three scalers. Every state's
        /// OnExit restores the full set through ResetHandles.
        /// </summary>
        protected override void InitializeKeyStates()
        {
            CurrentKeyState = null;

            MoveKeyState = new KeyState { Key = Key.None };
            RotationKeyState = new KeyState { Key = Key.None };
            ScaleKeyState = new KeyState { Key = Key.None };

            MoveKeyState.OnEnter = s =>
            {
                // The list is cleared first so that only the chosen handle is shown. OnBeginEdit
                // runs last, so the handle positions are derived again after OnPicked.
                Handles.Clear();
                AddManipulatorHandle(alongAxisMover);
                selectedHandle = alongAxisMover;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(s);
                OnBeginEdit();
            };
            MoveKeyState.OnExit = ResetHandles;

            RotationKeyState.OnEnter = s =>
            {
                Handles.Clear();
                AddManipulatorHandle(aroundCylinderRotator);
                selectedHandle = aroundCylinderRotator;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(s);
                OnBeginEdit();
            };
            RotationKeyState.OnExit = ResetHandles;

            // Nothing is selected and no edit begins here. Picking is left to the user or to the X
            // and Y substates.
            ScaleKeyState.OnEnter = s =>
            {
                Handles.Clear();
                AddManipulatorHandle(alongAxisScalor);
                AddManipulatorHandle(aroundCylinderScalor);
                AddManipulatorHandle(uniformScalor);
            };
            ScaleKeyState.OnExit = ResetHandles;

            var xScaleKeyState = new KeyState { Key = Key.X };
            var yScaleKeyState = new KeyState { Key = Key.Y };

            xScaleKeyState.OnEnter = s =>
            {
                Handles.Clear();
                AddManipulatorHandle(aroundCylinderScalor);
                selectedHandle = aroundCylinderScalor;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(s);
                OnBeginEdit();
            };
            xScaleKeyState.OnExit = ResetHandles;
            // Attaches the X state with ScaleKeyState and the Y state as its other arguments. The
            // Y state is attached below in the same way, with X and Y swapped.
            KeyState.AttachKeyState(xScaleKeyState, ScaleKeyState, yScaleKeyState);

            yScaleKeyState.OnEnter = s =>
            {
                Handles.Clear();
                AddManipulatorHandle(alongAxisScalor);
                selectedHandle = alongAxisScalor;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(s);
                OnBeginEdit();
            };
            yScaleKeyState.OnExit = ResetHandles;
            KeyState.AttachKeyState(yScaleKeyState, ScaleKeyState, xScaleKeyState);
        }

        /// <summary>
        /// Restores the five-handle set and then clears the selection. The null check is needed
        /// because the Scale state exits without ever setting selectedHandle.
        /// </summary>
        protected override void ResetHandles()
        {
            Handles.Clear();

            AddManipulatorHandle(uniformScalor);
            AddManipulatorHandle(aroundCylinderRotator);
            AddManipulatorHandle(aroundCylinderScalor);
            AddManipulatorHandle(alongAxisMover);
            AddManipulatorHandle(alongAxisScalor);

            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
                selectedHandle = null;
            }
        }

        /// <summary>
        /// Orthonormalizing removes the projection's scale and shear, so the handles get unit axes
        /// whatever the decal's size.
        /// </summary>
        private void DeriveAndSetPosition()
        {
            worldMatrix = DetermineInitialMatrix();
            worldMatrix.Orthonormalize();
            SetPosition();
        }

        /// <summary>
        /// Sets all six handles to the current worldMatrix, as it was derived or as it was scaled
        /// in place.
        /// </summary>
        private void SetPosition()
        {
            uniformScalor.Position = worldMatrix;
            aroundCylinderRotator.Position = worldMatrix;
            aroundCylinderScalor.Position = worldMatrix;
            aroundCylinderMover.Position = worldMatrix;
            alongAxisMover.Position = worldMatrix;
            alongAxisScalor.Position = worldMatrix;
        }

        #endregion

        #region Manipulator Setup

        /// <summary>
        /// Models added here form EdittingData, which every change handler walks through.
        /// </summary>
        public override void InitializeEditingData(IBaseDataModel dataModel)
        {
            AddEditingData(dataModel);
        }

        #endregion

        /// <summary>
        /// Returns Identity when there is no view context, when the selection does not hold exactly
        /// one model, when the model is refused, or when it has no part. Otherwise it multiplies
        /// the decal's LocalSpaceProjection by its part's mesh world matrix, which places the
        /// projection frame in world space.
        /// </summary>
        public Matrix34 DetermineInitialMatrix()
        {
            if (CurrentViewContext == null)
                return Matrix34.Identity;

            // Count() walks the whole selection. A selection of zero or two or more models falls
            // through to Identity.
            if (CurrentAnimationSelection.Count() == 1)
            {
                IBaseDataModel dataModel = CurrentAnimationSelection.FirstOrDefault();

                if (CanManipulatorEdit(dataModel))
                {
                    var decal = (IDecalDataModel)dataModel;

                    var meshInstance = decal.Part;
                    if (meshInstance == null)
                        return Matrix34.Identity;

                    var modelWorld = meshInstance.GetMeshWorldMatrix();

                    var transform = decal.LocalSpaceProjection;
                    var result = transform * modelWorld;
                    return result;
                }
            }

            return Matrix34.Identity;
        }

        /// <summary>
        /// The checks go from the type test to the mapping test and each one returns early, so the
        /// later checks can cast without testing the type again.
        /// </summary>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            if (!(dataModel is IDecalDataModel))
                return false;

            if ((dataModel as IDecalDataModel).DetachedDecal)
                return false;

            if ((dataModel as IDecalDataModel).Part == null)
                return false;

            if ((dataModel as IDecalDataModel).DecalCoordinateMapping != TextureCoordinateGenerationEnum.Cylindrical)
                return false;

            return true;
        }

        /// <summary>
        /// Takes the position relative to the control. The control must also be an IInputElement,
        /// or the cast throws.
        /// </summary>
        public override bool OnMouseMove(IDrawControl control, System.Windows.Input.MouseEventArgs eventArgs)
        {
            lastMousePosition = eventArgs.GetPosition((System.Windows.IInputElement)control);
            lastControl = control;
            return base.OnMouseMove(control, eventArgs);
        }

        /// <summary>
        /// Moves the projection origin by the world-space step, converted into mesh space, and
        /// turns the step's length into a change of ShiftT. transform is a local copy, used only to
        /// measure the origin's new distance.
        /// </summary>
        private void mover_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs e)
        {
            foreach (var decal in EdittingData.Select(data => data as IDecalDataModel))
            {
                if (decal != null)
                {
                    var decalWorld = decal.Part.GetMeshWorldMatrix();
                    // With the translation cleared, only the linear part of the mesh matrix is
                    // inverted and applied to the step.
                    decalWorld.d = Float3.Origin;
                    var transform = decal.LocalSpaceProjection;
                    transform.d += decalWorld.Invert().Transform3x3(e.IncrementalChange.d);
                    // When TextureOperations is null, a default instance takes the place of the
                    // clone.
                    TextureOperations decal1 = decal.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();

                    float referenceMagnitude = decal.LocalSpaceProjection.D.Magnitude();
                    float previousMagnitute = transform.D.Magnitude();
                    // Only the clone gets the new ShiftT; the decal's own TextureOperations
                    // changes through ChangeProperty. The sign depends on whether the moved origin
                    // ends farther from the mesh-space origin than before. For example, a
                    // reference length of 2 that grows to 2.3 adds the step length, and a drop to
                    // 1.7 subtracts it.
                    decal1.ShiftT = previousMagnitute > referenceMagnitude ? decal1.ShiftT + (e.IncrementalChange.d).Magnitude() : decal1.ShiftT - (e.IncrementalChange.d).Magnitude();
                    CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.TextureOperations), decal1);

                    // Reprojection runs only when both flags are set. The progress job is disposed
                    // as soon as the projection returns.
                    if (decal.EnableMultiplePartProjection && decal.EnableAutomaticReprojection)
                    {
                        var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                        using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalHelpers.DoMultiplePartDecalProjection(decal, state);
                        }
                    }
                }
            }
            // Changed is set once, after every decal has been handled. The handles get the current
            // worldMatrix, which is only derived again at the next lifecycle hook.
            Changed = true;
            SetPosition();
        }

        /// <summary>
        /// The world-space step is projected onto the normalized B axis of the decal's world
        /// matrix, which gives a signed length. For example, B = (0,2,0) normalizes to (0,1,0), and
        /// a step of (0.1,0.3,0) gives 0.3, so ShiftT grows by 0.3.
        /// </summary>
        private void alongAxisMover_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs e)
        {
            foreach (var decal in EdittingData.Select(data => data as IDecalDataModel))
            {
                if (decal != null)
                {
                    var decalWorld = decal.GetWorldMatrix();
                    var incrementalChange = Float3.Dot(decalWorld.B.Normalize(), e.IncrementalChange.d);
                    TextureOperations decal1 = decal.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();
                    // With FlipT set, the shift moves the opposite way so the texture still
                    // follows the drag direction. Only the clone is written here, and the decal's
                    // own TextureOperations changes through ChangeProperty.
                    decal1.ShiftT = decal1.FlipT ? decal1.ShiftT - incrementalChange : decal1.ShiftT + incrementalChange;
                    CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.TextureOperations), decal1);

                    if (decal.EnableMultiplePartProjection && decal.EnableAutomaticReprojection)
                    {
                        var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                        using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalHelpers.DoMultiplePartDecalProjection(decal, state);
                        }
                    }
                }
            }
            Changed = true;
            SetPosition();
        }

        /// <summary>
        /// xIncrement is read from the X scale of the incremental matrix. The new S tile is the old
        /// one divided by it: TileS 2 with a factor of 1.25 gives 1.6. SetTileAboutCenter takes the
        /// clone, the new tile, the old tile and the old shift, and returns the ShiftS stored with
        /// the new tile. A zero factor or a zero TileT gives an infinite or NaN float, not an
        /// exception.
        /// </summary>
        private void aroundCylinderScalor_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            foreach (var decal in EdittingData.Select(data => data as IDecalDataModel))
            {
                if (decal != null)
                {
                    var xIncrement = eventArgs.IncrementalChange.A.X;
                    var transform = decal.LocalSpaceProjection;
                    // The S:T ratio is taken before any write. The second block uses it to keep
                    // that ratio.
                    var originalAspect = decal.TextureOperations.TileS / decal.TextureOperations.TileT;
                    var newAspect = decal.TextureOperations.TileS / xIncrement;

                    TextureOperations decal1 = decal.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();
                    float offset;
                    float magnitude = decal.TextureOperations.TileS; float originalShift = decal.TextureOperations.ShiftS;
                    var decalManage = CurrentViewContext.Get<IDecalHelpers>();
                    decalManage.SetTileAboutCenter(decal1, newAspect, magnitude, originalShift, out offset);
                    decal1.ShiftS = offset;
                    decal1.TileS = newAspect;
                    CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.TextureOperations), decal1);

                    // The handle frame's X axis is stretched by the same factor, so the handles
                    // follow the drag.
                    worldMatrix.A = worldMatrix.A * xIncrement;
                    // LockDecalAspectRatio decides which button scales both directions. When it is
                    // locked, the left button scales S and T together and the right button scales
                    // S alone. When it is unlocked, the roles swap.
                    if ((decal.LockDecalAspectRatio && CurrentButton == MouseButton.Left) ||
                        (!decal.LockDecalAspectRatio && CurrentButton == MouseButton.Right))
                    {
                        // decal.TextureOperations is read again here, after the first
                        // ChangeProperty. If TileS is now 1.6 and the saved ratio is 2/4 = 0.5,
                        // TileT becomes 3.2, which keeps 1.6:3.2 at 0.5.
                        decal1 = decal.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();
                        magnitude = decal.TextureOperations.TileT; originalShift = decal.TextureOperations.ShiftT;
                        newAspect = decal.TextureOperations.TileS / originalAspect;
                        decalManage.SetTileAboutCenter(decal1, newAspect, magnitude, originalShift, out offset);
                        decal1.ShiftT = offset;
                        decal1.TileT = newAspect;
                        CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.TextureOperations), decal1);
                        worldMatrix.A = worldMatrix.A * xIncrement;
                        worldMatrix.C = worldMatrix.C * xIncrement;
                    }

                    // The handles are moved for each decal before the optional reprojection, and
                    // again after the loop.
                    SetPosition();
                    if (decal.EnableMultiplePartProjection && decal.EnableAutomaticReprojection)
                    {
                        using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalManage.DoMultiplePartDecalProjection(decal, state);
                        }
                    }
                }
            }
            Changed = true;
            SetPosition();
        }

        /// <summary>
        /// Does the same as the around-cylinder scaler but on T, using the Y scale (B.Y). TileT 4
        /// with a factor of 2 becomes 2. In the proportional branch, S follows from the saved T:S
        /// ratio and all three frame axes are scaled.
        /// </summary>
        private void alongAxisScalor_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            foreach (var decal in EdittingData.Select(data => data as IDecalDataModel))
            {
                if (decal != null)
                {
                    var yIncrement = eventArgs.IncrementalChange.B.Y;

                    var transform = decal.LocalSpaceProjection;
                    var originalAspect = decal.TextureOperations.TileT / decal.TextureOperations.TileS;
                    var newAspect = decal.TextureOperations.TileT / yIncrement;

                    TextureOperations decal1 = decal.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();
                    float offset;
                    float magnitude = decal.TextureOperations.TileT; var originalShift = decal.TextureOperations.ShiftT;
                    var decalManage = CurrentViewContext.Get<IDecalHelpers>();
                    decalManage.SetTileAboutCenter(decal1, newAspect, magnitude, originalShift, out offset);
                    decal1.ShiftT = offset;
                    decal1.TileT = newAspect;
                    CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.TextureOperations), decal1);

                    worldMatrix.B = worldMatrix.B * yIncrement;

                    // Uses the same button and lock rule as the around-cylinder scaler: locked
                    // with the left button, or unlocked with the right button, also rescales S.
                    if ((decal.LockDecalAspectRatio && CurrentButton == MouseButton.Left) ||
                        (!decal.LockDecalAspectRatio && CurrentButton == MouseButton.Right))
                    {
                        decal1 = decal.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();
                        magnitude = decal.TextureOperations.TileS; originalShift = decal.TextureOperations.ShiftS;
                        newAspect = decal.TextureOperations.TileT / originalAspect;
                        decalManage.SetTileAboutCenter(decal1, newAspect, magnitude, originalShift, out offset);
                        decal1.ShiftS = offset;
                        decal1.TileS = newAspect;
                        CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.TextureOperations), decal1);
                        worldMatrix.A = worldMatrix.A * yIncrement;
                        worldMatrix.B = worldMatrix.B * yIncrement;
                        worldMatrix.C = worldMatrix.C * yIncrement;
                    }

                    SetPosition();
                    if (decal.EnableMultiplePartProjection && decal.EnableAutomaticReprojection)
                    {
                        using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalManage.DoMultiplePartDecalProjection(decal, state);
                        }
                    }
                }
            }
            Changed = true;
            SetPosition();
        }

        /// <summary>
        /// Uses B.Y as a single factor. Unlike the axial scalers, it always does the second S
        /// update and scales all three frame axes, whatever the button or the lock.
        /// </summary>
        private void uniformScalor_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            foreach (var decal in EdittingData.Select(data => data as IDecalDataModel))
            {
                if (decal != null)
                {
                    var yIncrement = eventArgs.IncrementalChange.B.Y;
                    var transform = decal.LocalSpaceProjection;
                    var originalAspect = decal.TextureOperations.TileT / decal.TextureOperations.TileS;
                    var newAspect = decal.TextureOperations.TileT / yIncrement;

                    TextureOperations decal1 = decal.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();
                    float offset;
                    var magnitude = decal.TextureOperations.TileT; var originalShift = decal.TextureOperations.ShiftT;
                    var decalManage = CurrentViewContext.Get<IDecalHelpers>();
                    decalManage.SetTileAboutCenter(decal1, newAspect, magnitude, originalShift, out offset);
                    decal1.ShiftT = offset;
                    decal1.TileT = newAspect;
                    CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.TextureOperations), decal1);

                    worldMatrix.B = worldMatrix.B * yIncrement;

                    // The ratio restores S from the saved T:S ratio and the TileT that the decal
                    // holds after the first write.
                    decal1 = decal.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();
                    magnitude = decal.TextureOperations.TileS; originalShift = decal.TextureOperations.ShiftS;
                    newAspect = decal.TextureOperations.TileT / originalAspect;
                    decalManage.SetTileAboutCenter(decal1, newAspect, magnitude, originalShift, out offset);
                    decal1.ShiftS = offset;
                    decal1.TileS = newAspect;
                    CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.TextureOperations), decal1);
                    worldMatrix.A = worldMatrix.A * yIncrement;
                    worldMatrix.B = worldMatrix.B * yIncrement;
                    worldMatrix.C = worldMatrix.C * yIncrement;

                    SetPosition();
                    if (decal.EnableMultiplePartProjection && decal.EnableAutomaticReprojection)
                    {
                        using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalManage.DoMultiplePartDecalProjection(decal, state);
                        }
                    }
                }
            }
            Changed = true;
            SetPosition();
        }

        /// <summary>
        /// Rotates the decal's projection axes in world space. Each axis is moved into world space
        /// by the mesh matrix, rotated by the incremental change, and brought back with the
        /// inverted mesh matrix. Decals without a part are skipped here.
        /// </summary>
        private void aroundCylinderRotator_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            foreach (var decal in EdittingData.Select(data => data as IDecalDataModel))
            {
                if (decal != null && decal.Part != null)
                {
                    var meshMatrix = decal.Part.GetMeshWorldMatrix();
                    var meshMatrixInvert = meshMatrix.Invert();

                    var decalWorld = decal.LocalSpaceProjection;
                    // Only a and c are rotated. b and the origin d keep their values.
                    decalWorld.a = meshMatrixInvert.Transform3x3(eventArgs.IncrementalChange.Transform3x3(meshMatrix.Transform3x3(decalWorld.a)));
                    decalWorld.c = meshMatrixInvert.Transform3x3(eventArgs.IncrementalChange.Transform3x3(meshMatrix.Transform3x3(decalWorld.c)));

                    // Unlike the other handlers, this one writes LocalSpaceProjection and leaves
                    // TextureOperations as it is.
                    CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.LocalSpaceProjection), decalWorld);

                    if (decal.EnableMultiplePartProjection && decal.EnableAutomaticReprojection)
                    {
                        var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                        using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalHelpers.DoMultiplePartDecalProjection(decal, state);
                        }
                    }
                }
            }
            Changed = true;
            // The frame is derived again from the updated projection, so the handles turn with the
            // decal and do not keep the old worldMatrix.
            DeriveAndSetPosition();
        }

        #region CustomDrawing
        /// <summary>
        /// The base drawing always runs. The cylinder is added only in the overlay pass, and only
        /// for a single decal that the manipulator accepts.
        /// </summary>
        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            base.OnDraw(pass, deviceAdapterContext);

            if (pass.DrawingPassType != DrawingPassTypes.Overlay)
                return;

            if (CurrentAnimationSelection.Count() == 1)
            {
                var dataModel = CurrentAnimationSelection.FirstOrDefault();

                if (CanManipulatorEdit(dataModel))
                {
                    var decal = (IDecalDataModel)dataModel;

                    if (decal == null)
                    {
                        return;
                    }

                    var decalWorld = decal.GetMeshWorldMatrix();

                    // The -0.5 Y shift comes before the scale, so after scaling it is half of
                    // ProjectionMappingHeight + 0.001. For example, a height of 2 gives a Y factor
                    // of 2.001 and a shift of about -1.0005. The radius factor 0.501 and the extra
                    // 0.001 make the outline slightly larger than the scaled unit size.
                    var Txform = Matrix34.Translation(0.0f, -0.5f, 0.0f) * Matrix34.Scale(new Float3(0.501f, decal.ProjectionMappingHeight + 0.001f, 0.501f)) * decalWorld;

                    // The line cylinder uses the outline material, and a solid cylinder with the
                    // faded material follows at the same transform. Both are visible in every mode
                    // and sorted in the decal transparency sublist.
                    pass.DrawList.AddDrawable(manipulatorDrawingToolkit.OutlineMaterial,
                            manipulatorDrawingToolkit.UnitLineCylinder,
                            Txform,
                            null,
                            null,
                            false,
                            System.Guid.Empty,
                            System.Guid.Empty,
                            new DrawState()
                            {
                                VisibilityMode = Visibility.All
                            },
                            DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Decals));

                    pass.DrawList.AddDrawable(manipulatorDrawingToolkit.FadedOutlineMaterial,
                            manipulatorDrawingToolkit.UnitCylinder,
                            Txform,
                            null,
                            null,
                            false,
                            System.Guid.Empty,
                            System.Guid.Empty,
                            new DrawState()
                            {
                                VisibilityMode = Visibility.All
                            },
                            DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Decals));
                }
            }
        }
        #endregion
    }
}
