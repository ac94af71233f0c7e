/*
 * Binds animation-related routed UI commands to handlers that drive playback, move the timeline
 * cursor, create keyframes and rotation or video-texture animations, and toggle the physics
 * manager panel. The constructor stores the injected services and registers each command in the
 * inherited commandBindings collection, and two of those bindings go straight to the timeline view
 * model. Playback and time commands act on the shared playback manager. Creation commands read the
 * current selection, map animation-side models to document models, write changes through the UI
 * changer inside composite commands, and then make the timeline visible. Most can-execute handlers
 * depend on product feature flags and on what is selected, and some log selection counts.
 */
namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Input;

    using Daldarix.Common.Animation.Physics.Interfaces;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.DataModel.Clipboard;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.Selections;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.Playback;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.LocalizationResources.ApplicationLayerResources;
    using Daldarix.Rendering.ApplicationLayer.ViewModels;
    using Daldarix.LorbeTra.Manipulate.Interfaces;
    using Daldarix.UI.Commands;

    [System.Reflection.Obfuscation(Exclude = true)]
    public class AnimationCommandHandlers : CommandHandlersBase
    {
        /// <summary>
        /// Product settings whose FeatureSettings flags, SupportsAnimation and SupportsPhysics,
        /// decide most of the can-execute handlers below.
        /// </summary>
        private readonly IComposerProductSettings _productSettings;

        /// <summary>
        /// Shared playback state: current time, speed, playing or paused, and OverallMaxTime, which
        /// time commands compare against before extending the animation set's Duration.
        /// </summary>
        private readonly IAnimationPlaybackManager animationPlaybackManager;

        /// <summary>
        /// Current selection on the animation side; almost every handler enumerates it and filters
        /// it by interface type with OfType.
        /// </summary>
        private readonly IAnimationSelections animationSelections;

        private readonly IProjectCurrents projectCurrents;

        private readonly IAnimationCurrents animationCurrents;

        /// <summary>
        /// Writes keyframes for one data model at a given time; both keyframe-creation commands
        /// pass the playback manager's CurrentTime.
        /// </summary>
        private readonly IKeyframeCreator keyframeCreator;

        private readonly AnimationTimelineViewModel _animationTimelineViewModel;

        /// <summary>
        /// Applies model changes such as ChangeProperty and AddReference; BeginCompositeCommand
        /// groups the changes made inside each using block into one composite command.
        /// </summary>
        private readonly IUiChanger uiChanger;

        private readonly IUndoRedoChanger undoRedoChanger;

        private readonly IDataProvider documentDataProvider;

        /// <summary>
        /// Maps selected animation-side data models to their document-side counterparts; the
        /// creation commands change those counterparts rather than the selected objects.
        /// </summary>
        private readonly IAnimationDataProvider animationDataProvider;

        /// <summary>
        /// Holds window panel state; the creation commands and the physics manager command set
        /// TimelineVisible so the timeline is shown after they run.
        /// </summary>
        private readonly MainWindowViewModel mainWindowViewModel;

        private readonly IDeletionManager deletionManager;

        /// <summary>
        /// Selection mode; in Material mode, keyframe creation targets the materials of selected
        /// part instances instead of the parts themselves.
        /// </summary>
        private readonly ISelectingMode selectingMode;

        /// <summary>
        /// One logger per class, keyed by the declaring type that reflection resolves when the type
        /// is initialized.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Writes a message to the log file.</summary>
        /// <param name="format">The format of the message.</param>
        /// <param name="args">The args to add to the message.</param>
        public static void Message(string format, params object[] args)
        {
            // Composite formatting: the args fill the numbered placeholders in format. The
            // can-execute handlers use this to log selection counts.
            Logger.InfoFormat(format, args);
        }

        /// <summary>
        /// All fields are assigned before any binding is added, so no handler can run against unset
        /// fields. WPF calls the handlers later, when the routed command events reach the element
        /// that owns these bindings.
        /// </summary>
        public AnimationCommandHandlers(
            IComposerProductSettings productSettings,
            IAnimationPlaybackManager animationPlaybackManager,
            IAnimationSelections animationSelections,
            IProjectCurrents projectCurrents,
            IKeyframeCreator keyframeCreator,
            AnimationTimelineViewModel animationTimelineViewModel,
            IAnimationCurrents animationCurrents,
            IUiChanger uiChanger,
            IUndoRedoChanger undoRedoChanger,
            IDataProvider documentDataProvider,
            IAnimationDataProvider animationDataProvider,
            MainWindowViewModel mainWindowViewModel,
            IDeletionManager deletionManager,
            IPhysicsManager physicsManager,
            ISelectingMode selectingMode)
        {
            this._productSettings = productSettings;
            this.animationDataProvider = animationDataProvider;
            this.documentDataProvider = documentDataProvider;
            this.undoRedoChanger = undoRedoChanger;
            this.uiChanger = uiChanger;
            this.animationCurrents = animationCurrents;
            this.keyframeCreator = keyframeCreator;
            this._animationTimelineViewModel = animationTimelineViewModel;
            this.animationSelections = animationSelections;
            this.projectCurrents = projectCurrents;
            this.animationPlaybackManager = animationPlaybackManager;
            this.mainWindowViewModel = mainWindowViewModel;
            this.deletionManager = deletionManager;
            this.selectingMode = selectingMode;

            // Play resets to the beginning before it plays, while the toggle commands resume from
            // the current time.
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.PlayAnimation, this.ExecutePlayAnimation, this.CanExecuteAnimations));
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.PauseAnimation, this.ExecutePauseAnimation, this.CanExecutePauseAnimation));
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.TogglePlayPauseAnimation,
                    this.ExecuteTogglePlayPauseAnimation,
                    this.CanExecuteAnimations));
            // The presentation-mode toggle also changes which timeline animations are visible
            // before it starts playing.
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.PresentationModeTogglePlayPauseAnimation,
                    this.ExecutePresentationTogglePlayPauseAnimation,
                    this.CanExecuteAnimations));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.TogglePlayPauseReverseAnimation,
                    this.ExecuteTogglePlayPauseReverseAnimation,
                    this.CanExecuteAnimations));
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.MoveToBeginning, this.ExecuteMoveToBeginning, this.CanExecuteAnimations));
            this.commandBindings.Add(
                new CommandBinding(AnimationCommands.MoveToEnd, this.ExecuteMoveToEnd, this.CanExecuteAnimations));
            // Stop and Pause have their own can-execute handlers that require playback to be
            // running. The other playback commands need only the animation feature flag.
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.StopAnimation, this.ExecuteStopAnimation, this.CanExecuteStopAnimation));

            // The speed and set-time commands read their value from a string CommandParameter
            // parsed as a double. MoveAnimationTimeBy parses its parameter the same way but falls
            // back to a fixed offset.
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.SetAnimationPlaybackSpeed,
                    this.ExecuteSetAnimationPlaybackSpeed,
                    this.CanExecuteAnimations));
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.MultiplyAnimationPlaybackSpeed,
                    this.ExecuteMultiplyAnimationPlaybackSpeed,
                    this.CanExecuteAnimations));
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.MoveAnimationTimeBy,
                    this.ExecuteMoveAnimationTime,
                    this.CanExecuteAnimations));
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.MoveAnimationTimeForwardBy,
                    this.ExecuteMoveAnimationTimeForward,
                    this.CanExecuteAnimations));
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.MoveAnimationTimeBackwardBy,
                    this.ExecuteMoveAnimationTimeBackward,
                    this.CanExecuteAnimations));
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.SetAnimationTimeTo,
                    this.ExecuteSetAnimationTime,
                    this.CanExecuteAnimations));

            // Keyframing the selection and keyframing the camera have separate can-execute rules.
            // The camera command falls back to keyframing the selection when other objects are
            // selected.
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.CreateKeyframeForSelection,
                    this.ExecuteCreateKeyframeForSelection,
                    this.CanExecuteCreateKeyframeForSelection));
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.CreateKeyframeForCurrentCamera,
                    this.ExecuteCreateKeyframeForCurrentCamera,
                    this.CanExecuteCreateKeyframeForCurrentCamera));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.CreateRotationAnimationForSelection,
                    this.ExecuteCreateRotationAnimationForSelection,
                    this.CanExecuteCreateRotationAnimationForSelection));
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.CreateFocalRotationAnimationForSelection,
                    this.ExecuteCreateFocalRotationAnimationForSelection,
                    this.CanExecuteCreateFocalRotationAnimationForSelection));
            // No can-execute handler is given. A WPF CommandBinding with only an Executed handler
            // reports the command as executable.
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationCommands.CreateVideoTextureAnimation,
                    this.CreateVideoTextureAnimation));

            // The physics manager toggle depends on SupportsPhysics instead of SupportsAnimation.
            this.commandBindings.Add(new CommandBinding(AnimationCommands.ShowPhysicsManager, this.HandleShowPhysicsManager, this.CanShowPhysicsManager));

            // These bindings take method groups from the timeline view model, so that view model
            // must be non-null when the constructor runs, or a NullReferenceException is thrown
            // here.
            this.commandBindings.Add(new CommandBinding(AnimationCommands.AddAnimationsToNewGroup, _animationTimelineViewModel.AddSelectionsToNewGroup, _animationTimelineViewModel.CanAddSelectionsToNewGroup));
            this.commandBindings.Add(new CommandBinding(AnimationCommands.UnGroupSelectedAnimations, _animationTimelineViewModel.UngroupSelectedAnimations, _animationTimelineViewModel.CanUngroup ));
            
        }

        /// <summary>
        /// Checks run in order. First, any selected inventory material without a Material disables
        /// the command at once. Next, the animation feature must be on and at least one animatable
        /// object selected. Finally, outside Material mode, or when a camera or light is selected,
        /// any animatable selection whose rotation animation can be reached from the current
        /// animation set disables it. Example: two animatable parts selected, one with a reachable
        /// rotation, mode not Material; the count is 2, but the rotation check gives false.
        /// </summary>
        private void CanExecuteCreateKeyframeForSelection(object sender, CanExecuteRoutedEventArgs e)
        {
            // Read once, so every lambda below tests reachability against the same animation set.
            var currentAnimationSet = this.animationCurrents.CurrentAnimationSet;

            // Returning early leaves CanExecute false no matter what the feature flag says.
            foreach (IInventoryMaterialDataModel inventoryMaterialDataModel in this.animationSelections.OfType<IInventoryMaterialDataModel>())
            {
                if (inventoryMaterialDataModel.Material == null)
                {
                    e.CanExecute = false;
                    return;
                }
            }

            e.CanExecute = this._productSettings.FeatureSettings.SupportsAnimation;

            // This count is logged and must be positive. Non-animatable selections are ignored
            // here.
            int selectionKeyframableCount = this.animationSelections.OfType<IAnimatableDataModel>().Count();

            Message(ApplicationLayerResource.ACH_Keyframe_option_selection_Message, selectionKeyframableCount);
            e.CanExecute = e.CanExecute && (selectionKeyframableCount > 0);

            // In Material mode with no camera or light selected, rotation animations on the
            // selection do not block keyframing.
            if (this.selectingMode.CurrentMode != SelectingModes.Material || this.animationSelections.OfType<ICameraDataModel>().Any() || this.animationSelections.OfType<ILightDataModel>().Any())
            {
                e.CanExecute = e.CanExecute && !this.animationSelections.OfType<IAnimatableDataModel>().Any(
                                   x => x.Animations.OfType<IRotationAnimationDataModel>().Any(
                                       anim => currentAnimationSet.CanReach(anim)));
            }
        }

        /// <summary>
        /// Builds the target set from the selection, keyframes every animatable target at the
        /// current playback time inside one composite command, and then shows the timeline. The
        /// three branches below choose different targets depending on whether inventory materials
        /// are selected and on the selection mode.
        /// </summary>
        private void ExecuteCreateKeyframeForSelection(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<IBaseDataModel> allSelection;
            if (this.animationSelections != null && this.animationSelections.Any(x => x is IInventoryMaterialDataModel))
            {
                // Inventory materials plus the materials of selected part instances. Example:
                // selecting material M and a part whose Material is the same object M yields M
                // once, because Union compares items with default equality.
                allSelection = (from selected in this.animationSelections where selected is IInventoryMaterialDataModel select selected).Union(
                    
                    (from selected in this.animationSelections where selected is IPartInstanceDataModel where(selected as IPartInstanceDataModel).Material != null select (selected as IPartInstanceDataModel).Material)
                    ).Distinct();
            }
            else if (this.selectingMode.CurrentMode == SelectingModes.Material)
            {
                if (this.animationSelections != null)
                {
                    if (this.animationSelections.OfType<IPartInstanceDataModel>().Any())
                    {
                        // Each selected part instance is replaced by its material, so the keyframe
                        // records the material's state rather than the part's.
                        allSelection = this.animationSelections.Where(selected => selected is IPartInstanceDataModel).Select(selected => (selected as PartInstanceDataModel).Material);
                    }
                    else
                    {
                        // With no part instances selected, Material mode falls back to the same
                        // filtering as the default branch.
                        allSelection = this.animationSelections.Where(selected => !(selected is IInventoryMaterialDataModel));
                    }
                }
                else
                {
                    allSelection = null;
                }
            }
            else
            {
                // Inventory materials are keyframed only through the first branch, so they are
                // filtered out here.
                allSelection = this.animationSelections.Where(selected => !(selected is IInventoryMaterialDataModel));
            }

            // One composite command wraps the updates for all models, so they form one step
            // instead of one per model.
            using (this.uiChanger.BeginCompositeCommand())
            {
                foreach (var dataModel in allSelection.OfType<IAnimatableDataModel>())
                {
                    // Models in the target set that are not IAnimatableDataModel are skipped by
                    // OfType. The out result is discarded.
                    this.keyframeCreator.UpdateAnimatedDataModelAtTime(dataModel, this.animationPlaybackManager.CurrentTime, out _);
                }
            }
            // The setter is guarded so TimelineVisible is written only when it is currently false.
            if (!this.mainWindowViewModel.TimelineVisible)
            {
                this.mainWindowViewModel.TimelineVisible = true;
            }
        }

        /// <summary>
        /// With nothing selected, the command targets the current camera. It is allowed when the
        /// feature is on, a current camera exists, and the animation-side camera has no rotation
        /// animation reachable from the current set. With a camera selected, the first selected
        /// camera must map to a document camera and have no reachable rotation animation. Any other
        /// non-empty selection enables it.
        /// </summary>
        private void CanExecuteCreateKeyframeForCurrentCamera(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this._productSettings.FeatureSettings.SupportsAnimation;
            var currentAnimationSet = this.animationCurrents.CurrentAnimationSet;
            if (!this.animationSelections.Any())
            {
                // The null-conditional operator yields 0 when there is no current camera; the
                // count is only logged.
                int nCameraAnimations = this.projectCurrents.CurrentCamera?.Animations.Count() ?? 0;
                Message(ApplicationLayerResource.ACH_Keyframe_option_camera_Message, nCameraAnimations);
                // The null test comes before the rotation test, so && skips the rotation test when
                // there is no project camera.
                e.CanExecute = e.CanExecute && this.projectCurrents.CurrentCamera != null && !this.animationCurrents.CurrentCamera.Animations.OfType<IRotationAnimationDataModel>().Any(
                                                 anim => currentAnimationSet.CanReach(anim));
                return;
            }
            if (this.animationSelections.OfType<ICameraDataModel>().Any())
            {
                // Only the first selected camera is considered, even if several are selected.
                ICameraDataModel animationCamera = this.animationSelections.OfType<ICameraDataModel>().First();
                ICameraDataModel associatedCamera = this.animationDataProvider.GetMappedDataModelAnimationToDocument<ICameraDataModel>(animationCamera);

                // A null mapping means the selected camera has no document counterpart, so the
                // command is disabled.
                if (associatedCamera == null)
                {
                    e.CanExecute = false;
                    return;
                }

                // The count from the document camera is only logged; the rotation check that
                // follows uses the animation-side camera.
                int nCameraAnimations = associatedCamera.Animations.Count();
                Message(ApplicationLayerResource.ACH_Keyframe_option_camera_Message, nCameraAnimations);
                e.CanExecute = e.CanExecute && !animationCamera.Animations.OfType<IRotationAnimationDataModel>().Any(
                                   anim => currentAnimationSet.CanReach(anim));
            }
            else
            {
                // A selection without cameras enables the command, because execution then
                // delegates to keyframing the selection.
                e.CanExecute = true;
            }
        }

        private void ExecuteCreateKeyframeForCurrentCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // Example: with selection [part A], keyframing goes through the selection path. With
            // an empty selection, or one that contains the current camera, only the current camera
            // is keyframed.
            if (this.animationSelections.Any() && !this.animationSelections.Contains(this.animationCurrents.CurrentCamera))
            {
                this.ExecuteCreateKeyframeForSelection(sender, e);
                return;
            }

            // One composite command even for a single model, matching the selection path.
            using (this.uiChanger.BeginCompositeCommand())
            {                
                this.keyframeCreator.UpdateAnimatedDataModelAtTime(this.animationCurrents.CurrentCamera, this.animationPlaybackManager.CurrentTime, out _);
            }
            if (!this.mainWindowViewModel.TimelineVisible)
            {
                this.mainWindowViewModel.TimelineVisible = true;
            }
        }

        /// <summary>
        /// Stricter than the keyframe rule: any animation of any type that can be reached from the
        /// current set, on any animatable selection, disables the command in every selection mode.
        /// </summary>
        private void CanExecuteCreateRotationAnimationForSelection(object sender, CanExecuteRoutedEventArgs e)
        {
            foreach (IInventoryMaterialDataModel inventoryMaterialDataModel in this.animationSelections.OfType<IInventoryMaterialDataModel>())
            {
                if (inventoryMaterialDataModel.Material == null)
                {
                    e.CanExecute = false;
                    return;
                }
            }

            e.CanExecute = this._productSettings.FeatureSettings.SupportsAnimation;

            int count = this.animationSelections.OfType<IAnimatableDataModel>().Count();
            Message(ApplicationLayerResource.ACH_Rotation_option_camera_Message, count);
            e.CanExecute = e.CanExecute && (count > 0);

            var currentAnimationSet = this.animationCurrents.CurrentAnimationSet;
            e.CanExecute = e.CanExecute && !this.animationSelections.OfType<IAnimatableDataModel>().Any(
                               x => x.Animations.Any(anim => currentAnimationSet.CanReach(anim)));
        }

        /// <summary>
        /// Counts only aimable selections, because a focal rotation turns around an aim target.
        /// Existing animations are not checked here.
        /// </summary>
        private void CanExecuteCreateFocalRotationAnimationForSelection(object sender, CanExecuteRoutedEventArgs e)
        {
            foreach (IInventoryMaterialDataModel inventoryMaterialDataModel in this.animationSelections.OfType<IInventoryMaterialDataModel>())
            {
                if (inventoryMaterialDataModel.Material == null)
                {
                    e.CanExecute = false;
                    return;
                }
            }

            e.CanExecute = this._productSettings.FeatureSettings.SupportsAnimation;

            int count = this.animationSelections.OfType<IAimableDataModel>().Count();
            Message(ApplicationLayerResource.ACH_Focal_rotation_aimables_Message, count);
            e.CanExecute = e.CanExecute && (count > 0);
        }
        private void ExecuteCreateRotationAnimationForSelection(object sender, ExecutedRoutedEventArgs e)
        {
            this.CreateRotationAnimationForSelection(false);
        }

        /// <summary>
        /// Enabled when the selection holds at least one video texture model.
        /// </summary>
        private void CanCreateVideoTextureAnimation(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.animationSelections.OfType<IVideoTextureDataModel>().Any();
        }

        private void ExecuteCreateFocalRotationAnimationForSelection(object sender, ExecutedRoutedEventArgs e)
        {
            this.CreateRotationAnimationForSelection(true);
        }

        /// <summary>
        /// For each selection that is both positionable and animatable, the mapped document model
        /// gets a new rotation animation. The animation is added to the current animation set and
        /// to the model inside one composite command per model. Example: two selected parts produce
        /// two animations and two composite commands. asAroundFocalPoint sets RotateAroundAimTarget
        /// and picks the name suffix.
        /// </summary>
        private void CreateRotationAnimationForSelection(bool asAroundFocalPoint)
        {
            foreach (
                var dataModel in
                    this.animationSelections.OfType<IPositionableDataModel>().OfType<IAnimatableDataModel>())
            {
                // The name and the Animations reference come from the mapped document model, not
                // from the selected animation-side object.
                var existingDataModel = this.animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimatableDataModel>(dataModel);
                // Duration 5 is in the same units as CurrentTime. TotalRotation is 2π radians,
                // about 6.283, which is one full turn.
                var rotationAnimationDataModel = new RotationAnimationDataModel
                {
                    Name = asAroundFocalPoint ? existingDataModel.Name + " Focus Rotation Animation" : existingDataModel.Name + " Rotation Animation",
                    Duration = 5f,
                    TotalRotation = (float) Math.PI * 2.0f,
                    RotateAroundAimTarget = asAroundFocalPoint
                };
                // The owning set comes from projectCurrents, while the can-execute reachability
                // checks use animationCurrents.
                var animationSetDataModel = this.projectCurrents.CurrentAnimationSet;
                using (this.uiChanger.BeginCompositeCommand())
                {
                    // Two references are added, one from the set and one from the model, and both
                    // go in the same composite command so they are applied together.
                    this.uiChanger.AddReference(animationSetDataModel, "Animations", rotationAnimationDataModel);
                    this.uiChanger.AddReference(existingDataModel, "Animations", rotationAnimationDataModel);
                }
            }
            if (!this.mainWindowViewModel.TimelineVisible)
            {
                this.mainWindowViewModel.TimelineVisible = true;
            }
        }

        /// <summary>
        /// For each selected video texture, its document model gets one video texture animation
        /// whose Duration is taken from the texture. If the model already has one, a null sender
        /// skips that model and leaves it unchanged. A non-null sender deletes the existing ones
        /// and creates a replacement. The new animation is added to the current set and to the
        /// model inside one composite command.
        /// </summary>
        public void CreateVideoTextureAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var dataModel in
                    this.animationSelections.OfType<IVideoTextureDataModel>().OfType<IAnimatableDataModel>())
            {
                var existingDataModel = this.animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimatableDataModel>(dataModel);
                if (existingDataModel.Animations.OfType<VideoTextureAnimationDataModel>().Any())
                {
                    if (sender == null)
                    {
                        // A null sender marks a call that is not from the UI; existing animations
                        // are then kept and no duplicate is added.
                        continue;//Skip if auto-generated from the materials rendering goes through
                    }
                    var textureAnimations =
                        existingDataModel.Animations.OfType<VideoTextureAnimationDataModel>();

                    if (textureAnimations.OfType<VideoTextureAnimationDataModel>().Any())
                    {
                        // The deletion runs before the new animation is created, so the new
                        // animation is not part of the set being deleted.
                        this.deletionManager.Delete(textureAnimations, false);
                    }
                }

                // Duration is read through a cast to IVideoTextureDataModel, which the OfType
                // filter above guarantees.
                var videoTextureAnimationDataModel = new VideoTextureAnimationDataModel
                {
                    Name = existingDataModel.Name + " Video Texture Animation",
                    Duration = (dataModel as IVideoTextureDataModel).Duration
                };
                var animationSetDataModel = this.projectCurrents.CurrentAnimationSet;
                using (this.uiChanger.BeginCompositeCommand())
                {
                    this.uiChanger.AddReference(animationSetDataModel, "Animations", videoTextureAnimationDataModel);
                    this.uiChanger.AddReference(existingDataModel, "Animations", videoTextureAnimationDataModel);
                }                
            }
            if (!this.mainWindowViewModel.TimelineVisible)
            {
                this.mainWindowViewModel.TimelineVisible = true;
            }
        }

        /// <summary>Called when the SetAnimationTimeTo command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteSetAnimationTime(object sender, ExecutedRoutedEventArgs e)
        {
            // double.TryParse uses the current culture, so the decimal separator that is accepted
            // depends on the locale.
            if (double.TryParse((string) e.Parameter, out double p))
            {
                var newTime = (float) p;
                if (this.animationPlaybackManager.OverallMaxTime < newTime)
                {
                    this.uiChanger.ChangeProperty(
                        this.projectCurrents.CurrentAnimationSet, "Duration", newTime);
                }

                this.animationPlaybackManager.CurrentTime = newTime;
            }
            else
            {
                const string message = "Incorrectly supplied parameter to AnimationCommands.SetAnimationPlaybackSpeed; must be a double.";
                throw new ApplicationException(message);
            }
        }

        /// <summary>Called when the MoveAnimationTimeBackwardBy command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteMoveAnimationTimeBackward(object sender, ExecutedRoutedEventArgs e)
        {
            this.MoveTimeBy(-1.0f);
        }

        /// <summary>Called when the MoveAnimationTimeForwardBy command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteMoveAnimationTimeForward(object sender, ExecutedRoutedEventArgs e)
        {
            this.MoveTimeBy(1.0f);
        }

        /// <summary>Called when the MoveAnimationTimeBy command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteMoveAnimationTime(object sender, ExecutedRoutedEventArgs e)
        {
            // The offset defaults to 1 when parsing fails; a null parameter also makes TryParse
            // return false and so uses the default.
            var time = 1.0f;
            if (double.TryParse((string) e.Parameter, out double p))
            {
                time = (float) p;
            }

            this.MoveTimeBy(time);
        }

        /// <summary>
        /// Shared by the three move commands. Negative results are clamped to 0, and the duration
        /// is extended as in ExecuteSetAnimationTime. Example: 0.4 − 1 = −0.6 becomes 0. At 9.5
        /// with max 10, adding 1 gives 10.5, so Duration becomes 10.5.
        /// </summary>
        private void MoveTimeBy(float offset)
        {
            var newTime = this.animationPlaybackManager.CurrentTime + offset;
            if (newTime < 0)
            {
                newTime = 0;
            }

            // Duration changes through the UI changer, while CurrentTime is set directly on the
            // playback manager.
            if (this.animationPlaybackManager.OverallMaxTime < newTime)
            {
                this.uiChanger.ChangeProperty(
                    this.projectCurrents.CurrentAnimationSet, "Duration", newTime);
            }

            this.animationPlaybackManager.CurrentTime = newTime;
        }

        /// <summary>Called when the SetAnimationPlaybackSpeed command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteSetAnimationPlaybackSpeed(object sender, ExecutedRoutedEventArgs e)
        {
            if (double.TryParse((string) e.Parameter, out double p))
            {
                // Negative speeds are what the reverse toggle uses, so this command can also set
                // the direction.
                this.animationPlaybackManager.Speed = (float) p;
            }
            else
            {
                const string message = "Incorrectly supplied parameter to AnimationCommands.SetAnimationPlaybackSpeed; must be a double.";
                throw new ApplicationException(message);
            }
        }

        /// <summary>Called when the MultiplyAnimationPlaybackSpeed command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteMultiplyAnimationPlaybackSpeed(object sender, ExecutedRoutedEventArgs e)
        {
            if (double.TryParse((string) e.Parameter, out double p))
            {
                // Example: speed 2 with parameter "0.5" gives 1; parameter "-1" reverses the
                // direction and keeps the magnitude.
                this.animationPlaybackManager.Speed = this.animationPlaybackManager.Speed * (float) p;
            }
            else
            {
                const string message = "Incorrectly supplied parameter to AnimationCommands.SetAnimationPlaybackSpeed; must be a double.";
                throw new ApplicationException(message);
            }
        }

        /// <summary>Called when the StopAnimation command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteStopAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            // Stop, then Reset, which is also the only call MoveToBeginning makes.
            this.animationPlaybackManager.Stop();
            this.animationPlaybackManager.Reset();
        }

        /// <summary>Called when the StopAnimation command can potentially be executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void CanExecuteStopAnimation(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this._productSettings.FeatureSettings.SupportsAnimation &&
                           this.animationPlaybackManager.IsPlaying;
        }

        /// <summary>Called when the MoveToBeginning command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteMoveToBeginning(object sender, ExecutedRoutedEventArgs e)
        {
            this.animationPlaybackManager.Reset();
        }

        /// <summary>Called when the MoveToEnd command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteMoveToEnd(object sender, ExecutedRoutedEventArgs e)
        {
            // The end target depends on the workspace: WorkspaceMaxTime when the timeline
            // workspace is enabled, otherwise the full Duration, each cast to float.
            this.animationPlaybackManager.CurrentTime =
                this._animationTimelineViewModel.IsTimelineWorkspaceEnabled ? (float)this._animationTimelineViewModel.WorkspaceMaxTime : (float)this._animationTimelineViewModel.Duration;
        }

        /// <summary>Called when the TogglePlayPauseAnimation command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteTogglePlayPauseAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            // If playing, this pauses. Otherwise it forces the speed to be non-negative and plays
            // from the current time. Example: speed −2 becomes 2.
            if (this.animationPlaybackManager.IsPlaying)
            {
                this.animationPlaybackManager.Pause();
            }
            else
            {
                if (this.animationPlaybackManager.Speed < 0)
                {
                    this.animationPlaybackManager.Speed = this.animationPlaybackManager.Speed * -1;
                }

                this.animationPlaybackManager.Play();
            }
        }

        /// <summary>Called when the PresentationModeTogglePlayPauseAnimation command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecutePresentationTogglePlayPauseAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            // Before playing, each timeline animation is made visible exactly when it is selected.
            // If none is selected, all are selected and made visible. Example: three animations
            // with one selected show only that one; none selected shows all three.
            if (this.animationPlaybackManager.IsPlaying)
            {
                this.animationPlaybackManager.Pause();
            }
            else
            {
                if (this.animationPlaybackManager.Speed < 0)
                {
                    this.animationPlaybackManager.Speed = this.animationPlaybackManager.Speed * -1;
                }
                // Stays true only if no animation in the recursive list is selected.
                var any = true; 
                foreach (var t in this._animationTimelineViewModel.CurrentAnimationsRecursive)
                {
                    if (t.IsSelected)
                        any = false;
                    t.IsVisible = t.IsSelected;

                }

                if (any)
                {
                    foreach (var animationViewModel in this._animationTimelineViewModel
                        .CurrentAnimationsRecursive)
                        animationViewModel.IsSelected = animationViewModel.IsVisible = true;
                }

                this.animationPlaybackManager.Play();
            }


        }

        /// <summary>Called when the TogglePlayPauseReverseAnimation command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteTogglePlayPauseReverseAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            // Mirror of the forward toggle: the speed is forced to be non-positive before playing.
            // Example: 1.5 becomes −1.5, and 0 stays 0.
            if (this.animationPlaybackManager.IsPlaying)
            {
                this.animationPlaybackManager.Pause();
            }
            else
            {
                if (this.animationPlaybackManager.Speed > 0)
                {
                    this.animationPlaybackManager.Speed = this.animationPlaybackManager.Speed * -1;
                }

                this.animationPlaybackManager.Play();
            }
        }

        /// <summary>Called when the PauseAnimation command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecutePauseAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            this.animationPlaybackManager.Pause();
        }

        /// <summary>Called when the PauseAnimation command can potentially be executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void CanExecutePauseAnimation(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this._productSettings.FeatureSettings.SupportsAnimation &&
                           this.animationPlaybackManager.IsPlaying;
        }

        /// <summary>Called when the PlayAnimation command is executed.</summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecutePlayAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            // Reset first, so Play always restarts from the beginning.
            this.animationPlaybackManager.Reset();
            this.animationPlaybackManager.Play();
        }

        /// <summary>
        /// Shared can-execute for every command that only needs the animation feature flag.
        /// </summary>
        private void CanExecuteAnimations(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this._productSettings.FeatureSettings.SupportsAnimation;
        }

        private void CanShowPhysicsManager(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this._productSettings.FeatureSettings.SupportsPhysics;
        }

        private void HandleShowPhysicsManager(object sender, ExecutedRoutedEventArgs e)
        {
            // The target state is computed first. Opening the physics manager also shows the
            // timeline, and closing it leaves the timeline as it is.
            bool physicsManagerOpen = !this.mainWindowViewModel.PhysicsManagerOpen;
            
            
            if (physicsManagerOpen && !this.mainWindowViewModel.TimelineVisible)
            {
                this.mainWindowViewModel.TimelineVisible = true;
            }
            this.mainWindowViewModel.PhysicsManagerOpen = physicsManagerOpen;
        }
    }
}
