/*
 * Drives animation playback on a UI dispatcher timer and poses the project's animatable data
 * models for the current time. The DispatcherTimer feeds clamped elapsed seconds into the base
 * PlaybackTimer, and time changes come back through OnTimeChanged into EstablishTime. Poser
 * rebuilds and document reference removals also lead back into posing or into a direct model copy.
 * The playable range is either the overall or the workspace extents, chosen by EnableWorkspaceTime
 * and passed to the base through SetTimeExtents. Only animations reachable from the active
 * animation set, chosen with SetAnimationSet, are posed.
 */
namespace Daldarix.Common.Animation.AnimationCore.Manage
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    using System.Windows.Threading;

    using Daldarix.Common.Animation.AnimationCore.Playback;
    using Daldarix.Common.Animation.AnimationCore.Posers;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.Manipulate;
    using Daldarix.Common.DataModel.Project;
    using Daldarix.Common.Interfaces.Contexts;
    using Daldarix.Common.Interfaces.Playback;
    using Daldarix.ObjectPanarchy.Panarchy;

    /// <summary>
    /// Playback manager that owns the active animation set and the time extents; its constructor
    /// subscribes to poser changes and to document reference removals.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class AnimationPlaybackManager : PlaybackTimer, IAnimationPlaybackManager
    {
        #region Member Variables

        private readonly IDocumentBaseContext _documentContext;
        private readonly IAnimationChanger animationChanger;
        private readonly IAnimationPositionChanger animationPositionChanger;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly DispatcherTimer timer;
        private readonly IAnimationPoserManager animationPoserManager;
        /// <summary>
        /// Wall-clock time of the last tick; null until the first tick after a start, and cleared
        /// in OnStop.
        /// </summary>
        private DateTime? previousUpdateTime;
        /// <summary>
        /// Upper bound, in seconds, on the time one tick may advance playback.
        /// </summary>
        private const double MAX_UPDATE_TIME = .25;
        /// <summary>
        /// Changed only through SetAnimationSet, which also moves the set's event subscriptions
        /// from the old set to the new one.
        /// </summary>
        private IAnimationSetDataModel _animationSet;
        /// <summary>
        /// The overall maximum follows the active set's duration through
        /// AnimationSetPropertyChanged; whichever pair of extents EnableWorkspaceTime selects is
        /// the one passed to SetTimeExtents.
        /// </summary>
        private float overallMinTime = 0f;
        private float overallMaxTime = 0f;
        private float workspaceMinTime = 0f;
        private float workspaceMaxTime = 0f;
        private bool enableWorkspaceTime = false;

        #endregion

        #region Construction

        public AnimationPlaybackManager(IDocumentBaseContext documentContext, IAnimationChanger animationChanger, IAnimationDataProvider animationDataProvider,
            IAnimationPoserManager animationPoserManager, IChanges documentChanges, IAnimationPositionChanger animationPositionChanger)
            : base(Guid.NewGuid())
        {
            _documentContext = documentContext;
            this.animationChanger = animationChanger;
            this.animationPositionChanger = animationPositionChanger;
            this.animationPoserManager = animationPoserManager;
            this.animationDataProvider = animationDataProvider;

            // Background priority lets ticks run after higher-priority dispatcher work; the 10 ms
            // interval is only the requested spacing, so TimerTick measures the real gaps itself.
            this.timer = new DispatcherTimer(DispatcherPriority.Background);
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            this.timer.Tick += this.TimerTick;

            // Starts with a zero-length range until extents are set.
            this.SetTimeExtents(0, 0);

            // A rebuilt poser or a removed document reference is reflected in the posed state at
            // once, whether or not playback is running.
            animationPoserManager.PoserChanged += this.AnimationPoserManagerPoserChanged;
            documentChanges.ReferenceRemoved += this.DocumentChangesReferenceRemoved;
        }

        /// <summary>
        /// When a document animatable drops a reference to an animation the active set can reach,
        /// its mapped animated counterpart is overwritten from the document model through the
        /// animation changer.
        /// </summary>
        private void DocumentChangesReferenceRemoved(object sender, ReferenceRemovedEventArgs e)
        {
            if (e.Referrer is IAnimatableDataModel && e.Referent is IAnimationDataModel
                && this.ActiveAnimationSet != null
                && this.ActiveAnimationSet.CanReach((IAnimationDataModel)e.Referent))
            {
                IBaseDataModel animatedDataModel = this.animationDataProvider.GetMappedDataModelDocumentToAnimation<IBaseDataModel>(e.Referrer);

                ChannelSetApplicator.ApplyDataModelToDataModel(e.Referrer, animatedDataModel, this.animationChanger);
            }
        }

        #endregion

        #region Event Handlers

        private void AnimationPoserManagerPoserChanged(object sender, IAnimationDataModel animation)
        {
            // Re-establish current time now to reflect new poser changes for the duration of the animation that was poser changed
            this.EstablishTime(this.CurrentTime, false);
        }

        #endregion

        #region Public Properties

        public float OverallMinTime
        {
            get
            {
                return this.overallMinTime;
            }

            set
            {
                if (this.overallMinTime == value)
                    return;

                this.overallMinTime = value;
                this.RaiseThisPropertyChanged("OverallMinTime");

                // Only the selected pair of extents reaches the base range; editing the overall
                // extents while the workspace is enabled just stores and notifies.
                if (!this.enableWorkspaceTime)
                    this.SetTimeExtents(this.OverallMinTime, this.OverallMaxTime);
            }
        }

        public float OverallMaxTime
        {
            get
            {
                return this.overallMaxTime;
            }

            set
            {
                if (this.overallMaxTime == value)
                    return;

                this.overallMaxTime = value;
                this.RaiseThisPropertyChanged("OverallMaxTime");

                if (!this.enableWorkspaceTime)
                    this.SetTimeExtents(this.OverallMinTime, this.OverallMaxTime);
            }
        }

        public float WorkspaceMinTime
        {
            get
            {
                return this.workspaceMinTime;
            }

            set
            {
                if (this.workspaceMinTime == value)
                    return;

                this.workspaceMinTime = value;
                this.RaiseThisPropertyChanged("WorkspaceMinTime");

                if (this.enableWorkspaceTime)
                    this.SetTimeExtents(this.WorkspaceMinTime, this.WorkspaceMaxTime);
            }
        }

        public float WorkspaceMaxTime
        {
            get
            {
                return this.workspaceMaxTime;
            }

            set
            {
                if (this.workspaceMaxTime == value)
                    return;

                this.workspaceMaxTime = value;
                // Keeps the workspace range from inverting when the maximum shrinks: a min of 5
                // with a new max of 3 leaves both at 3, and the min change is announced before the
                // max change.
                if (this.workspaceMinTime > this.workspaceMaxTime)
                {
                    this.workspaceMinTime = this.workspaceMaxTime;
                    this.RaisePropertyChanged("WorkspaceMinTime");
                }
                this.RaiseThisPropertyChanged("WorkspaceMaxTime");

                if (this.enableWorkspaceTime)
                    this.SetTimeExtents(this.WorkspaceMinTime, this.WorkspaceMaxTime);
            }
        }

        public bool IsAnimationExists
        {
            get
            {
                // A null active set means no animations; otherwise nested animations count as
                // well.
                IAnimationSetDataModel animationSet = this.ActiveAnimationSet;
                if (animationSet == null)
                    return false;
                return this.ActiveAnimationSet.GetAllAnimationsRecursive().Any();
            }
        }

        public bool EnableWorkspaceTime
        {
            get
            {
                return this.enableWorkspaceTime;
            }

            set
            {
                if (this.enableWorkspaceTime == value)
                    return;

                this.enableWorkspaceTime = value;

                // Switching modes immediately swaps which extents the base range uses.
                if (this.enableWorkspaceTime)
                    this.SetTimeExtents(this.WorkspaceMinTime, this.WorkspaceMaxTime);
                else
                    this.SetTimeExtents(this.OverallMinTime, this.OverallMaxTime);
                this.RaiseThisPropertyChanged("EnableWorkspaceTime");
            }
        }

        #endregion

        #region Public methods


        public IAnimationSetDataModel ActiveAnimationSet
        {
            get
            {
                return this._animationSet;
            }
        }

        /// <summary>
        /// Setting the same set again does nothing; otherwise the old set's handlers are removed,
        /// posed state is reset, and the new set is stored, announced and hooked.
        /// </summary>
        public void SetAnimationSet(IAnimationSetDataModel animationSet)
        {
            if (this._animationSet == animationSet)
                return;

            // remove animationset event handlers (from previously live animation set)
            if (this._animationSet != null)
            {
                this._animationSet.PropertyChanged -= this.AnimationSetPropertyChanged;
                this._animationSet.Animations.CollectionChanged -= AnimationsCollectionChanged;
            }

            // Runs before the assignment, so the reset branch of EstablishTime acts on the
            // outgoing set's animations; with no previous set it returns without work.
            this.EstablishTime(0, true);

            this._animationSet = animationSet;
            this.RaisePropertyChanged("ActiveAnimationSet");

            // add animationset event handlers (from new active animationset)
            if (this._animationSet != null)
            {
                this._animationSet.PropertyChanged += this.AnimationSetPropertyChanged;
                this._animationSet.Animations.CollectionChanged += AnimationsCollectionChanged;
            }
        }
        #endregion

        #region Non-Public Methods
        /// <summary>
        /// Measures real elapsed time rather than relying on the timer interval.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            // calculate the time difference to feed in...
            DateTime now = DateTime.Now;
            // The first tick after a start has no previous time and advances by zero.
            double delta = 0.0;
            if (this.previousUpdateTime.HasValue)
            {
                // Only record updates of length less than MAX_UPDATE_TIME, even if there has been a large gap in updating time.  This 
                // should cause a partially complete animation stack to not drop frames on the host and also not cause the animation
                // playback to cause an extremely long "pause" on the host
                delta = Math.Min(MAX_UPDATE_TIME, now.Subtract(this.previousUpdateTime.Value).TotalSeconds);
            }

            // Example: ticks 0.016 s apart advance playback by 0.016 s, while a 2 s stall advances
            // it by only 0.25 s.
            this.Update((float)delta);

            this.previousUpdateTime = now;
        }

        /// <summary>
        /// Called at the time the playback is playing.
        /// </summary>
        protected override void OnPlay()
        {
            // The timer starts before the base is told playback began; the first tick still adds
            // nothing, because previousUpdateTime is null.
            this.timer.Start();
            base.OnPlay();
        }

        /// <summary>
        /// Called when the playback is stopped.
        /// </summary>
        protected override void OnStop()
        {
            // Clearing the previous time makes the next play start from a zero delta, so the
            // paused span is not counted.
            this.previousUpdateTime = null;
            this.timer.Stop();
            base.OnStop();
        }

        /// <summary>
        /// Every base time change re-poses the scene at the new time, whatever caused the change.
        /// </summary>
        protected override void OnTimeChanged()
        {
            base.OnTimeChanged();

            this.EstablishTime(this.CurrentTime, false);
        }

        /// <summary>
        /// With reset false, each active animation in the active set is sampled at the given time
        /// by its poser. With reset true, or for an inactive animation, video posers show time 0
        /// and other animatables get the mapped document model applied to them. Every animatable in
        /// the animation project is visited, then the active set's top-level camera sequences are
        /// posed. Nothing happens without a project or an active set.
        /// </summary>
        private void EstablishTime(float time, bool reset)
        {
            if (this.animationDataProvider.Project == null || this.ActiveAnimationSet == null)
                return;

            foreach (IAnimatableDataModel animatable in this.animationDataProvider.Project.TraverseDataRefs().OfType<IAnimatableDataModel>())
            {
                foreach (IAnimationDataModel animation in animatable.Animations)
                {
                    // animate causes AutoKeyframed things to record key frames, so we should not do that when we pose...
                    bool resetAutoKeyframing = animation is IKeyframedAnimationDataModel && ((IKeyframedAnimationDataModel)animation).EnableAutoKeyframing;

                    // Turned off around posing and restored on every path below, including the
                    // early continue.
                    if (resetAutoKeyframing)
                        animationChanger.ChangeProperty(animation, "EnableAutoKeyframing", false);

                    // We also need to propagate changes to animations to the animated state...
                    IAnimatableDataModel animatableDataModel = this.animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimatableDataModel>(animatable);
                    IAnimationDataModel animationDataModel = this.animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimationDataModel>(animation);
                    // Reachability is tested with the mapped document animation, not the traversed
                    // one.
                    if (this.ActiveAnimationSet.CanReach(animationDataModel))
                    {
                        IPoser poser = this.animationPoserManager.GetPoserForAnimation(animationDataModel);

                        // Do we need to reset and then sample the current time?
                        if (!reset && animationDataModel.Active)
                        {
                            // An active animation with no poser, such as a group or a baked clip
                            // whose asset is missing, is skipped; auto keyframing is restored
                            // first, because the continue bypasses the restore at the end of the
                            // loop.
                            if (poser == null)
                            {
                                if (resetAutoKeyframing)
                                    animationChanger.ChangeProperty(animation, "EnableAutoKeyframing", true);
                                continue;
                            }
                            // Video posers also receive this manager, through CurrentPose rather
                            // than Pose.
                            var videoPoser = poser as VideoAnimationPoser;
                            if (videoPoser != null)
                            {
                                videoPoser.CurrentPose(this, animatable, animatableDataModel, this.animationChanger,
                                    this.animationPositionChanger, time);
                            }
                            else
                            {
                                poser.Pose(animatable, animatableDataModel, this.animationChanger,
                                    this.animationPositionChanger, time);
                            }
                        }
                        else
                        {
                            // On the reset path, video posers are shown at time 0, and other
                            // animatables are copied from their mapped model, which needs no
                            // poser.
                            var videoPoser = poser as VideoAnimationPoser;
                            if (videoPoser != null)
                            {
                                videoPoser.CurrentPose(this, animatable, animatableDataModel,
                                    this.animationChanger, this.animationPositionChanger, 0);
                            }
                            else
                            {
                                ChannelSetApplicator.ApplyDataModelToDataModel(animatableDataModel, animatable, this.animationChanger);
                            }
                        }

                        // Pattern instances get their formation applied again after their posed
                        // values change.
                        var patternInstanceDm = animatable as IPatternInstanceDm;
                        if (patternInstanceDm != null)
                        {
                            _documentContext.Get<IFormationManager>().ApplyFormation(patternInstanceDm);
                        }
                    }

                    if (resetAutoKeyframing)
                        animationChanger.ChangeProperty(animation, "EnableAutoKeyframing", true);
                }
            }
            
            // also pose camera sequences, as they are considered world-level animations...
            foreach (ICameraSequenceAnimationDataModel cameraSequence in this.ActiveAnimationSet.Animations.OfType<ICameraSequenceAnimationDataModel>())
            {
                // Only the active set's own list is searched, not nested groups; camera sequences
                // are posed with null animatables and at the given time even on a reset.
                IPoser poser = this.animationPoserManager.GetPoserForAnimation(cameraSequence);

                if (cameraSequence.Active)
                {
                    poser.Pose(null, null, this.animationChanger, this.animationPositionChanger, time);
                }
            }

        }

        /// <summary>
        /// When the duration changes, the workspace maximum is pulled down to fit first, which can
        /// also pull the minimum down, and then the overall maximum follows. Example: a duration
        /// going from 10 to 6 with workspace 2..8 gives workspace 2..6 and an overall max of 6.
        /// </summary>
        private void AnimationSetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Duration")
            {
                if (workspaceMaxTime > ActiveAnimationSet.Duration)
                    WorkspaceMaxTime = ActiveAnimationSet.Duration;
                OverallMaxTime = ActiveAnimationSet.Duration;
            }
        }

        /// <summary>
        /// IsAnimationExists is computed, so its change is announced whenever the set's top-level
        /// list changes.
        /// </summary>
        private void AnimationsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged("IsAnimationExists");
        }
        #endregion
    }
}
