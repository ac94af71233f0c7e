/*
 * Lets the user move and rotate the pivot point of the selected positionable objects using nine
 * handles: three axial moves, three planar moves and three axis rotations. One matrix,
 * centerPosition, places every handle. OnActivate and OnBeginEdit derive it from the selection.
 * Each drag event applies the handle's incremental change to every edited item's pivot point
 * inside one composite command, and also to centerPosition so the gizmo follows. Keyboard states
 * narrow the visible handles to a move or rotation group, or to one axis, and start an edit at
 * once. When animation is supported and a selected item has animations, every handle is disabled
 * and drag events are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Selection;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Project.Base;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// The handles are obtained in the constructor, but their axes and event subscriptions are only
    /// set up by InitializeHandles; without that call no drag reaches the pivot handlers.
    /// </summary>
    public class PivotManipulator : ObjectManipulator
    {
        /// <summary>
        /// Performs the translate and rotate-around-point matrix maths, both for the pivot updates
        /// and for the gizmo's own position.
        /// </summary>
        private readonly ITransformMath transformMath;

        // move handles
        private readonly AxialMoveManipulatorHandle xAxis;
        private readonly AxialMoveManipulatorHandle yAxis;
        private readonly AxialMoveManipulatorHandle zAxis;

        /// <summary>
        /// Each planar move handle is named after the plane it moves in, and its PlaneNormal is the
        /// remaining axis; for example, yzPlanarMove has normal X.
        /// </summary>
        private readonly PlanarMoveManipulatorHandle yzPlanarMove;
        private readonly PlanarMoveManipulatorHandle xzPlanarMove;
        private readonly PlanarMoveManipulatorHandle xyPlanarMove;

        // rotation handles
        private readonly PlanarRotationManipulatorHandle xAxisRot;
        private readonly PlanarRotationManipulatorHandle yAxisRot;
        private readonly PlanarRotationManipulatorHandle zAxisRot;
        /// <summary>
        /// Read by ContainsAnimations: if the product does not support animation, handles are never
        /// disabled on account of animations.
        /// </summary>
        private readonly IComposerProductSettings productSettings;

        /// <summary>
        /// World frame shared by all nine handles. It is written only through SetPosition, so it is
        /// always orthonormalized, and its d component is the point that rotations are applied
        /// about.
        /// </summary>
        private Matrix34 centerPosition = Matrix34.Identity;

        /// <summary>
        /// Overwritten by EstablishSnapPoints and again by every overlay pass in OnDraw, so nothing
        /// carries over between the two.
        /// </summary>
        private OrientedBox currentPivotBounds;
        /// <summary>
        /// Holds every handle field and is used only to flip Enabled on all of them together;
        /// unlike Handles, the key states never clear it.
        /// </summary>
        private List<ManipulatorHandle> _allhandles = new List<ManipulatorHandle>();
        /// <summary>
        /// Supplies the materials, unit meshes and circle drawing used in OnDraw.
        /// </summary>
        private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;

        /// <summary>
        /// Each handle is fetched from the context one at a time. The fields get their axis roles
        /// only in InitializeHandles, not here.
        /// </summary>
        public PivotManipulator(IHierarchicalContext context, ITransformMath transformMath,
            IManipulatorDrawingToolkit manipulatorDrawingToolkit,
            IManipulateMode manipulateMode,
            IComposerProductSettings productSettings)
            : base(context, manipulateMode)
        {
            xAxis = Context.Get<AxialMoveManipulatorHandle>();
            _allhandles.Add(xAxis);
            yAxis = Context.Get<AxialMoveManipulatorHandle>();
            _allhandles.Add(yAxis);
            zAxis = Context.Get<AxialMoveManipulatorHandle>();
            _allhandles.Add(zAxis);

            xAxisRot = Context.Get<PlanarRotationManipulatorHandle>();
            _allhandles.Add(xAxisRot);
            yAxisRot = Context.Get<PlanarRotationManipulatorHandle>();
            _allhandles.Add(yAxisRot);
            zAxisRot = Context.Get<PlanarRotationManipulatorHandle>();
            _allhandles.Add(zAxisRot);

            yzPlanarMove = Context.Get<PlanarMoveManipulatorHandle>();
            _allhandles.Add(yzPlanarMove);
            xzPlanarMove = Context.Get<PlanarMoveManipulatorHandle>();
            _allhandles.Add(xzPlanarMove);
            xyPlanarMove = Context.Get<PlanarMoveManipulatorHandle>();
            _allhandles.Add(xyPlanarMove);

            this.transformMath = transformMath;
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
            this.productSettings = productSettings;
        }

        /// <summary>
        /// Keeps one CollectionChanged subscription per selected animatable item: removed items are
        /// unsubscribed first, then added items are subscribed, so later edits to their animation
        /// lists re-run the enable check. Items whose Animations is not an ObservableList are
        /// skipped here and are re-checked only when the selection changes.
        /// </summary>
        protected override void CurrentAnimationSelection_SelectionChanged(object sender, SelectionEventArgs<IBaseDataModel> e)
        {
            foreach (IBaseDataModel item in e.WhatWasRemoved)
            {
                var animatableDataModel = item as IAnimatableDataModel;
                if (animatableDataModel != null)
                {
                    var animationList = animatableDataModel.Animations as ObservableList<IAnimationDataModel>;
                    if (animationList != null)
                    {
                        animationList.CollectionChanged -= List_CollectionChanged;
                    }
                }
            }

            foreach (IBaseDataModel item in e.WhatWasAdded)
            {
                var animatableDataModel = item as IAnimatableDataModel;
                if (animatableDataModel != null)
                {
                    var animationList = animatableDataModel.Animations as ObservableList<IAnimationDataModel>;
                    if (animationList != null)
                    {
                        animationList.CollectionChanged += List_CollectionChanged;
                    }
                }
            }

            // update enable/disable of handles
            bool lContainsAnimations = ContainsAnimations();
            // Example: with animation supported and two items selected, one of which has a single
            // animation, ContainsAnimations returns true and all nine handles are disabled;
            // removing that item from the selection re-enables them.
            foreach (var item in _allhandles)
            {
                item.Enabled = !lContainsAnimations;
            }
        }

        /// <summary>
        /// Raised by an observed animation list when animations are added or removed. It re-runs
        /// the check over the whole current selection, not just the list that changed.
        /// </summary>
        private void List_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            bool lContainsAnimations = ContainsAnimations();
            foreach (var item in _allhandles)
            {
                item.Enabled = !lContainsAnimations;
            }
        }

        /// <summary>
        /// Returns true as soon as one selected animatable item has a non-null, non-empty
        /// Animations list. An empty selection, or a product without animation support, gives
        /// false.
        /// </summary>
        protected bool ContainsAnimations()
        {
            var settings = productSettings;
            if (!settings.FeatureSettings.SupportsAnimation)
            {
                return false;
            }

            foreach (var data in CurrentAnimationSelection)
            {
                var animatableDataModel = data as IAnimatableDataModel;
                if (animatableDataModel != null && animatableDataModel.Animations != null && animatableDataModel.Animations.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets each handle's axis or plane normal, turns off UseAbsoluteAxis on each handle and
        /// wires drag events: move handles go to Pos_ManipulatorPositionChanged and rotation
        /// handles to Rot_ManipulatorPositionChanged. All nine are then added to the active handle
        /// list before base.InitializeHandles runs.
        /// </summary>
        public override void InitializeHandles()
        {
            xAxis.Axis = Float3.XAxis;
            xAxis.ManipulatorPositionChanged += Pos_ManipulatorPositionChanged;
            xAxis.FollowManipulationPositionMode = false;
            xAxis.UseAbsoluteAxis = false;

            yAxis.Axis = Float3.YAxis;
            yAxis.ManipulatorPositionChanged += Pos_ManipulatorPositionChanged;
            yAxis.FollowManipulationPositionMode = false;
            yAxis.UseAbsoluteAxis = false;

            zAxis.Axis = Float3.ZAxis;
            zAxis.ManipulatorPositionChanged += Pos_ManipulatorPositionChanged;
            zAxis.FollowManipulationPositionMode = false;
            zAxis.UseAbsoluteAxis = false;

            xAxisRot.RelativeRotationalAxis = Float3.XAxis;
            xAxisRot.FollowManipulationPositionMode = false;
            xAxisRot.UseAbsoluteAxis = false;
            xAxisRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;

            yAxisRot.RelativeRotationalAxis = Float3.YAxis;
            yAxisRot.FollowManipulationPositionMode = false;
            yAxisRot.UseAbsoluteAxis = false;
            yAxisRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;

            zAxisRot.RelativeRotationalAxis = Float3.ZAxis;
            zAxisRot.FollowManipulationPositionMode = false;
            zAxisRot.UseAbsoluteAxis = false;
            zAxisRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;

            yzPlanarMove.PlaneNormal = Float3.XAxis;
            yzPlanarMove.UseAbsoluteAxis = false;
            yzPlanarMove.ManipulatorPositionChanged += Pos_ManipulatorPositionChanged;

            xzPlanarMove.FollowManipulationPositionMode = false;
            xzPlanarMove.UseAbsoluteAxis = false;
            xzPlanarMove.PlaneNormal = Float3.YAxis;
            xzPlanarMove.ManipulatorPositionChanged += Pos_ManipulatorPositionChanged;
            // Only xzPlanarMove, the handle that MoveKeyState drags by default, is switched to a
            // solid sphere.
            xzPlanarMove.UseSolidSphere();

            xyPlanarMove.PlaneNormal = Float3.ZAxis;
            xyPlanarMove.UseAbsoluteAxis = false;
            xyPlanarMove.ManipulatorPositionChanged += Pos_ManipulatorPositionChanged;

            AddManipulatorHandle(xAxis);
            AddManipulatorHandle(yAxis);
            AddManipulatorHandle(zAxis);

            AddManipulatorHandle(xAxisRot);
            AddManipulatorHandle(yAxisRot);
            AddManipulatorHandle(zAxisRot);
            AddManipulatorHandle(yzPlanarMove);
            AddManipulatorHandle(xzPlanarMove);
            AddManipulatorHandle(xyPlanarMove);
            base.InitializeHandles();
        }

        /// <summary>
        /// Undoes only the event subscriptions made in InitializeHandles; handle properties and the
        /// Handles list are left as they are.
        /// </summary>
        public override void DeinitializeHandles()
        {
            xAxis.ManipulatorPositionChanged -= Pos_ManipulatorPositionChanged;
            yAxis.ManipulatorPositionChanged -= Pos_ManipulatorPositionChanged;
            zAxis.ManipulatorPositionChanged -= Pos_ManipulatorPositionChanged;

            xzPlanarMove.ManipulatorPositionChanged -= Pos_ManipulatorPositionChanged;
            yzPlanarMove.ManipulatorPositionChanged -= Pos_ManipulatorPositionChanged;
            xyPlanarMove.ManipulatorPositionChanged -= Pos_ManipulatorPositionChanged;

            xAxisRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;
            yAxisRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;
            zAxisRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;
        }

        /// <summary>
        /// Each model passed in is added to the editing data as is, with no filtering in this
        /// method.
        /// </summary>
        public override void InitializeEditingData(IBaseDataModel dataModel)
        {
            AddEditingData(dataModel);
        }

        /// <summary>
        /// Requires an IPositionableDataModel whose world-positionable IsMovable flag is true, plus
        /// whatever the base class checks. The &amp;&amp; chain stops at the first failing test, so
        /// the cast runs only after the type check passes.
        /// </summary>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            // Nothing to move without a dataModel
            return (dataModel is IPositionableDataModel) 
                && ((dataModel as IPositionableDataModel) as IWorldPositionableDataModel).IsMovable
                && base.CanManipulatorEdit(dataModel);
        }

        /// <summary>
        /// Places the gizmo on activation, so the handles appear at the pivot before any edit
        /// starts.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            var worldMatrix = DetermineInitialMatrix();
            SetPosition(worldMatrix);
        }

        /// <summary>
        /// Builds two keyboard mode trees, move and rotate, each with X, Y and Z child states.
        /// Entering an axis state clears Handles, shows only that axis's handle, selects and picks
        /// it with the current draw control and calls OnBeginEdit, so a drag can start without
        /// clicking a handle.
        /// </summary>
        protected override void InitializeKeyStates()
        {
            CurrentKeyState = null;

            MoveKeyState = new KeyState { Key = Key.None };
            RotationKeyState = new KeyState { Key = Key.None };

            // Shows the six move handles and starts dragging xzPlanarMove, which moves within the
            // plane whose normal is Y.
            MoveKeyState.OnEnter = drawControl =>
            {
                Handles.Clear();

                AddManipulatorHandle(xzPlanarMove);
                AddManipulatorHandle(yzPlanarMove);
                AddManipulatorHandle(xyPlanarMove);
                AddManipulatorHandle(xAxis);
                AddManipulatorHandle(yAxis);
                AddManipulatorHandle(zAxis);
        
                selectedHandle = xzPlanarMove;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };
            // Leaving move mode restores all nine handles and clears the selection.
            MoveKeyState.OnExit = ResetHandles;

            var xTranslateState = new KeyState { Key = Key.X };
            var yTranslateState = new KeyState { Key = Key.Y };
            var zTranslateState = new KeyState { Key = Key.Z };

            xTranslateState.OnEnter = drawControl =>
            {
                Handles.Clear();
                AddManipulatorHandle(xAxis);

                selectedHandle = xAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            // Only deselects the handle; the visible handle set stays as it was on entry until
            // another state or ResetHandles changes it.
            xTranslateState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };
            // Registers the X translate state with MoveKeyState and its Y and Z siblings; the Y
            // and Z states below follow the same pattern.
            KeyState.AttachKeyState(xTranslateState, MoveKeyState, yTranslateState, zTranslateState);

            yTranslateState.OnEnter = drawControl =>
            {
                Handles.Clear();
                AddManipulatorHandle(yAxis);

                selectedHandle = yAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            yTranslateState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };

            KeyState.AttachKeyState(yTranslateState, MoveKeyState, xTranslateState, zTranslateState);

            zTranslateState.OnEnter = drawControl =>
            {
                Handles.Clear();
                AddManipulatorHandle(zAxis);

                selectedHandle = zAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };

            zTranslateState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };

            KeyState.AttachKeyState(zTranslateState, MoveKeyState, xTranslateState, yTranslateState);

            // Only shows the three rotation rings. Unlike the axis states, nothing is selected and
            // no edit begins until a handle is picked.
            RotationKeyState.OnEnter = drawControl =>
            {
                Handles.Clear();

                AddManipulatorHandle(xAxisRot);
                AddManipulatorHandle(yAxisRot);
                AddManipulatorHandle(zAxisRot);
            };
            RotationKeyState.OnExit = () =>
            {
                ResetHandles();
            };

            var xRotateState = new KeyState { Key = Key.X };
            var yRotateState = new KeyState { Key = Key.Y };
            var zRotateState = new KeyState { Key = Key.Z };

            xRotateState.OnEnter = drawControl =>
            {
                Handles.Clear();
                AddManipulatorHandle(xAxisRot);
                
                selectedHandle = xAxisRot;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };
            // Rotation axis states exit through ResetHandles, which restores all nine handles and
            // clears the selection.
            xRotateState.OnExit = () =>
            {
                ResetHandles();
            };

            KeyState.AttachKeyState(xRotateState, RotationKeyState, yRotateState, zRotateState);

            yRotateState.OnEnter = drawControl =>
            {
                Handles.Clear();
                AddManipulatorHandle(yAxisRot);

                selectedHandle = yAxisRot;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            yRotateState.OnExit = () =>
            {
                ResetHandles();
            };

            KeyState.AttachKeyState(yRotateState, RotationKeyState, xRotateState, zRotateState);

            zRotateState.OnEnter = drawControl =>
            {
                Handles.Clear();
                AddManipulatorHandle(zAxisRot);

                selectedHandle = zAxisRot;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);

                OnBeginEdit();
            };

            zRotateState.OnExit = () =>
            {
                ResetHandles();
            };

            KeyState.AttachKeyState(zRotateState, RotationKeyState, xRotateState, yRotateState);
        }

        /// <summary>
        /// Restores the full set of nine handles and deselects any selected handle. When nothing is
        /// selected, only the handle list is rebuilt.
        /// </summary>
        protected override void ResetHandles()
        {
            Handles.Clear();

            AddManipulatorHandle(xAxisRot);
            AddManipulatorHandle(yAxisRot);
            AddManipulatorHandle(zAxisRot);
            AddManipulatorHandle(xAxis);
            AddManipulatorHandle(yAxis);
            AddManipulatorHandle(zAxis);
            AddManipulatorHandle(xzPlanarMove);
            AddManipulatorHandle(yzPlanarMove);
            AddManipulatorHandle(xyPlanarMove);

            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
                selectedHandle = null;
            }
        }
     
        /// <summary>
        /// Orthonormalizing removes scale and skew from the incoming matrix, so a pivot matrix
        /// whose axes have length 2 still gives unit-length handle axes. Every handle receives the
        /// same matrix, which keeps them centred together.
        /// </summary>
        private void SetPosition(Matrix34 worldMatrix)
        {
            worldMatrix.Orthonormalize();
            centerPosition = worldMatrix;

            xAxis.Position = centerPosition;
            yAxis.Position = centerPosition;
            zAxis.Position = centerPosition;

            xzPlanarMove.Position = centerPosition;
            yzPlanarMove.Position = centerPosition;
            xyPlanarMove.Position = centerPosition;

            xAxisRot.Position = centerPosition;
            yAxisRot.Position = centerPosition;
            zAxisRot.Position = centerPosition;
        }

        /// <summary>
        /// Re-reads the pivot at the start of each edit, because the selection or the pivot may
        /// have changed since activation, then rebuilds the snap points for the new position.
        /// </summary>
        public override void OnBeginEdit()
        {
            base.OnBeginEdit();

            var worldMatrix = DetermineInitialMatrix();
            SetPosition(worldMatrix);

            EstablishSnapPoints();
        }
      
        /// <summary>
        /// Only the three axial move handles get snap targets. These are cleared every time and
        /// rebuilt only when exactly one object is selected and it is a model instance or part
        /// instance; any other single object returns with no snap points.
        /// </summary>
        private void EstablishSnapPoints()
        {
            xAxis.ClearSnapPoints();
            yAxis.ClearSnapPoints();
            zAxis.ClearSnapPoints();

            if (CurrentAnimationSelection.Count() == 1)
            {
                var helpers = CurrentViewContext.GetService<IModelHelpers>();
                IBaseDataModel currentObject = CurrentAnimationSelection.FirstOrDefault();
                currentPivotBounds = new OrientedBox();
                if (currentObject is IModelInstanceDataModel)
                {
                    currentPivotBounds = helpers.GetModelInstanceWorldSpaceBoundingBox((IModelInstanceDataModel)currentObject);
                }
                else if (currentObject is IPartInstanceDataModel)
                {
                    currentPivotBounds = helpers.GetPartInstanceWorldSpaceBoundingBox((IPartInstanceDataModel)currentObject);
                }
                else
                {
                    return;
                }
                // Both the box itself and its center planes are added, so an axial drag can snap
                // to the box or to its middle planes.
                xAxis.AddSnapBox(currentPivotBounds);
                yAxis.AddSnapBox(currentPivotBounds);
                zAxis.AddSnapBox(currentPivotBounds);

                xAxis.AddSnapBoxCenterPlanes(currentPivotBounds);
                yAxis.AddSnapBoxCenterPlanes(currentPivotBounds);
                zAxis.AddSnapBoxCenterPlanes(currentPivotBounds);
            }
        }

        /// <summary>
        /// Example: one selected movable item gives its pivot matrix, including its orientation.
        /// Two items, or one that fails CanManipulatorEdit, give a translation matrix built from
        /// CalculateCenterPosition. With no view context, the identity is returned.
        /// </summary>
        public Matrix34 DetermineInitialMatrix()
        {
            if (CurrentViewContext == null)
            {
                return Matrix34.Identity;
            }

            if (CurrentAnimationSelection.Count() == 1)
            {
                IBaseDataModel firstData = CurrentAnimationSelection.FirstOrDefault();
                if (CanManipulatorEdit(firstData))
                {
                    var positionable = firstData as IPositionableDataModel;
                    return positionable.GetPivotPointMatrix();
                }
            }

            return Matrix34.Translation(CalculateCenterPosition());
        }

        /// <summary>
        /// Applies the handle's incremental rotation to each edited item's pivot about
        /// centerPosition.d. It then rotates the gizmo by the same increment about the same point,
        /// so the handles stay on the pivot. All pivot changes are grouped into one composite
        /// command.
        /// </summary>
        private void Rot_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            // Avoid converging changes.
            if (!eventArgs.ManipulatorHandle.Enabled) return;

            using (var uiUpdateBlocker = CurrentUiChanger.BeginCompositeCommand())
            {
                // Each item's own current pivot matrix is the input, so several items keep their
                // offsets from the center while rotating around it.
                foreach (var item in EdittingData.Select(data => data as IPositionableDataModel))
                {
                    CurrentUiPositionChanger.ChangePivotPoint(item,
                        transformMath.RotateAroundPoint(
                            item.GetPivotPointMatrix(), 
                            eventArgs.IncrementalChange, 
                            centerPosition.d));
                }
            }

            SetPosition(transformMath.RotateAroundPoint(centerPosition, eventArgs.IncrementalChange, centerPosition.d));

            Changed = true;
        }
      
        /// <summary>
        /// Only the d component of the incremental change is used, as a pure translation. Example:
        /// a drag of (0, 2, 0) moves every edited pivot and the gizmo by 2 along Y, so they stay
        /// together.
        /// </summary>
        private void Pos_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs)
        {
            // Avoid converging changes.
            if (!eventArgs.ManipulatorHandle.Enabled) return;

            using (var uiUpdateBlocker = CurrentUiChanger.BeginCompositeCommand())
            {
                foreach (var item in EdittingData.Select(data => data as IPositionableDataModel))
                {
                    CurrentUiPositionChanger.ChangePivotPoint(
                        item, 
                        transformMath.Translate(item.GetPivotPointMatrix(), eventArgs.IncrementalChange.d));
                }
            }

            Changed = true;

            SetPosition(transformMath.Translate(centerPosition, eventArgs.IncrementalChange.d));
        }

        /// <summary>
        /// Drawing beyond the base handles happens only in the overlay pass and uses the first
        /// selected object, even when several are selected. Objects that are neither model nor part
        /// instances get a default OrientedBox.
        /// </summary>
        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            if( pass.DrawingPassType == DrawingPassTypes.Overlay )
            {
                var helpers = CurrentViewContext.GetService<IModelHelpers>();
                IBaseDataModel currentObject = CurrentAnimationSelection.FirstOrDefault();
                currentPivotBounds = new OrientedBox();
                if (currentObject is IModelInstanceDataModel)
                {
                    currentPivotBounds = helpers.GetModelInstanceWorldSpaceBoundingBox((IModelInstanceDataModel)currentObject);
                }
                else if (currentObject is IPartInstanceDataModel)
                {
                    currentPivotBounds = helpers.GetPartInstanceWorldSpaceBoundingBox((IPartInstanceDataModel)currentObject);
                }

                // Maps the unit box onto the box's axis-aligned extents, scaling each axis
                // separately, then moves it into world space with the box's matrix.
                var xfm = currentPivotBounds.aabb.GetUnitBoxTransformNonuniform() * currentPivotBounds.matrix;
                // The same transform is drawn twice, as a line outline and as a faded solid box,
                // both queued in the first transparency sort group.
                pass.DrawList.AddDrawable(manipulatorDrawingToolkit.OutlineMaterial, manipulatorDrawingToolkit.UnitLineBox, xfm, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(Daldarix.Common.Graphics.Direct3DWrapper.TransparencySortingOrder.First));
                pass.DrawList.AddDrawable(manipulatorDrawingToolkit.FadedOutlineMaterial, manipulatorDrawingToolkit.UnitBox, xfm, null, null, false, Guid.Empty, Guid.Empty, new DrawState(), DrawableSubListCategories.GetTransparencySubListCategory(Daldarix.Common.Graphics.Direct3DWrapper.TransparencySortingOrder.First));

                // Marks the gizmo center, centerPosition.d, which follows each drag.
                manipulatorDrawingToolkit.DrawGreyCircle(pass, centerPosition.d);
            }
            // The base draw runs for every pass type, not only the overlay pass.
            base.OnDraw(pass, deviceAdapterContext);
        }
    }
}
