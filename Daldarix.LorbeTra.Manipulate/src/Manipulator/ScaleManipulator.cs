/*
 * Drives a scale gizmo with three axial handles and one uniform center handle, all placed on one
 * shared frame, `centerPosition`. Each handle's position-changed event scales every edited data
 * model through `transformMath` inside one composite command. The same event then scales the gizmo
 * frame so the handles follow. Activation and each begin, cancel or commit edit rebuild that frame
 * from the current selection. Keyboard key states narrow the handle set to one axis and can flip
 * that axis between relative and absolute mode.
 */
using System;
using System.Linq;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    public class ScaleManipulator : ObjectManipulator
    {
        #region Attributes
        /// <summary>
        /// The three axial handles share one type and differ only in the `Axis` assigned to them in
        /// `InitializeHandles`.
        /// </summary>
        private readonly AxialScaleManipulatorHandle xAxis;
        private readonly AxialScaleManipulatorHandle yAxis;
        private readonly AxialScaleManipulatorHandle zAxis;
        private readonly UniformScaleManipulatorHandle centerBox;
        /// <summary>
        /// The frame every handle is placed on; its translation `d` is also the pivot for
        /// location-only scaling of several models. It stays identity until `SetPosition` runs.
        /// </summary>
        private Matrix34 centerPosition = Matrix34.Identity;
        private ITransformMath transformMath;
        #endregion

        #region Constructors
        /// <summary>
        /// Each handle is obtained from `Context.Get` rather than constructed here, so what it is
        /// depends on the context's registration.
        /// </summary>
        public ScaleManipulator(IHierarchicalContext context, ITransformMath transformMath, IManipulateMode manipulateMode)
            : base(context, manipulateMode)
        {
            centerBox = Context.Get<UniformScaleManipulatorHandle>();
            zAxis = Context.Get<AxialScaleManipulatorHandle>();
            yAxis = Context.Get<AxialScaleManipulatorHandle>();
            xAxis = Context.Get<AxialScaleManipulatorHandle>();
            this.transformMath = transformMath;
        }
        #endregion

        #region Virtuals
        /// <summary>
        /// Handles must be configured and subscribed before the base class initialises, which is
        /// why `base.InitializeHandles` is called last. Axis lines are hidden on all three axial
        /// handles.
        /// </summary>
        public override void InitializeHandles()
        {
            xAxis.Axis = Float3.XAxis;
            xAxis.ManipulatorPositionChanged += pos_ManipulatorPositionChanged;
            xAxis.HideLine();

            yAxis.Axis = Float3.YAxis;
            yAxis.ManipulatorPositionChanged += pos_ManipulatorPositionChanged;
            yAxis.HideLine();

            zAxis.Axis = Float3.ZAxis;
            zAxis.ManipulatorPositionChanged += pos_ManipulatorPositionChanged;
            zAxis.HideLine();

            centerBox.ManipulatorPositionChanged += pos_ManipulatorPositionChanged;

            AddManipulatorHandle(xAxis);
            AddManipulatorHandle(yAxis);
            AddManipulatorHandle(zAxis);
            AddManipulatorHandle(centerBox);

            base.InitializeHandles();
        }

        /// <summary>
        /// Only undoes the four subscriptions; the handles stay in `Handles` and the base method is
        /// not called.
        /// </summary>
        public override void DeinitializeHandles()
        {
            xAxis.ManipulatorPositionChanged -= pos_ManipulatorPositionChanged;
            yAxis.ManipulatorPositionChanged -= pos_ManipulatorPositionChanged;
            zAxis.ManipulatorPositionChanged -= pos_ManipulatorPositionChanged;
            centerBox.ManipulatorPositionChanged -= pos_ManipulatorPositionChanged;
        }

        /// <summary>
        /// Editing needs a world-positionable, scalable model before the base rules are even
        /// consulted; the `as` cast cannot yield null after the `is` test.
        /// </summary>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            return (dataModel is IWorldPositionableDataModel) &&
                   ((dataModel as IWorldPositionableDataModel).IsScalable) &&
                   base.CanManipulatorEdit(dataModel);
        }

        /// <summary>
        /// The gizmo is re-placed after the base activation so it reflects the selection as it now
        /// stands.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            var mat = GetInitialPosition();
            SetPosition(mat);
        }

        /// <summary>
        /// All four handles get the same matrix, so the gizmo moves as one body.
        /// </summary>
        private void SetPosition(Matrix34 worldMatrix)
        {
            centerPosition = worldMatrix;
            xAxis.Position = centerPosition;
            yAxis.Position = centerPosition;
            zAxis.Position = centerPosition;
            centerBox.Position = centerPosition;
        }

        /// <summary>
        /// Re-placing at edit start drops any drift left from earlier incremental changes.
        /// </summary>
        public override void OnBeginEdit()
        {
            base.OnBeginEdit();
            var mat = GetInitialPosition();
            SetPosition(mat);
        }

        /// <summary>
        /// After a cancel the models are back at their old transforms, so the gizmo is rebuilt from
        /// them.
        /// </summary>
        public override void OnCancelEdit()
        {
            base.OnCancelEdit();
            var mat = GetInitialPosition();
            SetPosition(mat);
        }

        /// <summary>
        /// After a commit the gizmo is rebuilt from the committed transforms, re-normalising its
        /// axes.
        /// </summary>
        public override void OnCommitEdit()
        {
            base.OnCommitEdit();
            var mat = GetInitialPosition();
            SetPosition(mat);
        }

        /// <summary>
        /// Builds a tree of key states: a root for uniform scaling, X/Y/Z children for single-axis
        /// scaling, and nested X/Y/Z states for absolute-axis scaling.
        /// </summary>
        protected override void InitializeKeyStates()
        {
            CurrentKeyState = null;
            // The root state puts the center handle first in `Handles` and selects and picks it
            // before starting the edit. Leaving it restores the full handle set through
            // `ResetHandles`.
            ScaleKeyState = new KeyState
            {
                Key = System.Windows.Input.Key.None,
                OnEnter = (IDrawControl drawControl) =>
                {
                    Handles.Clear();
                    AddManipulatorHandle(centerBox);
                    AddManipulatorHandle(xAxis);
                    AddManipulatorHandle(yAxis);
                    AddManipulatorHandle(zAxis);
                    selectedHandle = centerBox;
                    selectedHandle.Selected = true;
                    selectedHandle.OnPicked(drawControl);
                    OnBeginEdit();
                },
                OnExit = ResetHandles
            };

            var scaleXKeyState = new KeyState { Key = System.Windows.Input.Key.X };
            var scaleYKeyState = new KeyState { Key = System.Windows.Input.Key.Y };
            var scaleZKeyState = new KeyState { Key = System.Windows.Input.Key.Z };

            // Only the X handle remains in `Handles`, so other handles cannot be hit while this
            // state is active.
            scaleXKeyState.OnEnter = (IDrawControl drawControl) =>
            {
                Handles.Clear();
                AddManipulatorHandle(xAxis);
                selectedHandle = xAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            // Leaving only deselects; the handle list is rebuilt by whichever state is entered
            // next or by `ResetHandles`.
            scaleXKeyState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };

            // Links this state with the root and its sibling axis states; what linking means for
            // transitions is decided by `KeyState`.
            KeyState.AttachKeyState(scaleXKeyState, ScaleKeyState, scaleYKeyState, scaleZKeyState);

            scaleYKeyState.OnEnter = (IDrawControl drawControl) =>
            {
                Handles.Clear();
                AddManipulatorHandle(yAxis);
                selectedHandle = yAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            scaleYKeyState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };

            KeyState.AttachKeyState(scaleYKeyState, ScaleKeyState, scaleXKeyState, scaleZKeyState);

            scaleZKeyState.OnEnter = (IDrawControl drawControl) =>
            {
                Handles.Clear();
                AddManipulatorHandle(zAxis);
                selectedHandle = zAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            scaleZKeyState.OnExit = () =>
            {
                selectedHandle.Selected = false;
            };

            KeyState.AttachKeyState(scaleZKeyState, ScaleKeyState, scaleXKeyState, scaleYKeyState);

            // These states use the same key to enter and to exit, and name `ScaleKeyState` as
            // their parent.
            var absoluteScaleXKeyState = new KeyState { Key = System.Windows.Input.Key.X, ExitKey = System.Windows.Input.Key.X, ParentKeyState = ScaleKeyState };
            var absoluteScaleYKeyState = new KeyState { Key = System.Windows.Input.Key.Y, ExitKey = System.Windows.Input.Key.Y, ParentKeyState = ScaleKeyState };
            var absoluteScaleZKeyState = new KeyState { Key = System.Windows.Input.Key.Z, ExitKey = System.Windows.Input.Key.Z, ParentKeyState = ScaleKeyState };

            absoluteScaleXKeyState.OnEnter = (IDrawControl drawControl) =>
            {
                Handles.Clear();
                AddManipulatorHandle(xAxis);
                // The flag is flipped from its current value, so the mode is the opposite of
                // whatever was in effect. For example, if the user setting is absolute, this state
                // scales in relative mode.
                xAxis.UseAbsoluteAxis = !xAxis.UseAbsoluteAxis;
                selectedHandle = xAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            absoluteScaleXKeyState.OnExit = () =>
            {
                // On exit the flag is reset from the user setting rather than flipped back, so it
                // ends at the setting even if it was changed meanwhile.
                xAxis.UseAbsoluteAxis = context.Get<IUserSettings>().UseAbsoluteManipulation;
                xAxis.Selected = false;
            };

            // Attached under the plain X state and beside the other absolute states.
            KeyState.AttachKeyState(absoluteScaleXKeyState, scaleXKeyState, absoluteScaleYKeyState, absoluteScaleZKeyState);

            absoluteScaleYKeyState.OnEnter = (IDrawControl drawControl) =>
            {
                Handles.Clear();
                AddManipulatorHandle(yAxis);
                yAxis.UseAbsoluteAxis = !yAxis.UseAbsoluteAxis;
                selectedHandle = yAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            absoluteScaleYKeyState.OnExit = () =>
            {
                yAxis.UseAbsoluteAxis = context.Get<IUserSettings>().UseAbsoluteManipulation;
                yAxis.Selected = false;
            };

            KeyState.AttachKeyState(absoluteScaleYKeyState, scaleYKeyState, absoluteScaleXKeyState, absoluteScaleZKeyState);

            absoluteScaleZKeyState.OnEnter = (IDrawControl drawControl) =>
            {
                Handles.Clear();
                AddManipulatorHandle(zAxis);
                zAxis.UseAbsoluteAxis = !zAxis.UseAbsoluteAxis;
                selectedHandle = zAxis;
                selectedHandle.Selected = true;
                selectedHandle.OnPicked(drawControl);
                OnBeginEdit();
            };

            absoluteScaleZKeyState.OnExit = () =>
            {
                zAxis.UseAbsoluteAxis = context.Get<IUserSettings>().UseAbsoluteManipulation;
                zAxis.Selected = false;
            };

            KeyState.AttachKeyState(absoluteScaleZKeyState, scaleZKeyState, absoluteScaleXKeyState, absoluteScaleYKeyState);
        }

        /// <summary>
        /// Restores all four handles, center last, and clears any selection so no handle stays
        /// highlighted.
        /// </summary>
        protected override void ResetHandles()
        {
            Handles.Clear();
            AddManipulatorHandle(xAxis);
            AddManipulatorHandle(yAxis);
            AddManipulatorHandle(zAxis);
            AddManipulatorHandle(centerBox);

            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
                selectedHandle = null;
            }
        }
        #endregion

        #region Internals
        /// <summary>
        /// Without a view context the gizmo sits at the origin with world axes.
        /// </summary>
        private Matrix34 GetInitialPosition()
        {
            if (CurrentViewContext == null)
            {

                return Matrix34.Identity;
            }
            var worldMatrix = Matrix34.Identity;
            var manipulatedCount = 0;
            // Each editable model overwrites `worldMatrix`, so only the last one counts;
            // `manipulatedCount` records how many qualified.
            foreach (var anim in CurrentAnimationSelection)
            {
                if (!CanManipulatorEdit(anim)) continue;
                var dmPos = anim as IWorldPositionableDataModel;
                if (dmPos == null) continue;
                worldMatrix = dmPos.GetWorldMatrix();
                // Normalising the basis vectors removes the model's scale and keeps only its
                // orientation. For example, A = (2,0,0) becomes (1,0,0), so the handles are not
                // stretched.
                worldMatrix.A = worldMatrix.A.Normalize();
                worldMatrix.B = worldMatrix.B.Normalize();
                worldMatrix.C = worldMatrix.C.Normalize();
                manipulatedCount++;
            }

            // With exactly one model the gizmo takes that model's oriented frame. With zero or
            // several it is an axis-aligned frame at `CalculateCenterPosition`; for example, two
            // models give count 2 and use the center.
            if (manipulatedCount == 1)
            {
                return (worldMatrix);
            }

            return (Matrix34.Translation(CalculateCenterPosition()));
        }

        private void pos_ManipulatorPositionChanged(object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs e)
        {
            // Every model change made in the loop is grouped into one composite command.
            using (CurrentUiChanger.BeginCompositeCommand())
            {
                foreach (var dataModel in EdittingData.Select(data => data as IWorldPositionableDataModel))
                {
                    // A single model, or a left-button drag, is scaled about the gizmo frame.
                    // Otherwise only each model's location is scaled about the frame's translation
                    // `d`.
                    if (EdittingData.Count == 1 || CurrentButton == System.Windows.Input.MouseButton.Left)
                    {
                        CurrentUiPositionChanger.ChangeWorldPosition(dataModel, transformMath.ScaleFromBasis(dataModel.GetWorldMatrix(), e.IncrementalChange, centerPosition));
                    }
                    else
                    {
                        CurrentUiPositionChanger.ChangeWorldPosition(dataModel, transformMath.ScaleLocationFromPoint(dataModel.GetWorldMatrix(), e.IncrementalChange, centerPosition.d));
                    }
                }
            }

            // The gizmo frame is scaled by the same increment about itself so the handles stay
            // with the models. `PostModify` then runs, and `Changed` marks that an edit took
            // place.
            SetPosition(transformMath.ScaleFromBasis(centerPosition, e.IncrementalChange, centerPosition));
            PostModify();

            Changed = true;
        }
        #endregion

        /// <summary>
        /// Registers the model for editing with no extra filtering here.
        /// </summary>
        public override void InitializeEditingData(IBaseDataModel dataModel)
        {
            AddEditingData(dataModel);
        }

        /// <summary>
        /// Empty hook that runs after each handle-driven change, once the gizmo has been moved.
        /// </summary>
        protected virtual void PostModify()
        {
        }
    }
}
