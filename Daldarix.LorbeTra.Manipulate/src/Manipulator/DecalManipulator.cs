/*
 * Edits ortho-projected decals that sit on a part, using seven handles: a uniform scaler, a planar
 * mover and a full-arc rotator at the decal center, plus axial scalers and movers along the
 * decal's X (tangent) and Z (binormal) axes. The handle pose lives in the worldMatrix field. It is
 * derived from the single selected decal as its local projection times the parent part's mesh
 * world matrix, and SetPosition pushes it to every handle. Each handle's position-changed handler
 * rewrites LocalSpaceProjection on every editing decal through CurrentUiChanger, adjusts or
 * re-derives the pose, may re-project across several parts, and sets Changed. Key states reduce
 * the visible handles to a move, rotate or scale subset, with X and Z sub-states for one axis, and
 * ResetHandles restores the full set. The planar mover does not offset the matrix; it re-picks the
 * decal placement at a screen point built from mouse movement.
 */
using System;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Presentation.BasicControls.Helpers;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    public class DecalManipulator : ObjectManipulator
    {
        /// <summary>
        /// Scales the decal's A and C basis columns by one shared factor, taken from the Z
        /// component of the handle's incremental C column.
        /// </summary>
        private readonly UniformScaleManipulatorHandle uniformScalor;
        /// <summary>
        /// Planar mover whose changes are not applied as matrix offsets; its handler re-picks the
        /// decal projection under a screen point.
        /// </summary>
        private readonly PlanarMoveManipulatorHandle centerMover;
        /// <summary>
        /// Rotates the A and C basis columns about the decal center; set to a full arc in the
        /// constructor.
        /// </summary>
        private readonly PlanarRotationManipulatorHandle centerRotator;

        /// <summary>
        /// Scales along X, which is the A column of the decal matrix.
        /// </summary>
        private readonly AxialScaleManipulatorHandle tangentScalor;
        /// <summary>
        /// Scales along Z, which is the C column of the decal matrix.
        /// </summary>
        private readonly AxialScaleManipulatorHandle binormalScalor;

        /// <summary>
        /// Both axial movers are routed to tangentMover_ManipulatorPositionChanged, which reads
        /// only the translation column D of the change, so one handler serves both axes.
        /// </summary>
        private readonly AxialMoveManipulatorHandle tangentMover;
        private readonly AxialMoveManipulatorHandle binormalMover;


        protected IManipulatorDrawingToolkit ManipulatorDrawingToolkit { get; }

        /// <summary>
        /// World-space handle pose shared by all handles through SetPosition. DeriveAndSetPosition
        /// rebuilds it from the data; the scale and move handlers then update it in place between
        /// rebuilds.
        /// </summary>
        private Matrix34 worldMatrix = Matrix34.Identity;

        /// <summary>
        /// Updated on every mouse move. The center mover handler reads it as the current pointer
        /// position in lastControl coordinates.
        /// </summary>
        private Point lastMousePosition;
        /// <summary>
        /// Holds null until the first mouse move, and the center mover path dereferences it.
        /// </summary>
        private IDrawControl lastControl;
        /// <summary>
        /// Anchor for center moves: set on mouse down and moved forward on each center-move change,
        /// so the difference from lastMousePosition is the movement since the previous change.
        /// </summary>
        private Point _pickedPoint;
        private readonly IProgressManager progressManager;

        /// <summary>
        /// Fetches the handles from the context and sets only the rotator's full arc here; axes,
        /// flags, event wiring and registration wait for InitializeHandles.
        /// </summary>
        public DecalManipulator(IHierarchicalContext context, IProgressManager progressManager, IManipulatorDrawingToolkit manipulatorDrawingToolkit, IManipulateMode manipulateMode)
            : base(context, manipulateMode)
        {
            this.progressManager = progressManager;
            this.ManipulatorDrawingToolkit = manipulatorDrawingToolkit;
            uniformScalor = Context.Get<UniformScaleManipulatorHandle>();
            centerMover = Context.Get<PlanarMoveManipulatorHandle>();
            centerRotator = Context.Get<PlanarRotationManipulatorHandle>();
            centerRotator.SetFullArc();
            tangentScalor = Context.Get<AxialScaleManipulatorHandle>();
            binormalScalor = Context.Get<AxialScaleManipulatorHandle>();
            tangentMover = Context.Get<AxialMoveManipulatorHandle>();
            binormalMover = Context.Get<AxialMoveManipulatorHandle>();
        }

        /// <summary>
        /// The X and Z axes and the Y plane normal match the decal frame the handlers edit: A and C
        /// are the in-plane basis and B is the projection direction drawn in OnDraw. Events are
        /// wired before the handles are registered, and base.InitializeHandles runs last.
        /// </summary>
        public override void InitializeHandles()
        {
            uniformScalor.UseAbsoluteAxis = false;
            uniformScalor.FollowManipulationPositionMode = false;
            uniformScalor.ManipulatorPositionChanged += uniformScalor_ManipulatorPositionChanged;

            centerMover.PlaneNormal = Float3.YAxis;
            centerMover.FollowManipulationPositionMode = false;
            centerMover.UseAbsoluteAxis = false;
            centerMover.ManipulatorPositionChanged += centerMover_ManipulatorPositionChanged;

            centerRotator.RotateByAbsoluteAxis = true;
            centerRotator.UseAbsoluteAxis = false;
            centerRotator.FollowManipulationPositionMode = false;
            centerRotator.ManipulatorPositionChanged += centerRotator_ManipulatorPositionChanged;

            tangentScalor.Axis = Float3.XAxis;
            tangentScalor.UseAbsoluteAxis = false;
            tangentScalor.FollowManipulationPositionMode = false;
            tangentScalor.ManipulatorPositionChanged += tangentScalor_ManipulatorPositionChanged;
            tangentScalor.HideLine();

            binormalScalor.Axis = Float3.ZAxis;
            binormalScalor.UseAbsoluteAxis = false;
            binormalScalor.FollowManipulationPositionMode = false;
            binormalScalor.ManipulatorPositionChanged += binormalScalor_ManipulatorPositionChanged;
            binormalScalor.HideLine();

            tangentMover.Axis = Float3.XAxis;
            tangentMover.UseAbsoluteAxis = false;
            tangentMover.FollowManipulationPositionMode = false;
            tangentMover.ManipulatorPositionChanged += tangentMover_ManipulatorPositionChanged;

            binormalMover.Axis = Float3.ZAxis;
            binormalMover.UseAbsoluteAxis = false;
            binormalMover.FollowManipulationPositionMode = false;
            // Subscribes the shared translation handler, not a binormal-specific one.
            binormalMover.ManipulatorPositionChanged += tangentMover_ManipulatorPositionChanged;

            AddManipulatorHandle(uniformScalor);
            AddManipulatorHandle(centerMover);
            AddManipulatorHandle(centerRotator);
            AddManipulatorHandle(tangentScalor);
            AddManipulatorHandle(binormalScalor);
            AddManipulatorHandle(tangentMover);
            AddManipulatorHandle(binormalMover);

            base.InitializeHandles();
        }

        /// <summary>
        /// Mirrors the subscriptions made in InitializeHandles, including the shared handler on
        /// binormalMover.
        /// </summary>
        public override void DeinitializeHandles()
        {
            uniformScalor.ManipulatorPositionChanged -= uniformScalor_ManipulatorPositionChanged;
            centerMover.ManipulatorPositionChanged -= centerMover_ManipulatorPositionChanged;
            centerRotator.ManipulatorPositionChanged -= centerRotator_ManipulatorPositionChanged;

            tangentScalor.ManipulatorPositionChanged -= tangentScalor_ManipulatorPositionChanged;
            binormalScalor.ManipulatorPositionChanged -= binormalScalor_ManipulatorPositionChanged;

            tangentMover.ManipulatorPositionChanged -= tangentMover_ManipulatorPositionChanged;
            binormalMover.ManipulatorPositionChanged -= tangentMover_ManipulatorPositionChanged;
        }

        /// <summary>
        /// Each lifecycle hook calls base first and then rebuilds the pose from the data, which
        /// discards any drift the incremental handler updates left in worldMatrix.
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
        /// <summary>
        /// After commit or cancel the data may differ from the pose built during the drag, so the
        /// pose is derived again.
        /// </summary>
        public override void OnCommitEdit()
        {
            base.OnCommitEdit();
            DeriveAndSetPosition();
        }

        public override void OnCancelEdit()
        {
            base.OnCancelEdit();
            DeriveAndSetPosition();
        }

        /// <summary>
        /// Left empty, so no handle is picked automatically for this manipulator.
        /// </summary>
        public override void AutoPickHandle(IDrawControl drawControl)
        {
        }

        /// <summary>
        /// Every mode's OnEnter follows the same order: clear handles, add the mode's subset,
        /// select one handle, call OnPicked on the draw control, then OnBeginEdit, which re-derives
        /// the pose. Every OnExit is ResetHandles.
        /// </summary>
        protected override void InitializeKeyStates()
        {
            // None
            CurrentKeyState = null;

            // Movement
            MoveKeyState = new KeyState()
            {
                Key = Key.None,
                OnEnter = delegate (IDrawControl drawControl)
                {
                    Handles.Clear();
                    AddManipulatorHandle(tangentMover);
                    AddManipulatorHandle(binormalMover);
                    AddManipulatorHandle(centerMover);
                    // The planar center mover is the default grab in move mode; the axial movers
                    // stay visible next to it.
                    selectedHandle = centerMover;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);

                    OnBeginEdit();
                },
                OnExit = ResetHandles
            };

            // X and Z sub-states narrow movement to the tangent or binormal mover alone.
            KeyState keyStateForMovementTangent = new KeyState() { Key = Key.X };
            KeyState keyStateForMovementBinormal = new KeyState() { Key = Key.Z };

            keyStateForMovementTangent.OnEnter = delegate (IDrawControl drawControl)
            {
                Handles.Clear();
                AddManipulatorHandle(tangentMover);
                selectedHandle = tangentMover;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            keyStateForMovementTangent.OnExit = ResetHandles;
            // Ties the X sub-state to MoveKeyState and to its Z sibling.
            KeyState.AttachKeyState(keyStateForMovementTangent, MoveKeyState, keyStateForMovementBinormal);

            keyStateForMovementBinormal.OnEnter = delegate (IDrawControl drawControl)
            {
                Handles.Clear();
                AddManipulatorHandle(binormalMover);
                selectedHandle = binormalMover;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            keyStateForMovementBinormal.OnExit = ResetHandles;
            // Ties the Z sub-state to MoveKeyState and to its X sibling.
            KeyState.AttachKeyState(keyStateForMovementBinormal, MoveKeyState, keyStateForMovementTangent);

            // Rotation
            RotationKeyState = new KeyState()
            {
                Key = Key.None,
                OnEnter = delegate (IDrawControl drawControl)
                {
                    // Rotation mode shows only the center rotator.
                    Handles.Clear();
                    AddManipulatorHandle(centerRotator);
                    selectedHandle = centerRotator;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);

                    OnBeginEdit();
                },
                OnExit = ResetHandles
            };

            // Scaling
            ScaleKeyState = new KeyState()
            {
                Key = Key.None,
                OnEnter = delegate (IDrawControl drawControl)
                {
                    Handles.Clear();
                    AddManipulatorHandle(tangentScalor);
                    AddManipulatorHandle(binormalScalor);
                    AddManipulatorHandle(uniformScalor);
                    // Uniform scaling is the default grab in scale mode; the axial scalers stay
                    // visible next to it.
                    selectedHandle = uniformScalor;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);

                    OnBeginEdit();
                },
                OnExit = ResetHandles
            };

            KeyState keyStateForScalingTangent = new KeyState() { Key = Key.X };
            KeyState keyStateForScalingBinormal = new KeyState() { Key = Key.Z };

            keyStateForScalingTangent.OnEnter = delegate (IDrawControl drawControl)
            {
                Handles.Clear();
                AddManipulatorHandle(tangentScalor);
                selectedHandle = tangentScalor;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            keyStateForScalingTangent.OnExit = ResetHandles;
            // Ties the X scaling sub-state to ScaleKeyState and to its Z sibling.
            KeyState.AttachKeyState(keyStateForScalingTangent, ScaleKeyState, keyStateForScalingBinormal);

            keyStateForScalingBinormal.OnEnter = delegate (IDrawControl drawControl)
            {
                Handles.Clear();
                AddManipulatorHandle(binormalScalor);
                selectedHandle = binormalScalor;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            keyStateForScalingBinormal.OnExit = ResetHandles;
            // Ties the Z scaling sub-state to ScaleKeyState and to its X sibling.
            KeyState.AttachKeyState(keyStateForScalingBinormal, ScaleKeyState, keyStateForScalingTangent);
        }

        /// <summary>
        /// Restores all seven handles in the same order InitializeHandles adds them, and clears any
        /// selection so the next key state starts with nothing selected.
        /// </summary>
        protected override void ResetHandles()
        {
            Handles.Clear();
            AddManipulatorHandle(uniformScalor);
            AddManipulatorHandle(centerMover);
            AddManipulatorHandle(centerRotator);
            AddManipulatorHandle(tangentScalor);
            AddManipulatorHandle(binormalScalor);
            AddManipulatorHandle(tangentMover);
            AddManipulatorHandle(binormalMover);

            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
                selectedHandle = null;
            }
        }

        /// <summary>
        /// Only records the anchor for center-move deltas; returning false leaves the event for
        /// other processing.
        /// </summary>
        public override bool OnMouseDown(IDrawControl drawControl, MouseButtonEventArgs eventArgs)
        {
            _pickedPoint = eventArgs.GetPosition(drawControl);
            return false;
        }

        /// <summary>
        /// Orthonormalizing removes the decal's scale from the basis, so the handles take the
        /// decal's orientation and center at unit size.
        /// </summary>
        private void DeriveAndSetPosition()
        {
            worldMatrix = DetermineInitialMatrix();
            worldMatrix.Orthonormalize();
            SetPosition();
        }

        /// <summary>
        /// Six handles take the pose as it is. The planar mover gets a normalized copy, so it keeps
        /// unit basis lengths after the scale handlers multiply A and C in worldMatrix.
        /// </summary>
        private void SetPosition()
        {
            uniformScalor.Position = worldMatrix;
            centerRotator.Position = worldMatrix;
            tangentScalor.Position = worldMatrix;
            binormalScalor.Position = worldMatrix;
            tangentMover.Position = worldMatrix;
            binormalMover.Position = worldMatrix;

            Matrix34 forwardsNormalizedMtx = worldMatrix;
            forwardsNormalizedMtx.Normalize();
            centerMover.Position = forwardsNormalizedMtx;
        }

        public override void InitializeEditingData(IBaseDataModel dataModel)
        {
            AddEditingData(dataModel);
        }

        /// <summary>
        /// Returns Identity when there is no view context, when the selection does not hold exactly
        /// one item, when that item fails CanManipulatorEdit, or when it has no part. Example with
        /// pure translations: local D (1,2,3) times a parent moved by (10,0,0) gives D (11,2,3).
        /// </summary>
        public Matrix34 DetermineInitialMatrix()
        {
            if (CurrentViewContext == null)
                return Matrix34.Identity;
            if (CurrentAnimationSelection.Count() == 1)
            {
                IBaseDataModel selectedDataModel = CurrentAnimationSelection.FirstOrDefault();
                if (CanManipulatorEdit(selectedDataModel))
                {
                    IDecalDataModel decal = (IDecalDataModel)selectedDataModel;
                    IPartInstanceDataModel parent = decal.Part;
                    if (parent == null) return Matrix34.Identity;

                    Matrix34 worldSpaceForParent = parent.GetMeshWorldMatrix();
                    Matrix34 localSpaceMatrixForDecal = decal.LocalSpaceProjection;

                    Matrix34 change = localSpaceMatrixForDecal * worldSpaceForParent;
                    return change;
                }
            }
            return Matrix34.Identity;
        }

        /// <summary>
        /// A null or non-decal input fails the is check. Decals that are detached, have no part, or
        /// use any mapping other than Ortho are also rejected.
        /// </summary>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            if (!(dataModel is IDecalDataModel) ||
                (dataModel as IDecalDataModel).DetachedDecal ||
                (dataModel as IDecalDataModel).Part == null ||
                (dataModel as IDecalDataModel).DecalCoordinateMapping != TextureCoordinateGenerationEnum.Ortho)
                return false;
            return true;
        }

        /// <summary>
        /// Records the pointer and control before deferring to base, so a change event raised
        /// during the move sees the current position.
        /// </summary>
        public override bool OnMouseMove(IDrawControl control, MouseEventArgs eventArgs)
        {
            lastMousePosition = eventArgs.GetPosition(control);
            lastControl = control;

            return base.OnMouseMove(control, eventArgs);
        }

        /// <summary>
        /// Per decal, the factor Z scales A and C in both the local projection and worldMatrix,
        /// leaving the projection direction B and the center D untouched. Example: Z = 1.1 turns an
        /// A of length 2 into 2.2.
        /// </summary>
        private void uniformScalor_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            foreach (IDecalDataModel data in EdittingData.Select(d => d as IDecalDataModel))
            {
                if (data != null)
                {
                    // space transform
                    Float3 change = eventArgs.IncrementalChange.C;
                    float Z = change.Z;

                    Matrix34 originalLocalSpace = data.LocalSpaceProjection;

                    originalLocalSpace.C *= Z;
                    originalLocalSpace.A *= Z;

                    // Writes the whole matrix by property name through CurrentUiChanger rather
                    // than assigning it on the decal.
                    CurrentUiChanger.ChangeProperty(data, "LocalSpaceProjection", originalLocalSpace);

                    worldMatrix.A *= Z;
                    worldMatrix.C *= Z;

                    // SetPosition runs after each decal and once more after the loop, so the
                    // handles follow the updated pose.
                    SetPosition();
                    // only re-project mold for mulitple (lockfit) parts.
                    if (data.EnableMultiplePartProjection && data.EnableAutomaticReprojection && data.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
                    {
                        var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                        using (var progressState = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalHelpers.DoMultiplePartDecalProjection(data, progressState);
                        }
                    }
                }
            }            

            Changed = true;
            SetPosition();
        }

        /// <summary>
        /// The incremental translation is in world space, while D is stored relative to the part.
        /// The handler zeroes the part matrix's translation, inverts it and applies only its 3x3
        /// part. Example: a part scaled uniformly by 2 turns a world delta (4,0,0) into a local
        /// (2,0,0).
        /// </summary>
        private void tangentMover_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs e)
        {
            foreach (IDecalDataModel data in EdittingData.Select(d => d as IDecalDataModel))
            {
                if (data != null)
                {
                    Matrix34 inverseMeshWorldMatrix = data.Part.GetMeshWorldMatrix();
                    inverseMeshWorldMatrix.D = Float3.Origin;

                    Matrix34 originalLocalSpace = data.LocalSpaceProjection;
                    originalLocalSpace.D += inverseMeshWorldMatrix.Invert().Transform3x3(e.IncrementalChange.D);

                    CurrentUiChanger.ChangeProperty(data, "LocalSpaceProjection", originalLocalSpace);

                    // Applies the same world delta to the pose without a re-derive, so the handles
                    // track the drag directly.
                    worldMatrix.D += e.IncrementalChange.D;
                    SetPosition();

                    // only re-project mold for mulitple (lockfit) parts.
                    if (data.EnableMultiplePartProjection && data.EnableAutomaticReprojection && data.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
                    {
                        var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                        using (var progressState = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalHelpers.DoMultiplePartDecalProjection(data, progressState);
                        }
                    }
                }
            }

            Changed = true;
            SetPosition();
        }

        /// <summary>
        /// Scales C by Z. A is scaled too when the aspect ratio is locked and the left button
        /// drags, or unlocked and the right button drags, so the right button inverts the lock.
        /// Example: locked, left drag, Z = 0.5 halves both; locked, right drag halves only C.
        /// </summary>
        private void binormalScalor_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            foreach (IDecalDataModel data in EdittingData.Select(d => d as IDecalDataModel))
            {
                if (data != null)
                {
                    Float3 change = eventArgs.IncrementalChange.C;
                    float Z = change.Z;

                    Matrix34 originalLocalSpace = data.LocalSpaceProjection;
                    originalLocalSpace.C *= Z;

                    worldMatrix.C *= Z;
                    // worldMatrix takes the same factors as the local projection, keeping the
                    // displayed pose in step without a re-derive.
                    if ((data.LockDecalAspectRatio && CurrentButton == MouseButton.Left) || (!data.LockDecalAspectRatio && CurrentButton == MouseButton.Right))
                    {
                        originalLocalSpace.A *= Z;
                        worldMatrix.A *= Z;
                    }

                    CurrentUiChanger.ChangeProperty(data, "LocalSpaceProjection", originalLocalSpace);

                    SetPosition();

                    // only re-project mold for mulitple (lockfit) parts.
                    if (data.EnableMultiplePartProjection && data.EnableAutomaticReprojection && data.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
                    {
                        var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                        using (var progressState = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalHelpers.DoMultiplePartDecalProjection(data, progressState);
                        }
                    }
                }
            }
            Changed = true;
            SetPosition();
        }

        /// <summary>
        /// Mirrors the binormal scaler with the roles swapped: the factor comes from the X
        /// component of the incremental A column, A is always scaled, and C follows under the same
        /// lock-and-button rule.
        /// </summary>
        private void tangentScalor_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {

            foreach (IDecalDataModel data in EdittingData.Select(d => d as IDecalDataModel))
            {
                if (data != null)
                {
                    float X = eventArgs.IncrementalChange.A.X;

                    Matrix34 originalLocalSpace = data.LocalSpaceProjection;
                    originalLocalSpace.A *= X;

                    worldMatrix.A *= X;
                    if ((data.LockDecalAspectRatio && CurrentButton == MouseButton.Left) || (!data.LockDecalAspectRatio && CurrentButton == MouseButton.Right))
                    {
                        originalLocalSpace.C *= X;
                        worldMatrix.C *= X;
                    }

                    CurrentUiChanger.ChangeProperty(data, "LocalSpaceProjection", originalLocalSpace);

                    SetPosition();
                    // only re-project mold for mulitple (lockfit) parts.
                    if (data.EnableMultiplePartProjection && data.EnableAutomaticReprojection && data.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
                    {
                        var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                        using (var progressState = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalHelpers.DoMultiplePartDecalProjection(data, progressState);
                        }
                    }
                }
            }            

            Changed = true;
            SetPosition();
        }

        /// <summary>
        /// Rotates in world space: A and C are taken to world through the part's 3x3, turned by the
        /// incremental change, and brought back through the inverse part matrix. D and B keep their
        /// stored values.
        /// </summary>
        private void centerRotator_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            foreach (IDecalDataModel data in EdittingData.Select(d => d as IDecalDataModel))
            {
                if (data != null && data.Part != null)
                {
                    Matrix34 worldSpaceForParent = data.Part.GetMeshWorldMatrix();
                    Matrix34 inverseOfWorldSpaceForParent = worldSpaceForParent.Invert();
                    Matrix34 originalLocalSpace = data.LocalSpaceProjection;

                    Float3 newABasis = eventArgs.IncrementalChange.Transform3x3(worldSpaceForParent.Transform3x3(originalLocalSpace.A));
                    Float3 newCBasis = eventArgs.IncrementalChange.Transform3x3(worldSpaceForParent.Transform3x3(originalLocalSpace.C));

                    originalLocalSpace.A = inverseOfWorldSpaceForParent.Transform3x3(newABasis);
                    originalLocalSpace.C = inverseOfWorldSpaceForParent.Transform3x3(newCBasis);

                    CurrentUiChanger.ChangeProperty(data, "LocalSpaceProjection", originalLocalSpace);

                    // only re-project mold for mulitple (lockfit) parts.
                    if (data.EnableMultiplePartProjection && data.EnableAutomaticReprojection && data.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
                    {
                        var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                        using (var progressState = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                        {
                            decalHelpers.DoMultiplePartDecalProjection(data, progressState);
                        }
                    }
                }
            }

            Changed = true;
            // Uses a full re-derive instead of SetPosition because worldMatrix is not rotated
            // incrementally here.
            DeriveAndSetPosition();
        }

        private void centerMover_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            // The plane mover keeps its position during the move, so the decal is
            //  re-picked at the screen point of its projected position plus the
            //  relative mouse movement since the last change.
            Point targetPoint = lastMousePosition;
            // Computed before the anchor moves forward; afterwards the two points are equal until
            // the next mouse move.
            Vector relativeMouseMovement = lastMousePosition - _pickedPoint;
            _pickedPoint = lastMousePosition;

            // Only the first editing decal supplies the screen anchor, but RecenterOnMousePoint
            // re-picks every editing decal at the resulting point.
            IDecalDataModel first = EdittingData.FirstOrDefault() as IDecalDataModel;

            if (first != null)
            {
                // Compute the control position of the projected x,y,z position of the decal.
                Matrix34 worldMatrix = first.GetWorldMatrix();
                Daldarix.Common.Base.GeometryMath.Frustum cameraFrustum = CameraHelpers.GenerateFrustum(CurrentAnimationCurrents.CurrentCamera, lastControl.PixelBounds.Size);
                Float3 worldPosition = cameraFrustum.Project(worldMatrix.D);
                // Maps projected coordinates to pixels. For an 800x600 control, (0,0) becomes
                // (400,300) and (-1,1) becomes (0,0).
                Point position = new Point(
                    +((worldPosition.X + 1) * (lastControl.PixelWidth) / 2), // Left is (-1), Right is (+1)
                    -((worldPosition.Y - 1) * (lastControl.PixelHeight) / 2) // Top is (+1), Bottom is (-1)
                    );
                System.Windows.Media.Visual visual = lastControl as System.Windows.Media.Visual;
                // Converts to device pixels only when the control is a Visual that can transform.
                if (visual != null && visual.CanTransform())
                {
                    position = visual.TransformToDeviceDPI(position);
                }

                // If there is no decal in EditingData, targetPoint stays the raw last mouse
                // position.
                targetPoint = position + relativeMouseMovement;
            }

            // DoPickingToComputeNewDecalProjection receives screen coordinates, converted from the
            // control's coordinates here.
            RecenterOnMousePoint(lastControl.PointToScreen(targetPoint));
        }


        /// <summary>
        /// Re-picks each decal's projection at the screen point. recomputeWorldMatrix reflects only
        /// the last decal processed, and Changed is set even when nothing was picked.
        /// </summary>
        private void RecenterOnMousePoint(Point targetPoint)
        {
            bool recomputeWorldMatrix = false;
            foreach (IDecalDataModel decalToPick in EdittingData.Select(data => data as IDecalDataModel).ToList())
            {
                if (decalToPick != null)
                {
                    IDecalHelpers decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                    bool found;
                    using (var projectProgress = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                    {
                        found = decalHelpers.DoPickingToComputeNewDecalProjection(lastControl, targetPoint, decalToPick, true, projectProgress, false);
                        recomputeWorldMatrix = (decalToPick.Part != null);
                    }
                }
            }
            Changed = true;

            if (recomputeWorldMatrix)
            {
                // Unlike the scale and move handlers, the pose is rebuilt from the data, because
                // the picking result is not known as a delta.
                DeriveAndSetPosition();
            }

        }

        /// <summary>
        /// In the world pass, with exactly one editable decal selected, draws its projection
        /// volume: the mesh world matrix with B stretched to MaximumProjectionDepth, drawn as an
        /// outline box and a faded solid box in the last transparency sub-list.
        /// </summary>
        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            base.OnDraw(pass, deviceAdapterContext);
            if (pass.DrawingPassType == DrawingPassTypes.World)
            {
                if (CurrentAnimationSelection.Count() == 1)
                {
                    IBaseDataModel selectedDataModel = CurrentAnimationSelection.FirstOrDefault();
                    if (CanManipulatorEdit(selectedDataModel))
                    {
                        IDecalDataModel decal = (IDecalDataModel)selectedDataModel;
                        if (decal == null) return;



                        Matrix34 xf = decal.GetMeshWorldMatrix();

                        // Stretching only B lengthens the unit box along the projection direction;
                        // A and C keep the decal's footprint.
                        Float3 scaledNormal = Float3.Scale(xf.B, decal.MaximumProjectionDepth);
                        xf.B = scaledNormal;

                        pass.DrawList.AddDrawable(ManipulatorDrawingToolkit.OutlineMaterial, ManipulatorDrawingToolkit.UnitLineBox, xf, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Last));
                        pass.DrawList.AddDrawable(ManipulatorDrawingToolkit.FadedOutlineMaterial, ManipulatorDrawingToolkit.UnitBox, xf, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Last));

                    }
                }
            }
        }
    }
}
