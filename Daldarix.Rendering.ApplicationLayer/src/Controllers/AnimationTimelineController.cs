/*
 * Keeps a timeline view model in step with the animations of the loaded project and wires a
 * timeline view to it. After the project data is loaded, PostProjectInitialized builds one
 * animation view model per animation across all worlds and animation sets, then subscribes to the
 * set and animation collections. From then on, the collection handlers add or remove view models,
 * and RemoveViewModel detaches and disposes them. AssociateView binds the view and hooks its
 * minimize and drag events, and a drag is bracketed by one composite command. ProjectUnloading
 * undoes the project subscriptions and resets the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using AvalonDock;
using Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;
using Daldarix.Common.Animation.AnimationUi.Controllers;
using Daldarix.Common.Animation.AnimationUi.Timeline;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.Main;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    /// <summary>
    /// Animation Timeline Application Layer Controller
    /// </summary>
    public class AnimationTimelineController : DispatcherObject
    {
        /// <summary>
        /// Divisor used by RecalculateTickInterval: the visible span divided by this gives the
        /// smallest tick spacing allowed, so the ruler aims for at most about 105 ticks in view.
        /// </summary>
        private const double TARGET_VISIBLE_TICKS = 105;

        /// <summary>
        /// Used as a factory: CreateAnimationViewModel obtains each view-model instance through
        /// context.Get&lt;T&gt;().
        /// </summary>
        private readonly IDocumentBaseContext context;

        public IAnimationTimelineViewModel ViewModel { get; }

        private readonly IAnimationDataProvider dataProvider;
        private readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider;
        private readonly IUiChanger uiChanger;
        /// <summary>
        /// Used to find the timeline's docking pane when minimizing and to create the docking
        /// controller.
        /// </summary>
        private readonly MainWindow mainWindow;
        private readonly DocumentViewModel _documentViewModel;
        /// <summary>
        /// Held in a field so InitializeViewModel can unregister its handlers before creating a new
        /// observer.
        /// </summary>
        private PropertyObserver<IAnimationTimelineViewModel> animationTimelineViewModelObserver;
        private TimelineView view;
        /// <summary>
        /// Set at the end of PostProjectInitialized; until then ProjectUnloading returns without
        /// doing anything.
        /// </summary>
        private bool projectIsLoaded;
        /// <summary>
        /// Docked pane height when the timeline is restored; minTimelinePanelHeight below is both
        /// the docked height and the MaxHeight cap when it is minimized.
        /// </summary>
        private const double normalTimelinePanelHeight = 180;
        private const double minTimelinePanelHeight = 68;

        public AnimationTimelineController(AnimationTimelineViewModel viewModel, IAnimationDataProvider dataProvider,
            IDocumentBaseContext context, IUiChanger uiChanger, IProjectPackageDataStoreProvider projectPackageDataStoreProvider, DocumentViewModel documentViewModel)
        {
            ViewModel = viewModel;
            this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
            this.context = context;
            this.dataProvider = dataProvider;
            this.uiChanger = uiChanger;
            _documentViewModel = documentViewModel;
            // The `as` cast yields null when the application's main window is not a MainWindow.
            mainWindow = Application.Current.MainWindow as MainWindow;
            // Registers the FramesPerSecond and ViewEnd observers, so later changes to either
            // value recompute the ruler ticks.
            InitializeViewModel();
        }

        /// <summary>
        /// Initializes this controller and all its dependents for the associated view
        /// </summary>
        /// <param name="containerView"></param>
        public void Initialize(TimelineView containerView)
        {
            AssociateView(containerView);
        }

        /// <summary>
        /// Initialize this controller after associating it with a view.
        /// This call should be invoked after the project data has been loaded into the Components.DataProvider
        /// </summary>
        public void PostProjectInitialized()
        {
            // When called from another thread, the call is re-queued on the dispatcher and this
            // call returns, so the rest of the method always runs on the dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                // return control to the main/UI thread, try again shortly
                Dispatcher.BeginInvoke(new VoidDelegate(PostProjectInitialized));
                return;
            }

            if (Dispatcher != null)
            {
                // VerifyAccess throws InvalidOperationException if the calling thread is not the
                // dispatcher's.
                VerifyAccess();
            }

            // Flattens worlds, then animation sets, then animations into one sequence; the query
            // is deferred and is only evaluated by the loop below.
            var animations = from world in dataProvider.Project.Worlds
                             from animationSet in world.AnimationSets
                             from animation in animationSet.Animations
                             select animation;

            { // create root view models for the container's animations
                // Also deferred: CreateAnimationViewModel runs once per animation as the foreach
                // enumerates, and each view model it returns is already subscribed to
                // OnAnimationViewModelPropertyChanged.
                IEnumerable<IAnimationViewModel> animationViewModels = from animationDataModel in animations
                                                                       select CreateAnimationViewModel(animationDataModel);

                foreach (var animationViewModel in animationViewModels)
                {
                    animationViewModel.Level = 1; // 0 is root level. All animations are, at this point, one level below the root.
                    ViewModel.Animations.Add(animationViewModel);
                }
            }

            // Sets added or removed later reach AnimationSetsCollectionChanged, which also
            // subscribes or unsubscribes their Animations collections.
            foreach (var world in dataProvider.Project.Worlds)
            {
                world.AnimationSets.CollectionChanged += AnimationSetsCollectionChanged;
            }

            // Covers the sets that exist now; sets added later are subscribed in
            // AnimationSetsCollectionChanged.
            foreach (var animationSetDataModel in dataProvider.Project.Worlds.SelectMany(x => x.AnimationSets))
            {
                animationSetDataModel.Animations.CollectionChanged += AnimationsCollectionChanged;
            }

            // notify the model that the associated container contents are what they are (updates indexes in the timeline)
            ViewModel.InvalidateCommands();
            // Uses the current ViewStart and ViewEnd. If ZoomToTimeline then changes ViewEnd, the
            // observer runs this calculation again.
            RecalculateTickInterval();
            // Set only after all handlers are attached, so ProjectUnloading knows there is
            // something to detach.
            projectIsLoaded = true;

            ViewModel.ZoomToTimeline();

            // ProjectUnloading removes this handler again, so each loaded project has one.
            _documentViewModel.PropertyChanged += DocumentViewModelPropertyChanged;

            // Sets the initial value; DocumentViewModelPropertyChanged keeps it current
            // afterwards.
            ViewModel.CurrentModelSetDataModel = _documentViewModel.CurrentModelSetDataModel;
        }

        private void DocumentViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The change of CurrentModelSet is detected by name, but the value copied is the
            // document's CurrentModelSetDataModel.
            if (e.PropertyName == nameof(_documentViewModel.CurrentModelSet))
            {
                // Keep the timeline's model set in step with the document; it is also set once
                // in PostProjectInitialized for the state it has then.
                ViewModel.CurrentModelSetDataModel = _documentViewModel.CurrentModelSetDataModel;
            }
            else if (e.PropertyName.Equals(nameof(_documentViewModel.CurrentCamera)))
            {
                // Switching the current camera asks the view model to create an automatic keyframe
                // for the camera sequence.
                ViewModel.CreateAutoKeyframeForCameraSequence();
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in PostProjectInitialized and clears the timeline view
        /// model.
        /// </summary>
        public void ProjectUnloading()
        {
            // Nothing was subscribed if PostProjectInitialized never completed.
            if (!projectIsLoaded)
            {
                return;
            }

            // Detached first, so document changes no longer reach a view model that is being
            // reset.
            _documentViewModel.PropertyChanged -= DocumentViewModelPropertyChanged;

            // The project may already be gone; its handlers are then left alone, but the view
            // model is still reset.
            if (dataProvider.Project != null)
            {
                foreach (var world in dataProvider.Project.Worlds)
                {
                    // Mirrors the subscriptions made in PostProjectInitialized, walking the same
                    // worlds and sets.
                    world.AnimationSets.CollectionChanged -= AnimationSetsCollectionChanged;
                }

                foreach (var animationSetDataModel in dataProvider.Project.Worlds.SelectMany(x => x.AnimationSets))
                {
                    animationSetDataModel.Animations.CollectionChanged -= AnimationsCollectionChanged;
                }
            }

            // Runs whether or not the project was still present.
            ViewModel.Reset();
        }

        /// <summary>
        /// creates the appropriate presentation view as necessary and associates it with the supplied animation container model object
        /// </summary>
        /// <param name="dataModel"></param>
        /// <returns></returns>
        private IAnimationViewModel CreateAnimationViewModel(IAnimationDataModel dataModel)
        {
            // The interface checks are tried in order and the first match wins, so a data model
            // implementing several of these interfaces gets the earliest branch's view model.
            // Every branch subscribes OnAnimationViewModelPropertyChanged, which RemoveViewModel
            // later detaches.
            if (dataModel is IKeyframedAnimationDataModel)
            {
                IKeyframedAnimationDataModel curDataModel = (IKeyframedAnimationDataModel)dataModel;
                KeyframeAnimationViewModel vm = context.Get<KeyframeAnimationViewModel>();

                vm.KeyframedAnimationDataModel = curDataModel;
                vm.PropertyChanged += OnAnimationViewModelPropertyChanged;

                return vm;
            }

            if (dataModel is IBakedAnimationDataModel)
            {
                IBakedAnimationDataModel bakedAnimDataModel = (IBakedAnimationDataModel)dataModel;
                IBakedAnimationData bakedAnimData = null;

                // The baked data comes from the project's asset store by handle. When the handle
                // is missing, or the stored value is not IBakedAnimationData, null is passed to
                // SetBakedAnimation.
                if (projectPackageDataStoreProvider.ProjectDataStore.AssetStore.ContainsKey(bakedAnimDataModel.AssetHandle))
                {
                    bakedAnimData = projectPackageDataStoreProvider.ProjectDataStore.AssetStore.GetValue(bakedAnimDataModel.AssetHandle) as IBakedAnimationData;
                }

                BakedAnimationViewModel vm = context.Get<BakedAnimationViewModel>();
                vm.SetBakedAnimation(bakedAnimDataModel, bakedAnimData);
                vm.PropertyChanged += OnAnimationViewModelPropertyChanged;

                return vm;
            }

            if (dataModel is IRotationAnimationDataModel)
            {
                IRotationAnimationDataModel curDataModel = (IRotationAnimationDataModel)dataModel;

                RotationAnimationViewModel vm = context.Get<RotationAnimationViewModel>();
                vm.RotationAnimationDataModel = curDataModel;
                vm.PropertyChanged += OnAnimationViewModelPropertyChanged;

                return vm;
            }

            if (dataModel is IVideoTextureAnimationDataModel)
            {
                IVideoTextureAnimationDataModel curDataModel = (IVideoTextureAnimationDataModel)dataModel;
                VideoTextureAnimationViewModel vm = context.Get<VideoTextureAnimationViewModel>();
                vm.VideoAnimationDataModel = curDataModel;
                vm.PropertyChanged += OnAnimationViewModelPropertyChanged;

                return vm;
            }

            if (dataModel is ICameraSequenceAnimationDataModel)
            {
                ICameraSequenceAnimationDataModel curDataModel = (ICameraSequenceAnimationDataModel)dataModel;

                CameraSequenceAnimationViewModel vm = context.Get<CameraSequenceAnimationViewModel>();
                vm.CameraSequenceAnimationDataModel = curDataModel;
                vm.PropertyChanged += OnAnimationViewModelPropertyChanged;

                return vm;
            }
            
            // Groups are built recursively: each child data model goes through this same method,
            // so nested groups become nested view-model trees.
            if (dataModel is IGroupedAnimationDm)
            {
                var groupDm = (IGroupedAnimationDm) dataModel;
                var viewModel = context.Get<GroupedAnimationVm>();
                viewModel.GroupedAnimationDm = groupDm;

                foreach (var animationDataModel in groupDm.Animations)
                {
                    var animationViewModel = CreateAnimationViewModel(animationDataModel);
                    viewModel.ChildrenVms.Add(animationViewModel);
                }

                viewModel.PropertyChanged += OnAnimationViewModelPropertyChanged;

                // Subscribed only after the initial children have been added to ChildrenVms; the
                // handler treats the event's items as data models.
                viewModel.ChildrenCollectionChanged += GroupedChildrenAnimationsCollectionChanged;

                // UpdateGroup and PostInitialized are called only once the children and both
                // handlers are attached.
                ViewModel.UpdateGroup(viewModel);

                viewModel.PostInitialized();

                return viewModel;
            }


            // Any other data model type throws. The exception propagates to the caller, such as
            // PostProjectInitialized or one of the collection handlers.
            throw new NotImplementedException(dataModel.GetType() + " view model not implemented.");
        }

        public void ApplyDefaultDisplay()
        {
            // Zooms to show the whole timeline, the same step PostProjectInitialized takes after
            // loading.
            ViewModel.ZoomToTimeline();
        }

        #region Event Handlers

        // hook up those things that work on the view only, not the view model
        public void AssociateView(TimelineView timelineView)
        {
            // A controller takes exactly one view. Initialize already calls this method, so
            // calling both Initialize and AssociateView throws on the second call.
            if (view != null)
            {
                throw new InvalidOperationException("Controller already has a view associated with it");
            }

            view = timelineView;
            // Makes the timeline view model the binding source for the whole view.
            view.DataContext = ViewModel;

            // The drag events feed the composite-command bracket at the end of the class.
            view.TimelineControl.IsMinimizedChanged += ViewIsMinimizedChanged;
            view.TimelineControl.AnimationElementDragStart += HandleAnimationElementDragStart;
            view.TimelineControl.AnimationElementDragEnd += HandleAnimationElementDragEnd;

            // The docking controller is not kept in a field; it is only created and initialized
            // here.
            var dockingController = new TimelineDockingController(mainWindow, timelineView);
            dockingController.Initialize();
        }

        /// <summary>
        /// Reads ViewModel.IsMinimized rather than the event arguments. The cast assumes
        /// TimelinePanel sits directly in a DockablePane; otherwise it throws InvalidCastException.
        /// </summary>
        private void ViewIsMinimizedChanged(object sender, EventArgs e)
        {
            if (ViewModel.IsMinimized)
            {
                var dockingPane = (DockablePane)mainWindow.TimelinePanel.Parent;
                if (dockingPane.Parent is DockableFloatingWindow)
                {
                    var floatingWindow = (DockableFloatingWindow) dockingPane.Parent;
                    // A floating window is pinned at height 108 and made non-resizable while the
                    // timeline is minimized.
                    floatingWindow.MinHeight = 108;
                    floatingWindow.Height = floatingWindow.MinHeight;
                    floatingWindow.ResizeMode = ResizeMode.NoResize;
                }
                else
                {
                    ResizingPanel.SetResizeHeight(dockingPane, new GridLength(minTimelinePanelHeight));
                }

                // Caps the pane at 68 in both the floating and docked cases, so it cannot be
                // dragged taller while minimized.
                dockingPane.MaxHeight = minTimelinePanelHeight;
            }
            else
            {
                var dockingPane = (DockablePane)mainWindow.TimelinePanel.Parent;
                if (dockingPane.Parent is DockableFloatingWindow)
                {
                    var floatingWindow = (DockableFloatingWindow)dockingPane.Parent;
                    // Restoring gives a floating window height 220 and makes it resizable again,
                    // while a docked pane returns to 180.
                    floatingWindow.Height = 220;
                    floatingWindow.ResizeMode = ResizeMode.CanResize;
                }
                else
                {
                    ResizingPanel.SetResizeHeight(dockingPane, new GridLength(normalTimelinePanelHeight));
                }

                // Removes the cap set while minimized.
                dockingPane.MaxHeight = double.PositiveInfinity;
            }
        }

        private void InitializeViewModel()
        {
            #region Setup Model Observers

            // unregister these observers before re-registering to avoid having each were-recalculate called many times.
            if (animationTimelineViewModelObserver != null)
            {
                // Only matters on a repeated call; from the constructor the observer is still
                // null.
                animationTimelineViewModelObserver.UnregisterHandler(x => x.FramesPerSecond);
                animationTimelineViewModelObserver.UnregisterHandler(x => x.ViewEnd);
            }

            // Only FramesPerSecond and ViewEnd are observed; a change to ViewStart alone does not
            // recompute the ticks here.
            animationTimelineViewModelObserver = new PropertyObserver<IAnimationTimelineViewModel>(ViewModel)
                .RegisterHandler(x => x.FramesPerSecond, x => RecalculateTickInterval())
                .RegisterHandler(x => x.ViewEnd, x => RecalculateTickInterval());
            #endregion

            ViewModel.InitializeFilter();
        }

        /// <summary>
        /// Chooses the smallest tick spacing, made of a whole number of frames that divides the
        /// rounded frame rate, that is at least the visible span divided by 105. For a view from 0
        /// to 10 at 30 fps, the minimum is about 0.0952. Trying i = 1 gives 0.033, i = 2 gives
        /// 0.067, and i = 3 gives 0.1, which stops the loop, so ticks fall every 3 frames.
        /// </summary>
        private void RecalculateTickInterval()
        {
            double minimumTickInterval = (ViewModel.ViewEnd - ViewModel.ViewStart) / TARGET_VISIBLE_TICKS;

            // An empty or inverted view range leaves RulerTickInterval unchanged.
            if (minimumTickInterval <= 0)
            {
                return;
            }

            double tickInterval = ViewModel.SecondsPerFrame;
            // Rounded so the modulo test works for fractional rates, e.g. 29.97 is tested as 30,
            // while the interval itself still divides by the unrounded FramesPerSecond.
            int frameRate = (int)Math.Round(ViewModel.FramesPerSecond);

            // When no divisor reaches the minimum, the last one tried is kept; at 30 fps with a
            // long view that is i = 30, a 1-second interval.
            for (int i = 1; i <= ViewModel.FramesPerSecond && tickInterval < minimumTickInterval; ++i)
            {
                if (frameRate % i == 0)
                {
                    tickInterval = i / ViewModel.FramesPerSecond;
                }

            }

            ViewModel.RulerTickInterval = tickInterval;
        }



        /// <summary>
        /// Respond to various model property change events
        /// </summary>
        /// <param name="sender">Model that caused the event</param>
        /// <param name="e">Args that describe the event</param>
        private void OnAnimationViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // if animation unit has just become un-locked
            if (e.PropertyName == "IsLocked")
            {
                // The new lock value is not checked; any IsLocked change removes that animation's
                // frames from the selected keyframes.
                var animationViewModel = sender as IAnimationViewModel;
                if (animationViewModel != null)
                {
                    // remove the associated keyframes from the selected collection
                    foreach (var frame in animationViewModel.Frames)
                    {
                        if (ViewModel.SelectedKeyframes.Contains(frame))
                        {
                            ViewModel.SelectedKeyframes.Remove(frame);
                        }
                    }
                }
            }
            else if (e.PropertyName == nameof(IKeyframeAnimationViewModel.PathEnd))
            {
                // A change to an animation's PathEnd makes the timeline recompute its loop end
                // segment durations.
                ViewModel.CalculateLoopEndSegmentDurations();
            }
        }

        /// <summary>
        /// Respond to container change events fired from the time line controller
        /// </summary>
        /// <param name="sender">timeline controller that raised the event</param>
        /// <param name="e"></param>
        private void AnimationSetsCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // Re-queues the same sender and arguments on the dispatcher when raised from another
            // thread, so view-model collections are only changed on the dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new NotifyCollectionChangedEventHandler(AnimationSetsCollectionChanged),
                    sender, e);
                return;
            }

            // For a new set, its Animations collection is subscribed first, then view models are
            // built at level 1 for the animations it already holds. Actions other than Add and
            // Remove are not handled here.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // add an animation unit for each container that was added
                foreach (IAnimationSetDataModel dataModel in e.NewItems)
                {
                    dataModel.Animations.CollectionChanged += AnimationsCollectionChanged;

                    var animations = dataModel.Animations.Select(x => CreateAnimationViewModel(x));
                    foreach (var animation in animations)
                    {
                        animation.Level = 1;
                        ViewModel.Animations.Add(animation);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // find the animation units for the removed containers and remove them
                foreach (var animationSetDataModel in e.OldItems.OfType<IAnimationSetDataModel>())
                {
                    animationSetDataModel.Animations.CollectionChanged -= AnimationsCollectionChanged;

                    foreach (var animationDataModel in animationSetDataModel.Animations)
                    {
                        // Searched through AllAnimationsRecursive by data-model reference, so a
                        // match is found even when it sits inside a group.
                        IAnimationViewModel animationViewModel = ViewModel.AllAnimationsRecursive
                            .FirstOrDefault(anim => anim.AnimationDataModel == animationDataModel);

                        if (animationViewModel != null)
                        {
                            RemoveViewModel(animationViewModel);
                        }
                    }
                }
            }
        }

        private void AnimationsCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new NotifyCollectionChangedEventHandler(AnimationsCollectionChanged),
                    sender, e);
                return;
            }

            // Same thread rule as above; each new animation becomes a level-1 view model.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // add an animation unit for each container that was added
                foreach (IAnimationDataModel animationDataModel in e.NewItems)
                {
                    IAnimationViewModel animation = CreateAnimationViewModel(animationDataModel);
                    animation.Level = 1;
                    ViewModel.Animations.Add(animation);

                    // The new view model is also listed in CurrentAnimations only when its data
                    // model belongs to the current model set's current animation set.
                    if (ViewModel.CurrentModelSetDataModel.GetCurrentAnimationSet().Animations.Contains(animationDataModel))
                    {
                        ViewModel.CurrentAnimations.Add(animation);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // find the animation units for the removed containers and remove them
                foreach (var item in e.OldItems)
                {
                    // Each removed item is cast directly, so a non-animation item throws
                    // InvalidCastException.
                    var animationDataModel = (IAnimationDataModel) item;
                    IAnimationViewModel animationViewModel = ViewModel.AllAnimationsRecursive
                        .FirstOrDefault(anim => anim.AnimationDataModel == animationDataModel);

                    if (animationViewModel != null)
                    {
                        RemoveViewModel(animationViewModel);
                    }
                }
            }
        }

        private void GroupedChildrenAnimationsCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // The sender is expected to be the group view model that raised
            // ChildrenCollectionChanged.
            GroupedAnimationVm parentVm = (GroupedAnimationVm)sender;

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // add an animation unit for each container that was added
                foreach (IAnimationDataModel animationDataModel in e.NewItems.OfType<IAnimationDataModel>())
                {
                    IAnimationViewModel animationViewModel = CreateAnimationViewModel(animationDataModel);
                    // Children sit one level below their group, e.g. a group at level 1 gets
                    // children at level 2.
                    animationViewModel.Level = parentVm.Level + 1;
                    parentVm.ChildrenVms.Add(animationViewModel);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var animationDataModel in e.OldItems.OfType<IAnimationDataModel>())
                {
                    // Matched by Guid; First throws InvalidOperationException if no child has that
                    // Guid.
                    IAnimationViewModel animationViewModel = parentVm.ChildrenVms.First(child => child.Guid == animationDataModel.Guid);

                    parentVm.ChildrenVms.Remove(animationViewModel);
                    // RemoveViewModel then detaches the child's handlers, removes it from the
                    // timeline and selection collections, and disposes it.
                    RemoveViewModel(animationViewModel);
                }
            }
        }

        /// <summary>
        /// Detaches this controller's handlers, removes the view model from every timeline
        /// collection it may be in, and disposes it. Groups are handled depth-first, so children
        /// are disposed before their parent.
        /// </summary>
        private void RemoveViewModel(IAnimationViewModel animationViewModel)
        {
            animationViewModel.PropertyChanged -= OnAnimationViewModelPropertyChanged;

            if (animationViewModel is GroupedAnimationVm groupViewModel)
            {
                // Remove children first. All view models along the way are disposed.
                groupViewModel.ChildrenCollectionChanged -= GroupedChildrenAnimationsCollectionChanged;

                // Iterates a snapshot, so the loop is unaffected if the children collection
                // changes during the recursive removals.
                foreach (var childViewModel in groupViewModel.ChildrenVms.ToList())
                {
                    RemoveViewModel(childViewModel);
                }
            }

            ViewModel.Animations.Remove(animationViewModel);
            if (ViewModel.CurrentAnimations.Contains(animationViewModel))
            {
                ViewModel.CurrentAnimations.Remove(animationViewModel);
            }

            // Materialized first, because removing from SelectedKeyframes while its Where query is
            // being enumerated would invalidate the enumeration.
            var keyframes = ViewModel.SelectedKeyframes.Where(x => x.AnimationGuid == animationViewModel.Guid).ToList();
            foreach (var keyframe in keyframes)
            {
                ViewModel.SelectedKeyframes.Remove(keyframe);
            }

            if (ViewModel.SelectedAnimations.Contains(animationViewModel))
            {
                ViewModel.SelectedAnimations.Remove(animationViewModel);
            }

            // Disposed last, after all references from the timeline collections have been removed.
            animationViewModel.Dispose();
        }

        #endregion Event Handlers

        /// <summary>
        /// Non-null only between a drag start and its drag end.
        /// </summary>
        private ICompositeCommandHelper _dragDropCompositeCommand;

        private void HandleAnimationElementDragStart(object sender, EventArgs e)
        {
            // A second drag start before the end is ignored, so one drag opens exactly one
            // composite command.
            if (_dragDropCompositeCommand != null)
            {
                return;
            }

            // The helper stays open until HandleAnimationElementDragEnd disposes it.
            _dragDropCompositeCommand = uiChanger.BeginCompositeCommand();
        }

        private void HandleAnimationElementDragEnd(object sender, EventArgs e)
        {
            if (_dragDropCompositeCommand == null)
            {
                return;
            }

            // Disposing the helper finishes the drag's composite command. Clearing the field then
            // lets the next drag open a new one.
            _dragDropCompositeCommand.Dispose();
            _dragDropCompositeCommand = null;
        }
    }
}
