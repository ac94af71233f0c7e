/*
 * Binds the animation timeline's routed commands to handlers that read the timeline view model's
 * selections and change document data through the changer, deletion manager and data providers.
 * The constructor builds each CommandBinding once. AttachCommandBindings adds those bindings to an
 * element and DetachCommandBindings removes the same instances, so both calls must go through the
 * same handler object. The delete and duplicate handlers map selected view-model data to document
 * data models before changing them. The edit commands only open the edit panel, and both delete
 * handlers clear their selection when they finish.
 */
using Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using ChangerPropName = Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel;

namespace Daldarix.Common.Animation.AnimationUi.Commands
{
    /// <summary>
    /// This represents the command handlers used for animation timeline. </summary>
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
        /// Holds every binding made in the constructor. It is an ArrayList so the whole set can be
        /// passed to CommandBindingCollection.AddRange, which takes an ICollection.
        /// </summary>
        private readonly ArrayList commandBindings = new ArrayList();

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationTimelineCommandHandlers"/> class. </summary>
        public AnimationTimelineCommandHandlers(IAnimationTimelineViewModel animationTimelineViewModel, IAnimationDataProvider dataProvider,
            IUiChanger changer, IDeletionManager deletionManager, IDataProvider documentDataProvider, IUndoRedoDataProvider undoRedoDataProvider)
        {
            this.animationTimelineViewModel = animationTimelineViewModel;
            this.documentDataProvider = documentDataProvider;
            this.deletionManager = deletionManager;
            this.dataProvider = dataProvider;
            this.changer = changer;
            this.undoRedoDataProvider = undoRedoDataProvider;
            this.commandBindings.Add(new CommandBinding(AnimationTimelineCommands.DeleteAnimations, this.ExecuteDeleteAnimation, this.CanExecuteDeleteAnimation));
            this.commandBindings.Add(new CommandBinding(AnimationTimelineCommands.DeleteKeyframes, this.ExecuteDeleteKeyframe, this.CanExecuteDeleteKeyframe));
            this.commandBindings.Add(new CommandBinding(AnimationTimelineCommands.EditAnimations, this.ExecuteEditAnimation, this.CanExecuteEditAnimation));
            this.commandBindings.Add(new CommandBinding(AnimationTimelineCommands.EditKeyframes, this.ExecuteEditKeyframe, this.CanExecuteEditKeyframe));
            // This binding and the zoom binding have no CanExecute handler, so WPF reports both
            // commands as always available.
            this.commandBindings.Add(new CommandBinding(AnimationTimelineCommands.ResetSpeed, this.ExecuteResetSpeed));
            this.commandBindings.Add(new CommandBinding(AnimationTimelineCommands.ZoomToTimeline, this.ExecuteZoomToTimeline));
            this.commandBindings.Add(new CommandBinding(AnimationTimelineCommands.DuplicateKeyframes, this.ExecuteDuplicateKeyframes,
                this.CanExecuteDuplicateKeyframes));
        }

        private void ExecuteEditKeyframe(object sender, ExecutedRoutedEventArgs e)
        {
            this.animationTimelineViewModel.IsEditPanelOpen = true;
        }

        private void CanExecuteEditKeyframe(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any selected keyframe enables editing, while delete and duplicate count only
            // ChannelSetKeyframeViewModel selections.
            e.CanExecute = this.animationTimelineViewModel.SelectedKeyframes.Count > 0;
        }

        private void ExecuteEditAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            this.animationTimelineViewModel.IsEditPanelOpen = true;
        }

        private void CanExecuteEditAnimation(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.animationTimelineViewModel.SelectedAnimations.Count > 0;
        }

        private void ExecuteDeleteKeyframe(object sender, ExecutedRoutedEventArgs e)
        {
            // Selected keyframes of other view-model types are skipped. Each one is mapped to its
            // document model and removed from the AnimationKeyframes references of the animation
            // whose Guid matches. First throws if no KeyframeAnimationViewModel in Animations has
            // that Guid.
            foreach (var animKeyframeViewModel in this.animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>())
            {
                var animKeyframeDataModel = this.dataProvider.GetMappedDataModelAnimationToDocument<IAnimationKeyframeDataModel>(animKeyframeViewModel.AnimationKeyframeDataModel);
                var guid = animKeyframeViewModel.AnimationGuid;
                var animationViewModel = this.animationTimelineViewModel.Animations.OfType<KeyframeAnimationViewModel>().First(x => x.Guid == guid);
                this.changer.RemoveReference(animationViewModel.AnimationDataModel, "AnimationKeyframes", animKeyframeDataModel);
            }

            // The selection is cleared even if nothing matched the keyframe type filter.
            this.animationTimelineViewModel.SelectedKeyframes.Clear();
        }

        private void CanExecuteDeleteKeyframe(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().Count() > 0;
        }

        private void ExecuteDeleteAnimation(object sender, ExecutedRoutedEventArgs e)
        {
            // This is a deferred query, so every later enumeration, including Contains and the
            // final OfType, runs the mapping again.
            var animationDataModels = this.animationTimelineViewModel.SelectedAnimations.Select<IAnimationViewModel, IAnimationDataModel>(animationViewModel =>
                this.dataProvider.GetMappedDataModelAnimationToDocument<IAnimationDataModel>(animationViewModel.AnimationDataModel));
            // For each selected video texture animation, the first model that points at it in the
            // project is taken as its video texture, or null if there is none.
            foreach (var videoTextureDataModelMapped in animationDataModels
                .Where(animationDataModel => animationDataModel is IVideoTextureAnimationDataModel)
                .Select(animationDataModel => this.undoRedoDataProvider.Project.WhoPointsAt(animationDataModel).FirstOrDefault() as IVideoTextureDataModel))
            {
                if (videoTextureDataModelMapped is VideoTextureDataModel videoTextureDataModel)
                {
                    // The texture's other animations are added to the delete set. For example,
                    // selecting one of a texture's two animations deletes both of them.
                    foreach (var animation in videoTextureDataModel.Animations)
                    {
                        if (!animationDataModels.Contains(animation))
                        {
                            animationDataModels = animationDataModels.Concat(new[] { animation });
                        }
                    }

                    // The texture is then detached from its part by setting Part to null.
                    this.changer.ChangeProperty(videoTextureDataModel, "Part", (ChangerPropName)null);
                }
            }

            // Only collected models that implement IBaseDataModel reach the deletion manager.
            this.deletionManager.Delete(animationDataModels.OfType<IBaseDataModel>(), false);

            this.animationTimelineViewModel.SelectedAnimations.Clear();
        }

        private void CanExecuteDeleteAnimation(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.animationTimelineViewModel.SelectedAnimations.Count > 0;
        }

        private void ExecuteResetSpeed(object sender, ExecutedRoutedEventArgs e)
        {
            // A speed of 1 means normal playback rate.
            this.animationTimelineViewModel.Speed = 1d;
        }

        private void ExecuteZoomToTimeline(object sender, ExecutedRoutedEventArgs e)
        {
            this.animationTimelineViewModel.ZoomToTimeline(true);
        }

        /// <summary>
        /// Attaches the command bindings. </summary>
        public void AttachCommandBindings(FrameworkElement element)
        {
            element.CommandBindings.AddRange(this.commandBindings);
        }

        /// <summary>
        /// Detaches the command bindings. </summary>
        public void DetachCommandBindings(FrameworkElement element)
        {
            foreach (var binding in this.commandBindings)
            {
                // Bindings are removed by reference, so only the instances added in
                // AttachCommandBindings are taken off the element.
                element.CommandBindings.Remove((CommandBinding)binding);
            }
        }

        private void ExecuteDuplicateKeyframes(object sender, ExecutedRoutedEventArgs e)
        {
            // Wrapping the loop in one composite command groups every duplicated keyframe into a
            // single change.
            using (this.changer.BeginCompositeCommand())
            {
                // The offset is one frame. At 25 fps it is 1/25 = 0.04, so a keyframe at 2.0 s is
                // copied to 2.04 s.
                var timeOffset = 1f / (float)this.animationTimelineViewModel.FramesPerSecond;
                foreach (var animKeyframeViewModel in this.animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>())
                {
                    this.DoDuplicateKeyframe(animKeyframeViewModel, timeOffset);
                }
            }
        }
        private void DoDuplicateKeyframe(ChannelSetKeyframeViewModel animKeyframeViewModel, float timeoffset)
        {
            if (animKeyframeViewModel == null)
            {
                return;
            }
            var animKeyframeDataModel = this.dataProvider.GetMappedDataModelAnimationToDocument<IAnimationKeyframeDataModel>(animKeyframeViewModel.AnimationKeyframeDataModel);
            // Finds the owning animation by scanning every world's animation sets for a keyframed
            // animation whose AnimationKeyframes list contains the mapped keyframe. If none is
            // found, the method returns without a change.
            var animationDataModel = this.documentDataProvider.Project.Worlds.SelectMany(world => world.AnimationSets, (world, animSet) => new { world, animSet })
                .SelectMany(d => d.animSet.Animations, (d, anim) => new { d.world, d.animSet, anim })
                .Where(d => d.anim is IKeyframedAnimationDataModel kfAnimDataModel && kfAnimDataModel.AnimationKeyframes.Contains(animKeyframeDataModel))
                .Select(d => d.anim as IKeyframedAnimationDataModel).FirstOrDefault();
            if (animationDataModel == null)
            {
                return;
            }
            var newAnimKeyframeData = new AnimationKeyframeDataModel();
            newAnimKeyframeData.Time = animKeyframeDataModel.Time + timeoffset;
            // The copy gets its channel data from Clone. The cast throws if ChannelData does not
            // implement ICloneable.
            newAnimKeyframeData.ChannelData = ((ICloneable)animKeyframeDataModel.ChannelData).Clone() as IAnimationKeyframeChannelSet;
            using (this.changer.BeginCompositeCommand())
            {
                // The new keyframe is attached to the same animation as its source, shifted by the
                // offset.
                this.changer.AddReference(animationDataModel, "AnimationKeyframes", newAnimKeyframeData);
            }
        }

        private void CanExecuteDuplicateKeyframes(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.animationTimelineViewModel.SelectedKeyframes.OfType<ChannelSetKeyframeViewModel>().Any();
        }
    }
}
