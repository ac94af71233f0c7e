/*
 * Binds the animation timeline's WPF routed commands to handlers that delete, duplicate, edit,
 * hide and show keyframes and animations, and that copy tangent, tension and ease settings from
 * one keyframe to another. Each handler reads the timeline view model's current selection. Edits
 * to document data go through the changer, and several of them are grouped inside a composite
 * command block. The bindings are built once in the constructor and then attached to, or detached
 * from, any framework element that should route these commands. Two fields carry state between
 * calls: copied keyframe data from copy to paste, and the previous frame found by the
 * show-previous query and then used by its execute handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.Manage;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI;

namespace Daldarix.Common.Animation.AnimationUi.Commands
{
    /// <summary>
    /// Holds one CommandBinding per timeline command and the handlers behind them; every handler
    /// works on the same timeline view model passed to the constructor.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class AnimationTimelineCommandHandlers
    {
        private readonly IAnimationTimelineViewModel animationTimelineViewModel;
        private readonly IDeletionManager deletionManager;
        private readonly IAnimationDataProvider dataProvider;
        private readonly IDataProvider documentDataProvider;
        private readonly IUndoRedoDataProvider undoRedoDataProvider;
        private readonly IUiChanger changer;
        /// <summary>
        /// Keyframe data model captured by Copy Settings and read by Paste Settings; it is a
        /// reference to the live model, not a snapshot, so later edits to the source keyframe show
        /// up at paste time.
        /// </summary>
        private IAnimationKeyframeDataModel _keyframeData;
        /// <summary>
        /// Set only by CanExecuteShowPreviousKeyframe and read by ExecuteShowPreviousKeyframe, so
        /// the execute handler depends on the latest can-execute query for the current selection.
        /// </summary>
        private IKeyframeViewModel _prevFrame;
        /// <summary>
        /// ArrayList so the whole set can be passed to CommandBindingCollection.AddRange, which
        /// takes an ICollection.
        /// </summary>
        private readonly ArrayList commandBindings = new ArrayList();

        public AnimationTimelineCommandHandlers(IAnimationTimelineViewModel animationTimelineViewModel, IAnimationDataProvider dataProvider,
            IUiChanger changer, IDeletionManager deletionManager,
            IDataProvider documentDataProvider, IUndoRedoDataProvider undoRedoDataProvider)
        {
            this.animationTimelineViewModel = animationTimelineViewModel;
            this.documentDataProvider = documentDataProvider;
            this.deletionManager = deletionManager;
            this.dataProvider = dataProvider;
            this.changer = changer;
            this.undoRedoDataProvider = undoRedoDataProvider;

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.DeleteAnimations,
                    this.ExecuteDeleteAnimation,
                    this.CanExecuteDeleteAnimation));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.DeleteKeyframes,
                    this.ExecuteDeleteKeyframe,
                    this.CanExecuteDeleteKeyframe));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.EditAnimations,
                    this.ExecuteEditAnimation,
                    this.CanExecuteEditAnimation));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.EditKeyframes,
                    this.ExecuteEditKeyframe,
                    this.CanExecuteEditKeyframe));

            // No can-execute handler is given for Reset Speed or Zoom To Timeline, so WPF treats
            // these two commands as always executable wherever the binding is reached.
            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.ResetSpeed,
                    ExecuteResetSpeed));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.ZoomToTimeline,
                    ExecuteZoomToTimeline));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.DuplicateKeyframes,
                    this.ExecuteDuplicateKeyframes,
                    this.CanExecuteDuplicateKeyframes));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.CopySettings,
                    this.ExecuteCopySettings,
                    this.CanExecuteCopySettings));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.PasteSettings,
                    this.ExecutePasteSettings,
                    this.CanExecutePasteSettings));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.HideShowKeyframes,
                    this.ExecuteHideShowKeyframes,
                    this.CanExecuteHideShowKeyframes));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.ShowPreviousKeyframe,
                    this.ExecuteShowPreviousKeyframe,
                    this.CanExecuteShowPreviousKeyframe));

            this.commandBindings.Add(
                new CommandBinding(
                    AnimationTimelineCommands.ShowAllKeyframes,
                    this.ExecuteShowAllKeyframes,
                    this.CanExecuteShowAllKeyframes));
        }

        #region Command ExecuteCanExecute

        /// <summary>
        /// Edit Keyframes and Edit Animations both just open the shared edit panel; they differ
        /// only in which selection enables them.
        /// </summary>
        private void ExecuteEditKeyframe(object sender, ExecutedRoutedEventArgs e)
        {
            animationTimelineViewModel.IsEditPanelOpen = true;
        }

        private void CanExecuteEditKeyframe(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = animationTimelineViewModel.SelectedKeyframes.Count > 0;
        }

        private void ExecuteEditAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            animationTimelineViewModel.IsEditPanelOpen = true;
        }

        private void CanExecuteEditAnimation(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = animationTimelineViewModel.SelectedAnimations.Count > 0;
        }

        /// <summary>
        /// Channel-set keyframes and camera-switch keyframes are removed by dropping the reference
        /// from their parent animation's keyframe collection, not by deleting them directly; other
        /// selected keyframe types are ignored.
        /// </summary>
        private void ExecuteDeleteKeyframe(object sender, ExecutedRoutedEventArgs e)
        {
            // remove keyframes by removing them from their respective animations
            foreach (
                var selectedKeyframe in
                animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>())
            {
                // get keyframe
                IAnimationKeyframeDataModel keyFrame =
                    dataProvider.GetMappedDataModelAnimationToDocument<IAnimationKeyframeDataModel>
                        (selectedKeyframe.AnimationKeyframeDataModel);

                // get keyframedAnimation
                Guid parentAnimationGuid = selectedKeyframe.AnimationGuid;
                // The parent is looked up by the keyframe's animation Guid in the recursive
                // animation list, so nested animations are found; First throws if no animation
                // matches.
                KeyframeAnimationViewModel parentAnimation =
                    animationTimelineViewModel.CurrentAnimationsRecursive.OfType<KeyframeAnimationViewModel>()
                        .First(x => x.Guid == parentAnimationGuid);

                // remove reference
                changer.RemoveReference(parentAnimation.AnimationDataModel, "AnimationKeyframes", keyFrame);
            }

            foreach (
                CameraSwitchKeyframeVm cameraSwitchKeyframeVm in
                animationTimelineViewModel.SelectedKeyframes.OfType<CameraSwitchKeyframeVm>())
            {
                // Camera sequences are looked up in CurrentAnimations, not the recursive list, and
                // removal uses the "Keyframes" property rather than "AnimationKeyframes".
                CameraSequenceAnimationViewModel parentAnimation =
                    animationTimelineViewModel.CurrentAnimations.OfType<CameraSequenceAnimationViewModel>()
                        .First(x => x.Guid == cameraSwitchKeyframeVm.AnimationGuid);


                changer.RemoveReference(parentAnimation.CameraSequenceAnimationDataModel, "Keyframes",
                                        cameraSwitchKeyframeVm.KeyFrame);
            }

            // Clearing the selection afterwards stops later commands from acting on keyframes that
            // are no longer in any animation.
            animationTimelineViewModel.SelectedKeyframes.Clear();
        }

        private void CanExecuteDeleteKeyframe(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().Any()
                ||
                animationTimelineViewModel.SelectedKeyframes.OfType<CameraSwitchKeyframeVm>().Any();
        }

        /// <summary>
        /// Deletes the selected animations and, for video texture animations, also every other
        /// animation of the same video texture, and detaches that texture from its part; all
        /// changes run inside one composite command.
        /// </summary>
        private void ExecuteDeleteAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            using (this.changer.BeginCompositeCommand())
            {
                // get AnimationDataModel instances
                IEnumerable<IAnimationDataModel> animations = animationTimelineViewModel.SelectedAnimations.Select(
                    animationViewModel =>
                    dataProvider.GetMappedDataModelAnimationToDocument<IAnimationDataModel>(
                        animationViewModel.AnimationDataModel));

                // remove video texture
                IEnumerable<IVideoTextureDataModel> videoTextures =
                    animations.Where(
                        animationDataModel =>
                        animationDataModel is IVideoTextureAnimationDataModel).Select(
                            (animationDataModel) =>
                            undoRedoDataProvider.Project.WhoPointsAt(animationDataModel).FirstOrDefault() as
                            IVideoTextureDataModel);

                // videoTextures was built from the original animations sequence, so reassigning
                // animations inside this loop does not change what is iterated here; a null from
                // FirstOrDefault fails the type test below and is skipped.
                foreach (var videoTexture in videoTextures)
                {
                    var videoDataModel = videoTexture as VideoTextureDataModel;
                    if (videoDataModel != null)
                    {
                        foreach (var decalAnimationDataModel in videoDataModel.Animations)
                        {
                            // The Contains check keeps an animation that is already selected from
                            // being added twice, so the deletion list has no duplicates.
                            if (!animations.Contains(decalAnimationDataModel))
                            {
                                animations = animations.Concat(new[] {decalAnimationDataModel});
                            }
                        }
                        // Setting "Part" to null through the changer unlinks the video texture
                        // from its part instance in the same composite change.
                        this.changer.ChangeProperty<IPartInstanceDataModel>(videoTexture, "Part", null);
                    }
                }

                // delete
                deletionManager.Delete(animations.OfType<IBaseDataModel>(), false);
            }

            animationTimelineViewModel.SelectedAnimations.Clear();
        }

        private void CanExecuteDeleteAnimation(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = animationTimelineViewModel.SelectedAnimations.Count > 0;
        }

        private void ExecuteResetSpeed(object sender, ExecutedRoutedEventArgs e)
        {
            animationTimelineViewModel.Speed = 1;
        }

        private void ExecuteZoomToTimeline(object sender, ExecutedRoutedEventArgs e)
        {
            animationTimelineViewModel.ZoomToTimeline(true);
        }

        #endregion // Command ExecuteCanExecute

        /// <summary>
        /// Adds the same binding instances held in commandBindings, which is what allows
        /// DetachCommandBindings to remove them later by reference.
        /// </summary>
        public void AttachCommandBindings(FrameworkElement element)
        {
            element.CommandBindings.AddRange(this.commandBindings);
        }

        public void DetachCommandBindings(FrameworkElement element)
        {
            foreach (CommandBinding binding in this.commandBindings)
            {
                element.CommandBindings.Remove(binding);
            }
        }

        #region Duplicate Keyframes

        /// <summary>
        /// Each duplicate is placed one frame after its source, and all new keyframes are added
        /// inside one composite command.
        /// </summary>
        private void ExecuteDuplicateKeyframes(object sender, ExecutedRoutedEventArgs e)
        {
            using (this.changer.BeginCompositeCommand())
            {
                // One frame in seconds: at 25 frames per second this is 1 / 25 = 0.04, so a
                // keyframe at 2.00 is copied to 2.04; a rate of zero gives positive infinity in
                // float division.
                float timeoffset = (float)1 / (float)animationTimelineViewModel.FramesPerSecond;

                foreach (var animKeyframeViewModel in animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>())
                {
                    this.DoDuplicateKeyframe(animKeyframeViewModel, timeoffset);
                }

                foreach (var animKeyframeViewModel in animationTimelineViewModel.SelectedKeyframes.OfType<CameraSwitchKeyframeVm>())
                {
                    this.DoDuplicateKeyframe(animKeyframeViewModel, timeoffset);
                }
            }
        }

        /// <summary>
        /// Handles channel-set keyframes by searching the document for their owning animation, and
        /// camera-switch keyframes by their parent camera sequence; other types and null do
        /// nothing.
        /// </summary>
        private void DoDuplicateKeyframe(IKeyframeViewModel animKeyframeViewModel, float timeoffset)
        {
            if (animKeyframeViewModel == null) 
                return;
            var channelSetKeyframeViewModel = animKeyframeViewModel as ChannelSetKeyframeViewModel;
            if (channelSetKeyframeViewModel != null)
            {
                // The view model's keyframe belongs to the animation layer, so it is mapped to the
                // document's instance before the document's animations are searched for it.
                IAnimationKeyframeDataModel animKeyframeDataModel =
                    dataProvider.GetMappedDataModelAnimationToDocument<IAnimationKeyframeDataModel>
                        (channelSetKeyframeViewModel.AnimationKeyframeDataModel);

                // find animation
                IKeyframedAnimationDataModel keyframedAnimationDataModel =
                    documentDataProvider.Project.Worlds.SelectMany(world => world.AnimationSets)
                        .SelectMany(animSet => animSet.GetAllAnimationsRecursive(), (animSet, anim) => new { animSet, anim })
                        .Where(
                            d =>
                            d.anim is IKeyframedAnimationDataModel &&
                            ((IKeyframedAnimationDataModel)d.anim).AnimationKeyframes.Contains(animKeyframeDataModel))
                        .Select(d => d.anim as IKeyframedAnimationDataModel)
                        .FirstOrDefault();

                // If no keyframed animation in any world's animation set contains the keyframe,
                // nothing is duplicated.
                if (keyframedAnimationDataModel == null)
                    return;

                // create new animation keyframe
                var newKeyframe = new AnimationKeyframeDataModel();
                newKeyframe.Time = animKeyframeDataModel.Time + timeoffset; // move frame
                // The channel data is cloned so the new keyframe does not hold the same
                // channel-set instance as its source.
                newKeyframe.ChannelData = ((ICloneable)animKeyframeDataModel.ChannelData).Clone() as IAnimationKeyframeChannelSet;

                // add keyframe to animation
                changer.AddReference(keyframedAnimationDataModel, "AnimationKeyframes", newKeyframe);
            }
            else
            {
                var cameraSwitchKeyframeVm = animKeyframeViewModel as CameraSwitchKeyframeVm;
                if (cameraSwitchKeyframeVm != null)
                {
                    // The parent is found by Guid among CurrentAnimations only; First throws if it
                    // is not there.
                    CameraSequenceAnimationViewModel parentAnimation =
                        animationTimelineViewModel.CurrentAnimations.OfType<CameraSequenceAnimationViewModel>()
                            .First(anim => anim.Guid == cameraSwitchKeyframeVm.AnimationGuid);


                    // The camera to switch to is mapped to its document instance before it goes
                    // into the new keyframe.
                    var newCameraSwitchKeyframe = new CameraSwitchKeyframeDm
                                  {
                                      Time = cameraSwitchKeyframeVm.KeyFrame.Time + timeoffset,
                                      Camera =
                                          dataProvider.GetMappedDataModelAnimationToDocument<ICameraDataModel>(
                                              cameraSwitchKeyframeVm.CameraToSwitch)
                                  };

                    changer.AddReference(parentAnimation.CameraSequenceAnimationDataModel,
                                         "Keyframes", newCameraSwitchKeyframe);
                }
            }
        }

        private void CanExecuteDuplicateKeyframes(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().Any()
                           ||
                           animationTimelineViewModel.SelectedKeyframes.OfType<CameraSwitchKeyframeVm>().Any();
        }

        #endregion

        /// <summary>
        /// Copy Settings needs exactly one selected channel-set keyframe, so First in
        /// ExecuteCopySettings always finds one.
        /// </summary>
        private void CanExecuteCopySettings(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().Count() == 1;
        }

        private void ExecuteCopySettings(object sender, ExecutedRoutedEventArgs e)
        {
            this._keyframeData = animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().First().AnimationKeyframeDataModel;
        }

        /// <summary>
        /// Paste needs copied data, exactly one selected channel-set keyframe, and a target that is
        /// not the copied keyframe itself.
        /// </summary>
        private void CanExecutePasteSettings(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                this._keyframeData != null &&
                animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().Count() == 1 &&
                animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().First().AnimationKeyframeDataModel != this._keyframeData;
        }

        /// <summary>
        /// Pastes tangent rules, tension and ease from the copied keyframe into the selected one,
        /// for the groups the user checks in the dialog; cancelling the dialog changes nothing.
        /// </summary>
        private void ExecutePasteSettings(object sender, ExecutedRoutedEventArgs e)
        {
            var frameData = animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().First().AnimationKeyframeDataModel;

            // Both casts assume the concrete AnimationKeyframeChannelSet type and throw for any
            // other implementation.
            var copyData = (AnimationKeyframeChannelSet)this._keyframeData.ChannelData;
            // The target's channel data is cloned and edited, then swapped in as a whole, so the
            // keyframe's existing object is not mutated in place.
            var destData = (AnimationKeyframeChannelSet)((ICloneable)frameData.ChannelData).Clone();

            var pasteDialog = new KeyframePropertiesCopyPasteWindow()
                                  {
                                      WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                      Owner = Application.Current.MainWindow
                                  };

            // ShowDialog returns null or false on cancel; GetValueOrDefault turns both into false.
            if (pasteDialog.ShowDialog().GetValueOrDefault())
            {
                if (pasteDialog.TransitionChecked)
                {
                    // The predominant value of the source is applied to every channel of the
                    // target, so channels that differed in the source all get the same value in
                    // the target.
                    destData.SetAllTangentRuleIn(copyData.GetPredominantTangentRuleIn());
                    destData.SetAllTangentRuleOut(copyData.GetPredominantTangentRuleOut());
                }

                if (pasteDialog.TensionChecked)
                {
                    destData.SetAllTensionIn(copyData.GetPredominantTensionIn());
                    destData.SetAllTensionOut(copyData.GetPredominantTensionOut());
                }

                if (pasteDialog.MotionEaseChecked)
                {
                    destData.SetAllEaseIn(copyData.GetPredominantEaseIn());
                    destData.SetAllEaseOut(copyData.GetPredominantEaseOut());
                }

                // A single property change replaces the whole channel set, whatever number of
                // groups was ticked.
                changer.ChangeProperty(frameData, "ChannelData", destData);
            }
        }
        
        #region Hide/Unhide Keyframes

        /// <summary>
        /// Enabled when exactly one channel-set keyframe or exactly one camera-switch keyframe is
        /// selected.
        /// </summary>
        private void CanExecuteHideShowKeyframes(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().Count() == 1 ||
                animationTimelineViewModel.SelectedKeyframes.OfType<CameraSwitchKeyframeVm>().Count() == 1;
        }

        /// <summary>
        /// Toggles Hidden on each selected keyframe of any type, so a mixed selection flips every
        /// item independently instead of setting one shared state.
        /// </summary>
        private void ExecuteHideShowKeyframes(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var kf in animationTimelineViewModel.SelectedKeyframes)
            {
                kf.Hidden = !kf.Hidden;
            }
        }

        /// <summary>
        /// Finds the nearest earlier frame of the first selected keyframe's animation and enables
        /// the command only if that frame is hidden.
        /// </summary>
        private void CanExecuteShowPreviousKeyframe(object sender, CanExecuteRoutedEventArgs e)
        {
            var selectedKey = animationTimelineViewModel.SelectedKeyframes.FirstOrDefault();
            e.CanExecute = selectedKey != null &&
                (animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().Count() == 1 ||
                animationTimelineViewModel.SelectedKeyframes.OfType<CameraSwitchKeyframeVm>().Count() == 1);

            if (e.CanExecute)
            {
                // The parent is looked up by Guid in the recursive list; First throws if the first
                // selected keyframe's animation is not in it.
                var parentAnimation = animationTimelineViewModel.CurrentAnimationsRecursive.First(vm => vm.Guid == selectedKey.AnimationGuid);

                // Among frames strictly before the selected one, ordering by time and taking the
                // last gives the nearest: with frames at 1, 2 and 3 and the one at 3 selected, the
                // result is the frame at 2; for the earliest frame it is null.
                this._prevFrame = parentAnimation.Frames
                    .Where(frame => frame.FrameTime < selectedKey.FrameTime)
                    .OrderBy(frame => frame.FrameTime)
                    .LastOrDefault();

                // A previous frame that is already visible disables the command, so Execute runs
                // only when there is something to unhide.
                e.CanExecute = this._prevFrame != null && this._prevFrame.Hidden;
            }
        }

        private void ExecuteShowPreviousKeyframe(object sender, ExecutedRoutedEventArgs e)
        {
            // Relies on _prevFrame having been set by the can-execute query that enabled this
            // command.
            this._prevFrame.Hidden = false;
        }

        /// <summary>
        /// Enabled when any frame in any animation, nested ones included, is hidden.
        /// </summary>
        private void CanExecuteShowAllKeyframes(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = animationTimelineViewModel.CurrentAnimationsRecursive
                .Any(anim => anim.Frames.Any(key => key.Hidden));
        }

        private void ExecuteShowAllKeyframes(object sender, ExecutedRoutedEventArgs e)
        {
            // The unhide changes all happen inside one composite command block.
            using (this.changer.BeginCompositeCommand())
            {
                // Only animations with at least one hidden frame are visited, and in those every
                // frame is set visible.
                foreach (var anim in animationTimelineViewModel.CurrentAnimationsRecursive.Where(anim => anim.Frames.Any(frame => frame.Hidden)))
                {
                    foreach (var frame in anim.Frames)
                    {
                        frame.Hidden = false;
                    }
                }
            }
        }

        #endregion
    }
}
