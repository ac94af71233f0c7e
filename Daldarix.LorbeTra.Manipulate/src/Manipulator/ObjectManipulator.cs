using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using Daldarix.UI.Main;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// Object manipulator.
    /// </summary>
    public abstract class ObjectManipulator : Manipulator
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly IManipulateMode _manipulateMode;
        private readonly IUndoRedoManager _undoRedoManager;
        
        private bool forceRelativeSpace = true;
        private IChanges currentChanges;
        protected ManipulatorHandle selectedHandle;
        protected bool isEditing;
        private bool committingChanges;
        protected bool Changed { get; set; }
        protected MouseButton CurrentButton { get; private set; }
        private ICompositeCommandHelper _ongoingCompositeCommand;

        protected KeyState MoveKeyState;
        protected KeyState RotationKeyState;
        protected KeyState ScaleKeyState;

        protected abstract void InitializeKeyStates();
        protected abstract void ResetHandles();
        
        public override IViewBaseContext CurrentViewContext
        {
            get
            {
                return base.CurrentViewContext;
            }

            set
            {
                if (base.CurrentViewContext == value) return;
                base.CurrentViewContext = value;
                currentChanges = CurrentViewContext?.Get<IChanges>();
                foreach (var handle in Handles)
                {
                    handle.CurrentViewContext = value;
                }
            }
        }

        private void BeginCompositeCommand()
        {
            if (_ongoingCompositeCommand == null)
            {
                _ongoingCompositeCommand = this.CurrentUiChanger.BeginCompositeCommand();
            }
        }
        private void EndCompositeCommand()
        {
            _ongoingCompositeCommand?.Dispose();
            _ongoingCompositeCommand = null;
        }

        private void EndCompositeCommandAndUndo()
        {
            var hadCompositeCommand = _ongoingCompositeCommand != null;
            EndCompositeCommand();
            if (hadCompositeCommand)
            {
                _undoRedoManager.UndoSingle();
            }
        }

        private readonly List<IBaseDataModel> edittingData = new List<IBaseDataModel>();
        public IList<IBaseDataModel> EdittingData { get { return edittingData; } }


        /// <summary>
        /// Gets or sets a value indicating whether to force relative space when editing.
        /// By default, all edits will be forced relative to the parent data model.
        /// When false, the relativity is kept and will not reattach to world.
        /// </summary>
        /// <value>
        /// <c>true</c> if force relative space; otherwise, <c>false</c>.
        /// </value>
        public bool ForceRelativeSpace
        {
            get { return forceRelativeSpace; }
            set { forceRelativeSpace = value; }
        }

        private KeyState _currentKeyState;
        protected KeyState CurrentKeyState
        {
            get { return _currentKeyState; }
            set
            {
                _currentKeyState = value;
                Application.Current.Dispatcher.Invoke((Action) (() =>
                {
                    var mainWindow = Application.Current.MainWindow as MainWindow;
                    if (mainWindow != null)
                    {
                        if (_currentKeyState != null)
                        {
                            var control = this.CurrentViewContext.Get<IDrawControlManager>().Current;
                            FocusManager.SetFocusedElement(mainWindow, control);
                        }

                        mainWindow.DisableCameraZoom = mainWindow.DisableShowHideTimeline = _currentKeyState != null;
                    }
                }));
            }
        }

        protected ObjectManipulator(IHierarchicalContext context, IManipulateMode manipulateMode)
            : base(context)
        {
            this._manipulateMode = manipulateMode;
            this._undoRedoManager = context.Get<IUndoRedoManager>();
            this._undoRedoManager.Resetted += (sender, args) =>
            {
                this._ongoingCompositeCommand = null;
            };
        }

        protected List<ManipulatorHandle> Handles { get; } = new List<ManipulatorHandle>();

        /// <summary>
        /// Clears the manipulator handles.
        /// </summary>
        protected void ClearManipulatorHandles()
        {
            Handles.Clear();
            selectedHandle = null;
        }

        /// <summary>
        /// Adds a mesh manipulator handle to the list of handles.
        /// </summary>
        /// <param name="handle">The handle to create.</param>
        protected virtual void AddManipulatorHandle(ManipulatorHandle handle)
        {
            Handles.Add(handle);

            if (CurrentViewContext != null)
            {
                handle.CurrentViewContext = CurrentViewContext;
            }
        }

        protected virtual void AddSelectionsToEdits()
        {
            if (!Active)
            {
                return;
            }

            foreach (var dataModel in CurrentAnimationSelection)
            {
                if (CanManipulatorEdit(dataModel) == false)
                {
                    continue;
                }

                InitializeEditingData(dataModel);
            }
        }

        /// <summary>
        /// Applies the edits.
        /// </summary>
        protected void ApplyEdits()
        {
            DeinitializePositioners();
        }

        /// <summary>
        /// Cancels the edits.
        /// </summary>
        protected void CancelEdits()
        {
            // This will effectively restore where the model was when position editing began.
            DeinitializePositioners();
        }

        /// <summary>
        /// Calculates the center position of all the models selected.
        /// </summary>
        /// <returns>The center position.</returns>
        protected virtual Float3 CalculateCenterPosition()
        {
            Float3 centerPosition = Float3.Origin;

            int count = 0;
            foreach (IBaseDataModel selected in this.CurrentAnimationSelection)
            {
                if (CanManipulatorEdit(selected) == false)
                {
                    continue;
                }

                if (selected is IWorldPositionableDataModel positionable)
                {
                    count++;
                    centerPosition += positionable.GetWorldMatrix().d;
                }
            }

            if (count > 0)
            {
                centerPosition /= count;
            }

            return centerPosition;
        }

        /// <summary>
        /// Calculates the center position from edite the modifying data.
        /// </summary>
        /// <returns>The center position.</returns>
        protected virtual Float3 CalculateCenterPositionFromEdittingData()
        {
            Float3 centerPosition = Float3.Origin;

            int count = 0;
            foreach (IBaseDataModel baseDataModel in edittingData)
            {
                if (baseDataModel is IWorldPositionableDataModel positionable)
                {
                    count++;
                    centerPosition += positionable.GetWorldMatrix().d;
                }
            }

            if (count > 0)
            {
                centerPosition /= count;
            }

            return centerPosition;
        }

        /// <summary>
        /// Gets the eye position of the camera.
        /// </summary>
        /// <returns>The world eye position.</returns>
        protected Float3 GetEyePosition()
        {
            if (CurrentViewContext == null)
            {
                return Float3.Origin;
            }

            var camera = CurrentAnimationCurrents.CurrentCamera;
            if (camera != null)
            {
                return camera.GetWorldMatrix().D;
            }

            return Float3.Origin;
        }

        /// <summary>
        /// Gets the screen plane normal - the camera's look direction.
        /// </summary>
        /// <returns>The screen plane normal.</returns>
        protected Float3 GetScreenPlaneNormal()
        {
            if (CurrentViewContext == null)
            {
                return Float3.YAxis;
            }

            var camera = CurrentAnimationCurrents.CurrentCamera;
            if (camera != null)
            {
                return camera.GetWorldMatrix().c;
            }

            return Float3.YAxis;
        }

        /// <summary>
        /// Determines whether this <see cref="ObjectManipulator"/> can accept dataModel as editing data.
        /// </summary>
        /// <param name="dataModel">The data model to test.</param>
        /// <returns>True if the data model can be edited.</returns>
        public virtual bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            if (dataModel == CurrentAnimationCurrents.CurrentCamera)
            {
                return false;
            }

            if (dataModel is IWorldPositionableDataModel posDataModel && posDataModel.IsLocked)
            {
                return false;
            }

            return true;
        }

        public virtual void OnManipulationSelectionChanged()
        {
        }

        /// <summary>
        /// Handles detaching and attaching the manipulator handles for a specific model.  Prepares for editing.
        /// </summary>
        public virtual void InitializeHandles()
        {
            InitializeKeyStates();
        }

        /// <summary>
        /// Deinitializes the handles.
        /// </summary>
        public virtual void DeinitializeHandles()
        {
        }

        /// <summary>
        /// Initializes the editing data for the given data model.
        /// </summary>
        /// <param name="dataModel">The data model to edit.</param>
        public virtual void InitializeEditingData(IBaseDataModel dataModel)
        {
        }

        /// <summary>
        /// Adds a position for editing.
        /// </summary>
        /// <param name="pos">The data model to add to the list.</param>
        public void AddEditingData(IBaseDataModel pos)
        {
            if (!edittingData.Contains(pos))
            {
                edittingData.Add(pos);
            }
        }


        /// <summary>
        /// Deinitializes the positioners by deinitializing the individual positioners.
        /// </summary>
        public virtual void DeinitializePositioners()
        {
            // Clear the data model after we applied the changes
            edittingData.Clear();
        }

        public override void AutoPickHandle(IDrawControl drawControl)
        {
            int count = 0;
            foreach (IBaseDataModel baseDataModel in this.CurrentAnimationSelection)
            {
                if (CanManipulatorEdit(baseDataModel))
                {
                    count++;
                }
            }

            if (count <= 0)
            {
                return;
            }

            EndCompositeCommandAndUndo();
            CurrentKeyState?.OnExit?.Invoke();
            if (_manipulateMode.CurrentMode == ManipulateModes.Move)
            {
                CurrentKeyState = MoveKeyState;
            }
            else if (_manipulateMode.CurrentMode == ManipulateModes.Rotate)
            {
                CurrentKeyState = RotationKeyState;
            }
            else if (_manipulateMode.CurrentMode == ManipulateModes.Scale)
            {
                CurrentKeyState = ScaleKeyState;
            }
            else if (_manipulateMode.CurrentMode == ManipulateModes.Select)
            {
                CurrentKeyState = null;
            }

            CurrentKeyState?.OnEnter?.Invoke(drawControl);
            context.Get<IFrameQueueing>()?.QueueFrame();
            base.AutoPickHandle(drawControl);
        }

        /// <summary>
        /// Called to draw on screen
        /// </summary>
        /// <param name="pass">The drawing pass requested.</param>
        /// <param name="deviceAdapterContext">The device renderer context.</param>
        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            if (!Active)
            {
                return;
            }

            for (int i = 0; i < Handles.Count; ++i)
            {
                ManipulatorHandle handle = Handles[i];
                if (Changed)
                {
                    if (handle.Selected)
                    {
                        handle.OnDraw(pass, deviceAdapterContext, this);
                    }

                    continue;
                }

                handle.OnDraw(pass, deviceAdapterContext, this);
            }
        }

        /// <summary>
        /// Called when the input registers a key down.
        /// </summary>
        /// <param name="drawControl">The draw control that was used in Manipulate.</param>
        /// <param name="eventArgs">The key event that has been raised.</param>
        /// <returns>bool - Returns true if Handled.</returns>
        public override bool OnKeyDown(IDrawControl drawControl, KeyEventArgs eventArgs)
        {
            var handled = false;
            if (CurrentKeyState != null)
            {
                var newState = CurrentKeyState.OnKeyDown(drawControl, eventArgs);
                if (newState != null)
                {
                    EndCompositeCommandAndUndo();
                    CurrentKeyState.OnExit?.Invoke();
                    CurrentKeyState = newState;
                    CurrentKeyState.OnEnter?.Invoke(drawControl);
                    handled = true;
                }
            }

            if (eventArgs.Key == Key.Escape)
            {
                // The drag is undone first, so the cancel re-seats the handles on the restored pose.
                EndCompositeCommandAndUndo();
                OnCancelEdit();
                context.Get<IFrameQueueing>()?.QueueFrame();
                return true;
            }

            if (handled)
            {
                context.Get<IFrameQueueing>()?.QueueFrame();
            }
            return false;
        }

        /// <summary>
        /// Called when the param manipulator has been set to active.
        /// </summary>
        public override void OnActivate()
        {
            Active = true;

            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
            }

            selectedHandle = null;
            Changed = false;
            isEditing = false;

            ClearManipulatorHandles();
            InitializeHandles();
        }

        /// <summary>
        /// Called when the param manipulator is being deactivated.
        /// </summary>
        public override void OnDeactivate()
        {
            Active = false;

            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
            }

            selectedHandle = null;
            Changed = false;
            isEditing = false;

            DeinitializeHandles();
        }

        /// <summary>
        /// This method is called to start editing the data model selection.
        /// </summary>
        public override void OnBeginEdit()
        {
            // Calculate the positions
            AddSelectionsToEdits();
            if (edittingData.Count == 0)
            {
                return;
            }

            // It was not in edit mode, so start edit mode
            isEditing = true;
            Changed = false;
        }

        public override void OnCommitEdit()
        {
            // Let the positioners process and commit their edits
            if (Active)
            {
                CurrentKeyState?.OnExit?.Invoke();
                CurrentKeyState = null;

                if (Changed)
                {
                    ApplyEdits();
                }
                else
                {
                    // This will set all the positioners back to their 
                    // position before begining this edit cycle.
                    CancelEdits();
                }
            }
            else
            {
                CancelEdits();
            }

            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
            }

            selectedHandle = null;
            Changed = false;
            isEditing = false;
        }

        /// <summary>
        /// 	Gets the first editting data data model (or null).
        /// </summary>
        /// <returns>IBaseDataModel with name of editting data.</returns>
        public IBaseDataModel GetFirstEditingDataDataModel()
        {
            return this.EdittingData?.FirstOrDefault();
        }

        /// <summary>
        /// 	Provides the transform of the item selected.
        /// </summary>
        /// <returns>The Manipulator&apos;s transform.</returns>
        public Matrix34 GetEdittableCenterTransform()
        {
            Matrix34 result = Matrix34.Identity;
            int count = 0;
            foreach (IBaseDataModel dataModel in this.EdittingData)
            {
                if (dataModel is IPartInstanceDataModel mesh)
                {
                    result = mesh.GetMeshWorldMatrix();
                }
                else if (dataModel is IDecalDataModel decal)
                {
                    result = decal.GetMeshWorldMatrix();
                }
                else if (dataModel is IWorldPositionableDataModel posDataModel)
                {
                    result = posDataModel.GetWorldMatrix();
                }
                else if (dataModel is IInventoryPartDataModel sceneAccessor)
                {
                    if (this.CurrentAnimationAssetAccessor.GetAsset(sceneAccessor) is IMeshWrapper meshWrapper)
                    {
                        TextureCoordinateMapping texCoordMapping = meshWrapper.TextureCoordinateMappingSet
                            .GetChannel(meshWrapper.TextureCoordinateMappingSet.GetChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel));
                        result = ((TextureCoordinateMappingProcedural)texCoordMapping).TexGenTransformInverse;
                    }
                }

                ++count;
            }

            return result;
        }

        /// <summary>
        /// Called when the user cancels the editing of the param manipulator.
        /// </summary>
        public override void OnCancelEdit()
        {
            CurrentKeyState?.OnExit?.Invoke();
            CurrentKeyState = null;

            CancelEdits();

            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
            }

            selectedHandle = null;
            Changed = false;
            isEditing = false;
        }

        /// <summary>
        /// Called when a mouse input event has been picked. Return True if the event is handled.
        /// </summary>
        /// <param name="picked">The pickable that was clicked.</param>
        /// <param name="drawControl">The draw control that was used in Draw.</param>
        /// <param name="eventArgs">The input event.</param>
        /// <returns>True if handled.</returns>
        public override bool OnPicked(IPickable picked, IDrawControl drawControl, MouseButtonEventArgs eventArgs)
        {
            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
            }

            selectedHandle = null;

            foreach (ManipulatorHandle handle in Handles)
            {
                if (handle == picked)
                {
                    selectedHandle = handle;
                    selectedHandle.Selected = true;
                }
            }

            if (selectedHandle != null)
            {
                selectedHandle.OnPicked(drawControl, eventArgs);
                CurrentButton = eventArgs.ChangedButton;
                OnBeginEdit();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when the mouse has stopped or hovered over a pickable object.
        /// </summary>
        /// <param name="pickableUnderMouse">The pickable that the mouse is over.</param>
        public override void OnMouseOver(IPickable pickableUnderMouse)
        {
            var oldResult = Handles.Select(h => h.MouseOver).ToList();
            foreach (ManipulatorHandle handle in Handles)
            {
                handle.MouseOver = handle == pickableUnderMouse;
            }

            if (!Handles.Select(h => h.MouseOver).SequenceEqual(oldResult))
            {
                this.CurrentViewContext.Get<IFrameQueueing>().QueueFrame(QueueFrameType.FullRedraw);
            }
        }

        /// <summary>
        /// Called when a mouse up event has occurred.
        /// </summary>
        /// <param name="drawControl">The draw control that was used in Draw.</param>
        /// <param name="eventArgs">The mouse button that was released.</param>
        /// <returns>True if handled.</returns>
        public override bool OnMouseUp(IDrawControl drawControl, MouseButtonEventArgs eventArgs)
        {
            var result = false;
            if (isEditing)
            {
                if (Changed)
                {
                    OnCommitEdit();
                }
                else
                {
                    OnCancelEdit();
                }

                result = true;
            }

            EndCompositeCommand();

            return result;
        }

        /// <summary>
        /// Called when the mouse moves in editting mode.
        /// </summary>
        /// <param name="drawControl">The draw control that was used in Draw.</param>
        /// <param name="eventArgs">The mouse move event details.</param>
        /// <returns>True if handled.</returns>
        public override bool OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs)
        {
            // ManipulatorHandle must be selected if the handle is not null, therefore we
            // don't need to check for the select state here.
            if (selectedHandle != null)
            {
                BeginCompositeCommand();
                committingChanges = true;
                selectedHandle.OnMouseMove(drawControl, eventArgs);
                committingChanges = false;
                return true;
            }

            return false;
        }

        public override bool IsEditingOrCommittingChanges() => committingChanges || edittingData.Count > 0;

        protected class KeyState
        {
            public Key Key;
            public Key ExitKey;
            public ModifierKeys Modifiers;
            public Action<IDrawControl> OnEnter;
            public Action OnExit;
            public List<KeyState> NextStates = new List<KeyState>();
            public KeyState ParentKeyState;

            public KeyState OnKeyDown(IDrawControl drawControl, KeyEventArgs eventArgs)
            {
                if (ExitKey == eventArgs.Key)
                {
                    return ParentKeyState;
                }

                foreach (var state in NextStates)
                {
                    if (state.Key == eventArgs.Key)
                    {
                        if (state.Modifiers == Keyboard.Modifiers || (state.Modifiers & Keyboard.Modifiers) != 0)
                        {
                            return state;
                        }
                    }
                }

                return null;
            }
            
            public static void AttachKeyState(KeyState state, KeyState rootState, params KeyState[] otherRootStates)
            {
                state.NextStates.AddUniqueRange(otherRootStates);
                rootState.NextStates.AddUnique(state);
                rootState.NextStates.AddUniqueRange(otherRootStates);
            }
        }
    }
}
