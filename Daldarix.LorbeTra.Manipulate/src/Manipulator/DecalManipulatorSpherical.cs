/*
 * Drives a manipulator for one sphere-mapped decal. Five handles from the context all sit at the
 * decal's world-space projection. Their change events rewrite either the decal's
 * LocalSpaceProjection (rotators) or its TextureOperations tiling (scalors) through the UI
 * changer, then re-project it when its flags ask for that. The handle matrix is rebuilt from the
 * model on activate, begin, commit and cancel, and after each rotation. Key states show one
 * rotator or the three scalors, and leaving any of them restores all five. InitializeHandles must
 * run first, since it sets the axes and adds the event subscriptions that DeinitializeHandles
 * removes.
 */
using System.Linq;
using System.Windows.Input;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// Edits a decal whose coordinate mapping is a sphere projection on a part. The two rotators
    /// turn the projection about its own Y (longitude) and X (latitude) axes; the scalors change
    /// the texture's tiling across longitude (S) and latitude (T), the uniform scalor both. The
    /// decal is re-projected across parts when it has both multiple-part projection and automatic
    /// reprojection enabled.
    /// </summary>
    public class DecalManipulatorSpherical : ObjectManipulator
    {
        private readonly UniformScaleManipulatorHandle uniformScalor;
        private readonly PlanarRotationManipulatorHandle longitudeRotator;
        private readonly PlanarRotationManipulatorHandle latitudeRotator;
        private readonly AxialScaleManipulatorHandle longitudeScalor;
        private readonly AxialScaleManipulatorHandle latitudeScalor;
        private readonly IProgressManager progressManager;
        private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;
        /// <summary>
        /// World-space placement shared by all five handles; rebuilt by DeriveAndSetPosition and
        /// re-applied unchanged by SetPosition.
        /// </summary>
        private Matrix34 worldMatrix = Matrix34.Identity;

        public DecalManipulatorSpherical(IHierarchicalContext context,
            IProgressManager progressManager, IManipulatorDrawingToolkit manipulatorDrawingToolkit,
            IManipulateMode manipulateMode)
            : base(context, manipulateMode)
        {
            this.progressManager = progressManager;
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
            // Each handle comes from its own Get call; the two rotators and the two scalors get
            // different axes in InitializeHandles.
            uniformScalor = Context.Get<UniformScaleManipulatorHandle>();
            longitudeRotator = Context.Get<PlanarRotationManipulatorHandle>();
            // Only the longitude rotator is switched to a full arc.
            longitudeRotator.SetFullArc();
            latitudeRotator = Context.Get<PlanarRotationManipulatorHandle>();
            longitudeScalor = Context.Get<AxialScaleManipulatorHandle>();
            latitudeScalor = Context.Get<AxialScaleManipulatorHandle>();
        }

        #region ManipulatorOverloads

        public override void InitializeHandles()
        {
            // No handle uses an absolute axis or follows the manipulation position mode, so each
            // stays in the frame that SetPosition gives it.
            uniformScalor.UseAbsoluteAxis = false;
            uniformScalor.FollowManipulationPositionMode = false;
            uniformScalor.ManipulatorPositionChanged += uniformScalor_ManipulatorPositionChanged;
            longitudeRotator.RelativeRotationalAxis = Float3.YAxis;
            longitudeRotator.UseAbsoluteAxis = false;
            longitudeRotator.FollowManipulationPositionMode = false;
            longitudeRotator.ManipulatorPositionChanged += rotator_ManipulatorPositionChanged;
            latitudeRotator.RelativeRotationalAxis = Float3.XAxis;
            latitudeRotator.UseAbsoluteAxis = false;
            latitudeRotator.FollowManipulationPositionMode = false;
            latitudeRotator.ManipulatorPositionChanged += rotator_ManipulatorPositionChanged;
            // The longitude scalor drags along X and its handler reads IncrementalChange.A.X; the
            // latitude scalor drags along Y and its handler reads B.Y.
            longitudeScalor.Axis = Float3.XAxis;
            longitudeScalor.UseAbsoluteAxis = false;
            longitudeScalor.FollowManipulationPositionMode = false;
            longitudeScalor.ManipulatorPositionChanged += longitudeScalor_ManipulatorPositionChanged;
            latitudeScalor.Axis = Float3.YAxis;
            latitudeScalor.UseAbsoluteAxis = false;
            latitudeScalor.FollowManipulationPositionMode = false;
            latitudeScalor.ManipulatorPositionChanged += latitudeScalor_ManipulatorPositionChanged;
            // The handle list is filled before the base initialization runs.
            ResetHandles();
            base.InitializeHandles();
        }

        public override void DeinitializeHandles()
        {
            // Mirrors the subscriptions in InitializeHandles; both rotators share one handler, so
            // it is removed from each.
            uniformScalor.ManipulatorPositionChanged -= uniformScalor_ManipulatorPositionChanged;
            longitudeRotator.ManipulatorPositionChanged -= rotator_ManipulatorPositionChanged;
            latitudeRotator.ManipulatorPositionChanged -= rotator_ManipulatorPositionChanged;
            longitudeScalor.ManipulatorPositionChanged -= longitudeScalor_ManipulatorPositionChanged;
            latitudeScalor.ManipulatorPositionChanged -= latitudeScalor_ManipulatorPositionChanged;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Each lifecycle step rebuilds the handle matrix from the decal, so the handles match
            // the stored projection after a commit or a cancel.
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

        public override void OnCancelEdit()
        {
            base.OnCancelEdit();
            DeriveAndSetPosition();
        }

        /// <summary>
        /// Left empty, so no handle is chosen automatically.
        /// </summary>
        public override void AutoPickHandle(IDrawControl drawControl)
        {
        }

        protected override void InitializeKeyStates()
        {
            // Each state is created with Key.None and acts only through its OnEnter and OnExit
            // delegates.
            CurrentKeyState = null;

            MoveKeyState = new KeyState { Key = Key.None };
            RotationKeyState = new KeyState { Key = Key.None };
            ScaleKeyState = new KeyState { Key = Key.None };

            // The move state picks the longitude rotator and the rotation state the latitude
            // rotator; both start an edit at once.
            MoveKeyState.OnEnter = s => PickSingleHandle(longitudeRotator, s);
            MoveKeyState.OnExit = ResetHandles;

            RotationKeyState.OnEnter = s => PickSingleHandle(latitudeRotator, s);
            RotationKeyState.OnExit = ResetHandles;

            // The scale state only narrows the list to the three scalors; it selects no handle and
            // starts no edit.
            ScaleKeyState.OnEnter = s =>
            {
                Handles.Clear();
                AddManipulatorHandle(longitudeScalor);
                AddManipulatorHandle(latitudeScalor);
                AddManipulatorHandle(uniformScalor);
            };
            ScaleKeyState.OnExit = ResetHandles;
        }

        private void PickSingleHandle(ManipulatorHandle handle, IDrawControl drawControl)
        {
            Handles.Clear();
            AddManipulatorHandle(handle);
            // The handle is marked Selected before OnPicked and OnBeginEdit; ResetHandles clears
            // the mark later.
            selectedHandle = handle;
            selectedHandle.Selected = true;
            selectedHandle.OnPicked(drawControl);
            OnBeginEdit();
        }

        protected override void ResetHandles()
        {
            Handles.Clear();

            AddManipulatorHandle(uniformScalor);
            AddManipulatorHandle(longitudeRotator);
            AddManipulatorHandle(latitudeRotator);
            AddManipulatorHandle(longitudeScalor);
            AddManipulatorHandle(latitudeScalor);

            // Clearing here means every key state's OnExit also deselects the handle its OnEnter
            // picked.
            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
                selectedHandle = null;
            }
        }

        private void DeriveAndSetPosition()
        {
            worldMatrix = DetermineInitialMatrix();
            // The projection can carry scale, so its axes are orthonormalized before being handed
            // on, and the handles get a frame with unit axes.
            worldMatrix.Orthonormalize();
            SetPosition();
        }

        private void SetPosition()
        {
            uniformScalor.Position = worldMatrix;
            longitudeRotator.Position = worldMatrix;
            latitudeRotator.Position = worldMatrix;
            longitudeScalor.Position = worldMatrix;
            latitudeScalor.Position = worldMatrix;
        }

        #endregion

        #region Manipulator Setup

        public override void InitializeEditingData(IBaseDataModel dataModel)
        {
            AddEditingData(dataModel);
        }

        #endregion

        /// <summary>
        /// The decal's projection in world space, or Identity when there is no view, the selection
        /// is not exactly one editable decal, or the decal has no part.
        /// </summary>
        public Matrix34 DetermineInitialMatrix()
        {
            // Any selection other than exactly one object gives Identity, which puts the handles
            // at the world origin.
            if (CurrentViewContext == null || CurrentAnimationSelection.Count() != 1)
                return Matrix34.Identity;

            var decal = CurrentAnimationSelection.FirstOrDefault() as IDecalDataModel;
            if (!CanManipulatorEdit(decal))
                return Matrix34.Identity;

            // The projection is stored in the mesh's space; combining it with the mesh world
            // matrix gives its world placement.
            return decal.LocalSpaceProjection * decal.Part.GetMeshWorldMatrix();
        }

        /// <summary>
        /// Only attached, part-bound decals that use sphere mapping are editable here.
        /// </summary>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            var decal = dataModel as IDecalDataModel;
            // A null or non-decal model fails the first test; detached decals, decals without a
            // part and other mappings are refused.
            return decal != null && !decal.DetachedDecal && decal.Part != null
                && decal.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Spherical;
        }

        private void Reproject(IDecalDataModel decal)
        {
            // Without both flags the property change alone stands. With both, the decal is
            // projected across parts inside a progress job that is disposed once the projection
            // returns.
            if (decal.EnableMultiplePartProjection && decal.EnableAutomaticReprojection)
            {
                var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
                {
                    decalHelpers.DoMultiplePartDecalProjection(decal, state);
                }
            }
        }

        /// <summary>
        /// Turns the projection's axes in world space by the handle's increment, then brings them
        /// back to the mesh's space.
        /// </summary>
        private void rotator_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            // Decals without a part are skipped, since the mesh matrix is needed to move between
            // spaces.
            foreach (var decal in EdittingData.OfType<IDecalDataModel>().Where(decal => decal.Part != null))
            {
                var meshMatrix = decal.Part.GetMeshWorldMatrix();
                // Axes a, b and c go to world space through the mesh matrix's 3x3, are turned by
                // the handle's increment and come back through the inverse. The position d stays
                // as it was, so the projection turns about its own centre.
                var meshMatrixInvert = meshMatrix.Invert();
                var projection = decal.LocalSpaceProjection;
                projection.a = meshMatrixInvert.Transform3x3(eventArgs.IncrementalChange.Transform3x3(meshMatrix.Transform3x3(projection.a)));
                projection.b = meshMatrixInvert.Transform3x3(eventArgs.IncrementalChange.Transform3x3(meshMatrix.Transform3x3(projection.b)));
                projection.c = meshMatrixInvert.Transform3x3(eventArgs.IncrementalChange.Transform3x3(meshMatrix.Transform3x3(projection.c)));
                CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.LocalSpaceProjection), projection);
                Reproject(decal);
            }
            // Marks the manipulation as changed, then re-derives the handles from the new
            // projection.
            Changed = true;
            DeriveAndSetPosition();
        }

        private void longitudeScalor_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            // Each handle reports its factor in a diagonal entry of IncrementalChange; the uniform
            // scalor reuses B.Y like the latitude scalor.
            ScaleTiling(eventArgs.IncrementalChange.A.X, true, false);
        }

        private void latitudeScalor_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            ScaleTiling(eventArgs.IncrementalChange.B.Y, false, true);
        }

        private void uniformScalor_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            ScaleTiling(eventArgs.IncrementalChange.B.Y, true, true);
        }

        /// <summary>
        /// Divides the tiling by the handle's factor about the tiled area's centre, so the decal
        /// grows as the handle is dragged out. A locked aspect ratio scales both directions.
        /// </summary>
        private void ScaleTiling(float factor, bool scaleS, bool scaleT)
        {
            foreach (var decal in EdittingData.OfType<IDecalDataModel>())
            {
                // A locked aspect ratio forces both directions even when a single-axis handle is
                // dragged.
                bool both = decal.LockDecalAspectRatio || (scaleS && scaleT);
                var decalHelpers = CurrentViewContext.Get<IDecalHelpers>();
                // TextureOperations is cloned, or created when missing, so the decal's current
                // object is not changed in place and the result goes in as a new value.
                var newOps = decal.TextureOperations?.Clone() as TextureOperations ?? new TextureOperations();
                float shift;
                if (scaleS || both)
                {
                    // Example: factor 2 with TileS 4 gives TileS 2, so the texture repeats half as
                    // often. SetTileAboutCenter runs before TileS changes, so it gets the old tile
                    // as well as the new one and returns the shift that keeps the tiled area's
                    // centre in place.
                    decalHelpers.SetTileAboutCenter(newOps, newOps.TileS / factor, newOps.TileS, newOps.ShiftS, out shift);
                    newOps.ShiftS = shift;
                    newOps.TileS = newOps.TileS / factor;
                }
                if (scaleT || both)
                {
                    decalHelpers.SetTileAboutCenter(newOps, newOps.TileT / factor, newOps.TileT, newOps.ShiftT, out shift);
                    newOps.ShiftT = shift;
                    newOps.TileT = newOps.TileT / factor;
                }
                CurrentUiChanger.ChangeProperty(decal, nameof(IDecalDataModel.TextureOperations), newOps);
                Reproject(decal);
            }
            Changed = true;
            // Scaling leaves the projection matrix unchanged, so the stored worldMatrix is
            // re-applied instead of derived again.
            SetPosition();
        }

        #region CustomDrawing

        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            base.OnDraw(pass, deviceAdapterContext);

            // The sphere outline is drawn only in the overlay pass and only when one editable
            // decal is selected.
            if (pass.DrawingPassType != DrawingPassTypes.Overlay || CurrentAnimationSelection.Count() != 1)
                return;

            var decal = CurrentAnimationSelection.FirstOrDefault() as IDecalDataModel;
            if (!CanManipulatorEdit(decal))
                return;

            // Scaled to radius 0.501 as the cylindrical outline is, just outside the projection so
            // the outline does not flicker against the decal.
            var transform = Matrix34.Scale(new Float3(0.501f, 0.501f, 0.501f)) * decal.GetMeshWorldMatrix();
            // Visibility.All and the decal transparency sub-list control when the outline shows
            // and in what order it is sorted.
            pass.DrawList.AddDrawable(manipulatorDrawingToolkit.FadedOutlineMaterial,
                    manipulatorDrawingToolkit.UnitSphere,
                    transform,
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

        #endregion
    }
}
