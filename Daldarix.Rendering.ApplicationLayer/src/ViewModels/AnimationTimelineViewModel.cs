/*
 * Exposes the animations of the current motion study (an animation set) to a WPF timeline, and
 * keeps them in step with the document selection and with an animation playback manager. The
 * CurrentModelSetDataModel setter builds one MotionStudyViewNode per animation set. Assigning
 * CurrentMotionStudy loads that set into the playback manager and refills CurrentAnimations from
 * Animations. CurrentAnimations is shown through a live-sorted, live-filtered
 * CollectionViewSource, and filter, search and sort state is copied down into every nested
 * GroupedAnimationVm. Edits go through uiChanger, mostly inside composite commands so that one
 * user action is one undoable step. InitializeFilter must run before the view filter exists, and
 * OnBuiltUp/OnTearingDown attach and detach the playback manager's PropertyChanged handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Animation;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Controls;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.ListView;
using Daldarix.LorbeTra.Clipboard.Manage;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Microsoft.Practices.ObjectBuilder;
using System.Collections.ObjectModel;
using Daldarix.Presentation.BasicControls.SmartComboBox;
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public partial class AnimationTimelineViewModel : BaseViewModel, IAnimationTimelineViewModel, INotifyPropertyChanged, IBuilderAware
    {
        /// <summary>
        /// Seconds kept between the current time and the left edge of the view while playing. The
        /// speed commands also use it as their step of 0.1.
        /// </summary>
        private const double BackTimeBuffer = 0.1;
        /// <summary>
        /// Seconds by which CalculateViewStartEnd slides the view window on each loop pass.
        /// </summary>
        private const double CurrentTimeIncrement = 0.03;
        /// <summary>
        /// Tolerance for comparing doubles in the setters, so a change smaller than 0.001 raises no
        /// notification.
        /// </summary>
        private const double EPSILON = 0.001;
        /// <summary>
        /// Seconds kept between the current time and the right edge of the view while playing
        /// forward.
        /// </summary>
        private const double ForwardTimeBuffer = 0.2;
        /// <summary>
        /// Shortest visible span in seconds that zooming in may produce, and the span above which
        /// zooming in is enabled.
        /// </summary>
        private const double MinViewLength = 3d;
        /// <summary>
        /// Deepest Level a group nesting may reach; CanGroup rejects drops that would put any
        /// animation below it.
        /// </summary>
        private const uint MAX_ANIMATION_DEPTH = 10u;
        /// <summary>
        /// Holds the timeline view mode, sort property and order, frames per second, minimized
        /// state and auto-keyframe default that several properties read and write directly.
        /// </summary>
        private readonly IUserSettings userSettings;

        private readonly IAnimationSettings animationSettings;
        private readonly IAnimationPlaybackManager animationPlaybackManager;
        private readonly IKeyframeCreator keyframeCreator;
        private readonly IUiChanger uiChanger;
        private readonly IDataProvider dataProvider;
        /// <summary>
        /// Receives the selected animations from SelectedAnimationsCollectionChanged.
        /// </summary>
        private readonly AnimationEditorViewModel animationEditor;
        /// <summary>
        /// Receives the selected keyframes from SelectedKeyframesCollectionChanged, and loses
        /// keyframes when their animation is deselected.
        /// </summary>
        private readonly KeyframeEditorViewModel keyframeEditor;

        /// <summary>
        /// Captured in the constructor; InvalidateCommands reposts itself here when it is called
        /// from another thread.
        /// </summary>
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// The two selection collections are kept mutually exclusive: adding to one clears the
        /// other through the collection-changed handlers.
        /// </summary>
        private readonly ObservableCollection<IAnimationViewModel> selectedAnimations;
        private readonly ObservableCollection<IKeyframeViewModel> selectedKeyframes;

        /// <summary>
        /// The keys of framesPerSecondOptions, so every offered mode has a label.
        /// </summary>
        private readonly IEnumerable<double> framesPerSecondModes;
        private readonly Dictionary<double, String> framesPerSecondOptions;

        /// <summary>
        /// Re-entrancy guard. While one selection handler clears the other collection, the other
        /// handler sees this flag and returns at once instead of clearing back.
        /// </summary>
        private bool isInternalSelectionChange;

        /// <summary>
        /// Visible time window in seconds. It starts at 0 to 1 until zoom, pan or playback moves
        /// it.
        /// </summary>
        private double viewStart;
        private double viewEnd = 1d;

        private double minSpeed = 0.1;
        private double maxSpeed = 10;

        private double maxDuration;

        private double rulerTickInterval = 0.125;

        private bool isAutoKeyframing;

        /// <summary>
        /// Owner types that pass the view filter. AnimationFilterPropertyCommand edits it, and
        /// UpdateGroup copies it into each group.
        /// </summary>
        public ObservableList<AnimationOwnerType> SelectedAnimationTypes { get; set; } = new ObservableList<AnimationOwnerType>();

        /// <summary>
        /// AND-combination of filters. UpdateFilter adds _viewFilter to it once, then calls
        /// RefreshFilter.
        /// </summary>
        private readonly MultiFilter _internalFilter = new MultiAndFilter();

        /// <summary>
        /// Predicate built by InitializeFilter; it stays null until that call.
        /// </summary>
        private Predicate<object> _viewFilter;

        private bool isEditPanelOpen;

        /// <summary>
        /// Stores the dependencies, builds the collections and editors, and wires the selection
        /// handlers and the document-selection listener. The playback manager's events are attached
        /// later in OnBuiltUp, not here.
        /// </summary>
        public AnimationTimelineViewModel(
            IContext context,
            IUserSettings userSettings,
            IAnimationSettings animationSettings,
            IAnimationPlaybackManager animationPlaybackManager,
            IKeyframeCreator keyframeCreator,
            IUiChanger uiChanger,
            IDataProvider dataProvider,
            IComposerProductSettings composerProductSettings,
            IDocumentBaseContext documentContext,
            IAnimationDataProvider animationDataProvider,
            DocumentViewModel documentViewModel)
        {
            this.userSettings = userSettings;
            this.composerProductSettings = composerProductSettings;
            this.dataProvider = dataProvider;
            this.uiChanger = uiChanger;
            this.animationPlaybackManager = animationPlaybackManager;
            this.keyframeCreator = keyframeCreator;
            this.animationSettings = animationSettings;
            this.documentContext = documentContext;
            _animationDataProvider = animationDataProvider;
            _documentViewModel = documentViewModel;

            FeatureSettings = composerProductSettings.FeatureSettings;

            // The thread that constructs this object becomes the thread on which commands are
            // revalidated, so construction has to happen on the UI thread.
            dispatcher = Dispatcher.CurrentDispatcher;
            Animations = new SelectableList<IAnimationViewModel>();
            
            CurrentAnimations = new ObservableCollection<IAnimationViewModel>();
            // Live sorting and filtering let the view re-sort and re-filter when a registered
            // property changes on an item, not only when items are added or removed.
            // UpdateSortDescription and InitializeFilter register those properties.
            _currentAnimationsView = new CollectionViewSource()
            {
                Source = CurrentAnimations,
                IsLiveSortingRequested = true,
                IsLiveFilteringRequested = true
            };

            selectedAnimations = new ObservableCollection<IAnimationViewModel>();
            // These handlers push selection into the editors, keep the two selections exclusive
            // and mirror animation selection back to the document.
            selectedAnimations.CollectionChanged += SelectedAnimationsCollectionChanged;
            selectedKeyframes = new ObservableCollection<IKeyframeViewModel>();
            selectedKeyframes.CollectionChanged += SelectedKeyframesCollectionChanged;

            // Auto keyframing starts from the user's saved default; the IsAutoKeyframing setter
            // later writes it back.
            isAutoKeyframing = this.userSettings.EnableAutoKeyframingByDefault;

            // The playback manager starts with the saved looping default; IsLooping saves any
            // later change as the new default.
            animationPlaybackManager.IsLooping = this.animationSettings.EnableLoopingByDefault;

            
            // Keys are frame rates in frames per second and values are localized labels.
            // SelectedFramePerSecondDescription looks up the exact key, so a rate not listed here
            // shows an empty label.
            framesPerSecondOptions = new Dictionary<double, string>
                                     {
                                         {5, ApplicationLayerResource.ATVM_Lowest_FPS_DictionaryEntry},
                                         {15, ApplicationLayerResource.ATVM_Low_DictionaryEntry},
                                         {24, ApplicationLayerResource.ATVM_Film_DictionaryEntry},
                                         {25, ApplicationLayerResource.ATVM_PAL_Frame_DictionaryEntry},
                                         {30, ApplicationLayerResource.ATVM_NTSC_Frame_DictionaryEntry},
                                         {50, ApplicationLayerResource.ATVM_PAL_Field_DictionaryEntry},
                                         {60, ApplicationLayerResource.ATVM_NTSC_Field_DictionaryEntry},
                                         {120, ApplicationLayerResource.ATVM_High_DictionaryEntry},
                                     };
            framesPerSecondModes = framesPerSecondOptions.Keys;

            // The editors are created here, not injected, and share uiChanger so that their edits
            // are undoable too.
            animationEditor = new AnimationEditorViewModel(uiChanger, animationPlaybackManager);
            keyframeEditor = new KeyframeEditorViewModel(uiChanger, animationDataProvider);
            physicsManagerViewModel = context.Get<PhysicsManagerViewModel>();

            maxDuration = this.animationSettings.DefaultTimelineMaxDuration;
            // Time display starts in seconds; SwitchTimeFormatCommand toggles it to frames and
            // back.
            timeDisplayMode = AnimationTimelineTimeDisplayMode.Time;
            // Rebuilds SelectedAnimations whenever the document's selection changes.
            // _isSelectingDataModels blocks the echo: without it, each change to
            // SelectedAnimations would make SelectedAnimationsCollectionChanged push the selection
            // back to the document and retrigger this handler.
            documentViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName.Equals("SelectedItems"))
                {
                    if (_isSelectingDataModels)
                    {
                        return;
                    }

                    _isSelectingDataModels = true;
                    // Clear raises a Reset, which deselects every animation and empties both
                    // editors before the matching animations are re-added. Each Add then clears
                    // the keyframe selection.
                    SelectedAnimations.Clear();
                    foreach (var dm in _documentViewModel.SelectedDataModels.OfType<IAnimatableDataModel>())
                    {
                        foreach (var animDm in dm.Animations)
                        {
                            // Matches by data model reference across the whole nested tree, so
                            // animations inside groups can be selected. Animations that are not in
                            // the current motion study have no view model and are skipped.
                            var vm = CurrentAnimationsRecursive.FirstOrDefault(anim => anim.AnimationDataModel == animDm);
                            if (vm != null)
                            {
                                SelectedAnimations.Add(vm);
                            }
                        }
                    }

                    _isSelectingDataModels = false;
                }
            };
        }

        private PhysicsManagerViewModel physicsManagerViewModel;

        private bool _isPhysicsManagerOpen;

        /// <summary>
        /// Opening or closing the physics manager clears both selections and always sets
        /// IsEditPanelOpen to true, even when the value is false. CloseEditPanel therefore sets
        /// this first and closes the panel afterwards.
        /// </summary>
        public bool IsPhysicsManagerOpen
        {
            get => _isPhysicsManagerOpen;
            set
            {
                SelectedAnimations.Clear();
                SelectedKeyframes.Clear();

                _isPhysicsManagerOpen = value;

                IsEditPanelOpen = true;

                RaiseThisPropertyChanged("IsPhysicsManagerOpen");
            }
        }

        /// <summary>
        /// One node per animation set of the current model set. The CurrentModelSetDataModel setter
        /// rebuilds it; AnimationSetsCollectionChanged adds and removes nodes one at a time.
        /// </summary>
        private ObservableCollection<MotionStudyViewNode> _motionStudyNodes = new ObservableCollection<MotionStudyViewNode>();

        public ObservableCollection<MotionStudyViewNode> MotionStudyNodes
        {
            get => _motionStudyNodes;
            set
            {
                _motionStudyNodes = value;
                RaiseThisPropertyChanged("MotionStudyNodes");
            }
        }

        private IModelSetDataModel _currentModelSetDataModel;
        /// <summary>
        /// Moves the AnimationSets subscription from the previous model set to the new one, then
        /// rebuilds the nodes and selects the model set's current animation set.
        /// </summary>
        public IModelSetDataModel CurrentModelSetDataModel
        {
            get => _currentModelSetDataModel;
            set
            {
                // Unhooking stops animation sets added to or removed from the previous model set
                // from changing this timeline's nodes.
                if (_currentModelSetDataModel != null)
                {
                    _currentModelSetDataModel.AnimationSets.CollectionChanged -= AnimationSetsCollectionChanged;
                }

                _currentModelSetDataModel = value;
                _currentModelSetDataModel.AnimationSets.CollectionChanged += AnimationSetsCollectionChanged;

                // With no current set guid or no sets, the nodes are emptied and
                // CurrentMotionStudy is left alone; its getter then returns null because there are
                // no nodes.
                if (_currentModelSetDataModel.CurrentAnimationSetGuid == Guid.Empty || !_currentModelSetDataModel.AnimationSets.Any())
                {
                    MotionStudyNodes.Clear();
                    return;
                }

                var currentSet = CurrentModelSetDataModel.GetCurrentAnimationSet();

                MotionStudyNodes.Clear();
                foreach (var animationSetDataModel in CurrentModelSetDataModel.AnimationSets)
                {
                    MotionStudyNodes.Add(new MotionStudyViewNode(animationSetDataModel, uiChanger));
                }
                // The model set's current animation set must be among its AnimationSets, or First
                // throws. The assignment runs the CurrentMotionStudy setter, which loads the set
                // into playback and refills CurrentAnimations.
                CurrentMotionStudy = MotionStudyNodes.First(node => node.AnimationSet == currentSet);
            }
        }

        private MotionStudyViewNode _currentMotionStudy;

        /// <summary>
        /// Returns null whenever there are no nodes, even if the field still holds an earlier node.
        /// </summary>
        public MotionStudyViewNode CurrentMotionStudy
        {
            get
            {
                if (!MotionStudyNodes.Any())
                {
                    return null;
                }

                return _currentMotionStudy;
            }
            // Null values and the already current node are ignored. Otherwise the setter records
            // the choice on both the document-side and local model sets, tells the first view
            // context, hands the document-side set to the playback manager and rewinds to 0. It
            // then clears the animation selection, refills CurrentAnimations and pushes the
            // filter, search and sort state into every group.
            set
            {
                if (value == null)
                {
                    return;
                }

                if (_currentMotionStudy == value)
                {
                    return;
                }

                _currentMotionStudy = value;

                // The data provider returns the document-side counterpart of each model. Both
                // copies receive the new set's guid, each taken from its own side.
                var animationSetAccountingForPreview = _animationDataProvider.GetMappedDataModelAnimationToDocument<IModelSetDataModel>(CurrentModelSetDataModel);
                var currentAnimationSetFromDocument =_animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimationSetDataModel>(value.AnimationSet);
                ((ModelSetDataModel)animationSetAccountingForPreview).CurrentAnimationSetGuid = currentAnimationSetFromDocument.Guid;
                ((ModelSetDataModel)CurrentModelSetDataModel).CurrentAnimationSetGuid = value.AnimationSet.Guid;


                // Uses the first view context found under the document; First throws if the
                // document has none.
                documentContext.FindAllDescendentsInclusive<IViewBaseContext>()
                    .First().Get<IAnimationCurrents>().CurrentAnimationSet = value.AnimationSet;

                var animationSetDataModel = value.AnimationSet;

                animationPlaybackManager.SetAnimationSet(_animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimationSetDataModel>(animationSetDataModel));

                // Switching motion studies always starts playback time at 0.
                animationPlaybackManager.CurrentTime = 0f;

                // Clearing raises a Reset in SelectedAnimationsCollectionChanged, which also
                // empties the animation and keyframe editors.
                if (SelectedAnimations.Any())
                {
                    SelectedAnimations.Clear();
                }

                // Only the top-level view models whose data model is directly in the set's
                // Animations are added. Nested animations reach the view through their group's
                // ChildrenVms.
                CurrentAnimations.Clear();
                foreach (var vm in Animations)
                {
                    if (animationSetDataModel.Animations.Any(anim => anim == vm.AnimationDataModel))
                    {
                        CurrentAnimations.Add(vm);
                    }
                }

                // Newly shown groups may hold stale filter, search or sort state, so every group
                // in the tree receives the timeline's current values.
                foreach (var groupedAnimationVm in CurrentAnimationsRecursive.OfType<GroupedAnimationVm>())
                {
                    UpdateGroup(groupedAnimationVm);
                }

                RaiseThisPropertyChanged("CurrentMotionStudy");
            }
        }

        /// <summary>
        /// Create a auto generated Motions Study name 
        /// </summary>
        public string NewMotionStudyName
        {
            // Returns null while no project is loaded. Otherwise the document's name manager
            // builds a name for an AnimationSetDataModel from the localized base text.
            get
            {
                if (dataProvider.Project == null)
                {
                    return null;
                }

                return documentContext.Get<IObjectNameManager>().CreateName(typeof(AnimationSetDataModel), ApplicationLayerResource.Motion_Study_Name);
            }
        }
       
        /// <summary>
        /// Depth-first removal. A group's children are removed before the group itself, working on
        /// a ToList snapshot because each removal changes the collection being walked. A non-group
        /// animation is also detached from the project animatable that holds its document-side
        /// copy. Every removal goes through uiChanger, so it becomes part of the caller's composite
        /// command.
        /// </summary>
        private void DeleteAnimationRecursively(IAnimationDataModel dataModel, MotionStudyViewNode node)
        {
            if (dataModel is IGroupedAnimationDm groupedAnimationDm)
            {
                foreach (var child in groupedAnimationDm.Animations.ToList())
                {
                    DeleteAnimationRecursively(child, node);
                }

            }

            if (dataModel is IGroupedAnimationDm)
            {
                //Grouped Animations don't have a copy in the document.
            }
            else
            {
                var docLayerAnimation = _animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimationDataModel>(dataModel);
                // Scans the whole project tree for each animation, looking for the animatable
                // whose Animations holds the document-side copy. No owner found means no detach.
                var docAnimatable = dataProvider.Project.Traverse().OfType<IAnimatableDataModel>().FirstOrDefault(x => x.Animations.Contains(docLayerAnimation));
                if (docAnimatable != null)
                {
                    
                    uiChanger.RemoveReference(docAnimatable, "Animations", dataModel);
                }
            }

            // A nested animation is removed from its parent group; a top-level one is removed from
            // the motion study's animation set.
            var parentAnimation = dataModel.Parent;
            if (parentAnimation != null)
            {
                uiChanger.RemoveReference(parentAnimation, "Animations", dataModel); // Undo/Redo 
            }
            else
            {
                uiChanger.RemoveReference(node.AnimationSet, "Animations", dataModel);
            }
        }

        private RelayCommand _createNewMotionStudyCommand;

        /// <summary>
        /// The parameter is the new motion study's name. The set starts at 30 frames per second
        /// with auto sizing off. Adding it to the model set raises AnimationSetsCollectionChanged,
        /// which creates its node and makes it current.
        /// </summary>
        public ICommand CreateNewMotionStudyCommand
        {
            get { return _createNewMotionStudyCommand ?? (_createNewMotionStudyCommand = new RelayCommand(param =>
                       {
                           var context = (IContext)documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First();
                           
                           var modelSetDm = context.Get<IAnimationCurrents>().CurrentModelSet;
                           var worldDm = context.Get<IAnimationCurrents>().CurrentWorld;
                           var set = new AnimationSetDataModel()
                           {
                               Name = (string)param,
                               DefaultFramesPerSecond = 30f,
                               AutomaticallySetDurationToLastKeyframeTime = false,
                           };
                           uiChanger.AddReference(worldDm, "AnimationSets", set);
                           uiChanger.AddReference(modelSetDm, "AnimationSets", set);

                           
                       })); }
        }

        private RelayCommand _deleteMotionStudyCommand;

        /// <summary>
        /// Enabled only while there is more than one motion study, so at least one always remains.
        /// Inside one composite command, every animation of the set is deleted from a snapshot
        /// list, then the set is removed from the model set and the world.
        /// </summary>
        public ICommand DeleteMotionStudyCommand
        {
            get
            {
                return _deleteMotionStudyCommand ?? (_deleteMotionStudyCommand = new RelayCommand(param =>
                    {
                        var node = (MotionStudyViewNode)param;
                        using (uiChanger.BeginCompositeCommand())
                        {
                            foreach (var animationDm in new List<IAnimationDataModel>(node.AnimationSet.Animations))
                            {
                                DeleteAnimationRecursively(animationDm, node);
                            }

                            var doc = documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First();
                            var modelSetDm = doc.Get<IAnimationCurrents>().CurrentModelSet;
                            var worldDm = doc.Get<IAnimationCurrents>().CurrentWorld;

                            // Removing the set from the model set raises
                            // AnimationSetsCollectionChanged, which moves CurrentMotionStudy to a
                            // neighbor before the node is dropped.
                            uiChanger.RemoveReference(modelSetDm, "AnimationSets", node.AnimationSet);
                            uiChanger.RemoveReference(worldDm, "AnimationSets", node.AnimationSet);
                        }
                    },
                    a => MotionStudyNodes.Count > 1));
            }
        }

        private RelayCommand _viewModeCommand;

        public ICommand ViewModeCommand
        {
            // The parameter must be a ViewModes value. The command is enabled only while the
            // current motion study has animations.
            get { return _viewModeCommand ?? (_viewModeCommand = new RelayCommand(param => ViewMode = (ViewModes)param, a => CurrentAnimations.Any())); }
        }

        private ICommand _duplicateMotionStudyCommand;

        /// <summary>
        /// Clones the document-side copy of the current set, renames it to the parameter, and
        /// replaces each top-level animation with a duplicate. AnimationActions.Duplicate records
        /// each new animation against its animatable in animDict, and those pairs are attached once
        /// the new set has been added to the world and model set.
        /// </summary>
        public ICommand DuplicateMotionStudyCommand
        {
            get
            {
                return _duplicateMotionStudyCommand ?? (_duplicateMotionStudyCommand = new RelayCommand(
                    param =>
                    {
                        var doc = documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First();
                        var modelSetDm = doc.Get<IAnimationCurrents>().CurrentModelSet;
                        var worldDm = doc.Get<IAnimationCurrents>().CurrentWorld;

                        var newAnimationSet = (IAnimationSetDataModel)((ICloneableWithGuids)_animationDataProvider.GetMappedDataModelAnimationToDocument<IAnimationSetDataModel>(CurrentMotionStudy.AnimationSet)).Clone(true);
                        ((AnimationSetDataModel)newAnimationSet).Name = (string)param;
                        // The snapshot lets the loop change newAnimationSet.Animations. Removing
                        // each item and appending its duplicate keeps the order: for [A, B] the
                        // list goes [B, A'] and then [A', B'].
                        var animationDmList = new List<IAnimationDataModel>(newAnimationSet.Animations);

                        var actions = new AnimationActions();
                        using (uiChanger.BeginCompositeCommand())
                        {
                            var animDict = new Dictionary<IAnimationDataModel, IAnimatableDataModel>();
                            foreach (var item in animationDmList)
                            {
                                newAnimationSet.Animations.Remove(item);
                                var duplicated = actions.Duplicate(item, dataProvider, ref animDict, null);
                                newAnimationSet.Animations.Add(duplicated);
                            }

                            uiChanger.AddReference(worldDm, "AnimationSets", newAnimationSet);
                            uiChanger.AddReference(modelSetDm, "AnimationSets", newAnimationSet);

                            // Entries with no animatable, such as ones Duplicate maps to null, get
                            // no owner reference.
                            foreach (var animationDataModel in animDict.Keys)
                            {
                                var anim = animDict[animationDataModel];
                                if (anim != null)
                                {
                                    uiChanger.AddReference(anim, "Animations", animationDataModel);
                                }
                            }
                        }
                    }));
            }
        }

        private RelayCommand _editMotionStudyCommand;
        private readonly CollectionViewSource _currentAnimationsView;

        public ICommand EditMotionStudyCommand
        {
            get
            {
                // The parameter is the SmartComboBox being edited. Its edit text goes through
                // MotionStudyViewNode.Name, which records a change only when the text differs.
                return _editMotionStudyCommand ?? (_editMotionStudyCommand = new RelayCommand(param => CurrentMotionStudy.Name = ((Presentation.BasicControls.SmartComboBox.SmartComboBox)param).EditControlText));
            }
        }

        /// <summary>
        /// Each added set gets a node and becomes current, so after several additions the last one
        /// is current. For each removed set that is current while other nodes exist, the selection
        /// first moves to the previous node, or to the second node when it was first. Only then is
        /// its node dropped.
        /// </summary>
        private void AnimationSetsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<IAnimationSetDataModel>())
                {
                    var node = new MotionStudyViewNode(item, uiChanger);
                    MotionStudyNodes.Add(node);
                    CurrentMotionStudy = node;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var oldAnimationSet in e.OldItems.OfType<IAnimationSetDataModel>())
                {
                    // With nodes [S0, S1, S2], removing current S0 selects S1, and removing
                    // current S2 also selects S1. A lone node is removed without moving the
                    // selection.
                    if (CurrentMotionStudy.AnimationSet == oldAnimationSet && MotionStudyNodes.Count > 1)
                    {
                        var i = MotionStudyNodes.IndexOf(CurrentMotionStudy);
                        if (i == 0)
                        {
                            CurrentMotionStudy = MotionStudyNodes.ElementAt(1);
                        }
                        else
                        {
                            CurrentMotionStudy = MotionStudyNodes.ElementAt(i - 1);
                        }
                    }

                    // First throws if the removed set has no node, so nodes have to stay in step
                    // with the model set's AnimationSets.
                    MotionStudyNodes.Remove(MotionStudyNodes.First(node => node.AnimationSet == oldAnimationSet));
                }
            }

        }

        /// <summary>
        /// Stored in the user settings object. Unlike FramesPerSecond and IsMinimized, it does not
        /// call Save here.
        /// </summary>
        public ViewModes ViewMode
        {
            get => userSettings.TimelineViewMode;
            set
            {
                if (userSettings.TimelineViewMode == value)
                {
                    return;
                }

                userSettings.TimelineViewMode = value;

                RaiseThisPropertyChanged(nameof(ViewMode));
            }
        }

        /// <summary>
        /// Maps each sort option to the item property name used for the SortDescription and for
        /// live sorting; Type sorts on "OwnerType".
        /// </summary>
        private readonly Dictionary<SortProperties, string> _supportedSortProperties = new Dictionary<SortProperties, string>
        {
            { SortProperties.None, "None" },
            { SortProperties.Name, "Name" },
            { SortProperties.Type, "OwnerType" }
        };

        public IEnumerable<SortProperties> SupportedSortProperties => _supportedSortProperties.Keys;

        private RelayCommand _sortOrderCommand;
        public ICommand SortOrderCommand
        {
            get { return _sortOrderCommand ?? (_sortOrderCommand = new RelayCommand(param => SortOrder = (ListSortDirection)param)); }
        }

        private RelayCommand _toggleSortOrderCommand;

        public ICommand ToggleSortOrderCommand
        {
            // An optional SortProperties parameter switches the property first, then the direction
            // flips either way. For example, with Ascending order, invoking it with Name gives
            // Name sorted Descending.
            get { return _toggleSortOrderCommand ?? (_toggleSortOrderCommand = new RelayCommand(param =>
            {
                if (param is SortProperties)
                {
                    var sortProperty = (SortProperties) param;
                    SortProperty = sortProperty;
                }

                SortOrder = SortOrder == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            })); }
        }

        private RelayCommand _sortPropertyCommand;
        public ICommand SortPropertyCommand
        {
            get
            {
                return _sortPropertyCommand ?? (_sortPropertyCommand = new RelayCommand(param => SortProperty = (SortProperties)param));
            }
        }

        /// <summary>
        /// Stored in user settings and copied into every group in the tree, so nested lists sort
        /// alike, before the top-level view's sort is rebuilt.
        /// </summary>
        public SortProperties SortProperty
        {
            get => userSettings.TimelineSortProperty;
            set
            {
                if (userSettings.TimelineSortProperty == value)
                {
                    return;
                }

                userSettings.TimelineSortProperty = value;
                foreach (var groupedAnimationVm in CurrentAnimationsRecursive.OfType<GroupedAnimationVm>())
                {
                    groupedAnimationVm.SortProperty = value;
                }

                RaiseThisPropertyChanged(nameof(SortProperty));
                UpdateSortDescription();
            }
        }


        /// <summary>
        /// Same flow as SortProperty: stored, copied into every group, and the sort rebuilt.
        /// </summary>
        public ListSortDirection SortOrder
        {
            get => userSettings.TimelineSortOrder;
            set
            {
                if (userSettings.TimelineSortOrder == value)
                {
                    return;
                }

                userSettings.TimelineSortOrder = value;
                foreach (var groupedAnimationVm in CurrentAnimationsRecursive.OfType<GroupedAnimationVm>())
                {
                    groupedAnimationVm.SortOrder = value;
                }

                RaiseThisPropertyChanged(nameof(SortOrder));
                UpdateSortDescription();
            }
        }

        /// <summary>
        /// The cast to ListCollectionView is needed for CustomSort, which the plain collection view
        /// type does not have.
        /// </summary>
        public ListCollectionView CurrentAnimationsView => (ListCollectionView)_currentAnimationsView.View;

        /// <summary>
        /// Comparer used only for the Type sort; its SortOrder is set before each use.
        /// </summary>
        private readonly IBaseComparer _comparer = new AnimationComparer();

        /// <summary>
        /// Rebuilds sorting inside DeferRefresh, so the view refreshes once when the using block
        /// ends, not after every clear and add. Type sorting uses the custom comparer; Name uses a
        /// SortDescription on the mapped property; None leaves the view unsorted. The filter is
        /// refreshed afterwards.
        /// </summary>
        private void UpdateSortDescription()
        {
            using (_currentAnimationsView.DeferRefresh())
            {
                _currentAnimationsView.SortDescriptions.Clear();
                _currentAnimationsView.LiveSortingProperties.Clear();
                // Cleared so a comparer left over from a Type sort stops applying after switching
                // to Name or None.
                CurrentAnimationsView.CustomSort = null;

                if (SortProperty == SortProperties.Type)
                {
                    _comparer.SortOrder = SortOrder;
                    CurrentAnimationsView.CustomSort = _comparer;
                    // Registering the property for live sorting makes the view re-sort when an
                    // item's value for it changes.
                    _currentAnimationsView.LiveSortingProperties.Add(_supportedSortProperties[SortProperty]);
                }
                else if (SortProperty != SortProperties.None)
                {
                    var sortDescription = new SortDescription(_supportedSortProperties[SortProperty], SortOrder);
                    _currentAnimationsView.SortDescriptions.Add(sortDescription);
                    _currentAnimationsView.LiveSortingProperties.Add(_supportedSortProperties[SortProperty]);
                }
            }

            UpdateFilter();
        }

        private bool _startSearch;

        /// <summary>
        /// Turning search off clears SearchString, which resets the groups' IsMatch flags and
        /// refreshes the filter.
        /// </summary>
        public bool StartSearch
        {
            get => _startSearch;
            set
            {
                _startSearch = value;

                if (!_startSearch)
                {
                    SearchString = string.Empty;
                }

                RaiseThisPropertyChanged(nameof(StartSearch));
            }
        }

        private string _searchString;
        /// <summary>
        /// With text, each nested animation whose name matches marks and expands its group chain up
        /// to the top level, so matches inside collapsed groups become visible and pass the filter.
        /// With empty text, every group's IsMatch is cleared. Either way the text is passed to
        /// every group and the filter refreshed.
        /// </summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                _searchString = value;
                RaiseThisPropertyChanged(nameof(SearchString));
                if (!string.IsNullOrEmpty(_searchString))
                {
                    foreach (var animation in CurrentAnimationsRecursive)
                    {
                        if (animation.Parent is GroupedAnimationVm group && SearchCriteria(animation))
                        {
                            ExpandRoot(group);
                        }
                    }
                }
                else
                {
                    foreach (var animationVm in CurrentAnimationsRecursive.OfType<GroupedAnimationVm>())
                    {
                        animationVm.IsMatch = false;
                    }
                }

                foreach (var animationVm in CurrentAnimationsRecursive.OfType<GroupedAnimationVm>())
                {
                    animationVm.SearchString = value;
                }

                UpdateFilter();
            }
        }

        /// <summary>
        /// Walks up the Parent chain, marking and expanding each group, and stops at the first
        /// parent that is not a group.
        /// </summary>
        private void ExpandRoot(GroupedAnimationVm group)
        {
            group.IsMatch = true;
            group.IsExpanded = true;

            if (group.Parent is GroupedAnimationVm parent)
            {
                ExpandRoot(parent);
            }
        }

        /// <summary>
        /// The Contains check keeps _viewFilter from being added again on later calls. With a null
        /// _viewFilter, null itself would be added.
        /// </summary>
        private void UpdateFilter()
        {
            if (!_internalFilter.Filters.Contains(_viewFilter))
            {
                _internalFilter.Filters.Add(_viewFilter);
            }

            RefreshFilter();
        }

        /// <summary>
        /// Must run before the timeline filters anything. It registers OwnerType for live
        /// filtering, builds the predicate, selects every owner type through
        /// AnimationFilterPropertyCommand (which also refreshes the filter) and applies the sort.
        /// </summary>
        public void InitializeFilter()
        {
            _currentAnimationsView.LiveFilteringProperties.Add(nameof(IAnimationViewModel.OwnerType));

            // An item whose owner type is not selected is hidden. A group marked IsMatch passes
            // whatever its own name, so ancestors of search hits stay visible. With search text,
            // the item's name must contain it; without, the item passes. For example, with text
            // "arm", a group "Body" marked IsMatch passes and an animation "Leg" is hidden.
            _viewFilter = o =>
            {
                var animationVm = (IAnimationViewModel)o;
                if (SelectedAnimationTypes.Contains(animationVm.OwnerType))
                {

                    if (animationVm is GroupedAnimationVm groupVm && groupVm.IsMatch)
                    {
                        return true;
                    }

                    if (!string.IsNullOrEmpty(SearchString))
                    {
                        if (SearchCriteria(animationVm))
                        {
                            return true;
                        }

                        return false;
                    }

                    return true;
                }

                return false;
            };

            AnimationFilterPropertyCommand.Execute(true);

            UpdateSortDescription();
        }

        /// <summary>
        /// Case-insensitive substring test using invariant lower-casing: "RotateArm" matches "arm".
        /// A null name or search string throws, so callers check the string first.
        /// </summary>
        private bool SearchCriteria(IAnimationViewModel animation)
        {
            return animation.Name.ToLowerInvariant().Contains(SearchString.ToLowerInvariant());
        }

        private RelayCommand _animationFilterPropertyCommand;

        /// <summary>
        /// An AnimationOwnerType parameter toggles that type in or out. A bool resets the set: true
        /// selects every enum value and false selects none. Any other parameter throws
        /// ArgumentException. The same parameter is forwarded to every group's command so nested
        /// lists filter alike, then the filter is refreshed.
        /// </summary>
        public ICommand AnimationFilterPropertyCommand
        {
            get
            {
                return _animationFilterPropertyCommand ?? (_animationFilterPropertyCommand = new RelayCommand(param =>
                {
                    if (param is AnimationOwnerType)
                    {
                        var owner = (AnimationOwnerType) param;
                        if (SelectedAnimationTypes.Contains(owner))
                        {
                            SelectedAnimationTypes.Remove(owner);
                        }
                        else
                        {
                            SelectedAnimationTypes.Add(owner);
                        }
                    }

                    else if (param is bool)
                    {
                        var toggleAll = (bool) param;

                        SelectedAnimationTypes.Clear();
                        if (toggleAll)
                        {
                            foreach (var type in Enum.GetValues(typeof(AnimationOwnerType)).Cast<AnimationOwnerType>())
                            {
                                SelectedAnimationTypes.Add(type);
                            }
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Not a valid Argument!");
                    }

                    foreach (var groupVm in CurrentAnimationsRecursive.OfType<GroupedAnimationVm>())
                        groupVm.AnimationFilterPropertyCommand.Execute(param);

                    UpdateFilter();
                }));
            }
        }

        /// <summary>
        /// Copies the timeline's owner-type filter, search text and sort into a group and recurses
        /// into its subgroups. The cast throws if the argument is not a GroupedAnimationVm.
        /// </summary>
        public void UpdateGroup(IAnimationViewModel animation)
        {
            var groupVm = (GroupedAnimationVm) animation;
            groupVm.SelectedAnimationTypes.Clear();
            foreach (var animationOwnerType in SelectedAnimationTypes)
            {
                groupVm.SelectedAnimationTypes.Add(animationOwnerType);
            }

            groupVm.SearchString = _searchString;
            groupVm.SortProperty = SortProperty;
            groupVm.SortOrder = SortOrder;

            foreach (var vm in groupVm.ChildrenVms.OfType<GroupedAnimationVm>())
            {
                UpdateGroup(vm);
            }
        }

        private RelayCommand _createEmptyNewGroupCommand;

        public ICommand CreateEmptyNewGroupCommand
        {
            get
            {
                // Creates a group named by the name manager and seeded with two default keyframes,
                // and appends it to the current motion study's set as one undoable step.
                return _createEmptyNewGroupCommand ?? (_createEmptyNewGroupCommand = new RelayCommand(a =>
                {
                    using (uiChanger.BeginCompositeCommand())
                    {
                        var group = new GroupedAnimationDm
                        {
                            Name = documentContext.Get<IObjectNameManager>().CreateName(typeof(GroupedAnimationDm), ApplicationLayerResource.Grouped_Animation_Name)
                        };
                        group.Keyframes.Add(new AnimationKeyframeDataModel());
                        group.Keyframes.Add(new AnimationKeyframeDataModel());

                        uiChanger.AddReference(CurrentMotionStudy.AnimationSet, "Animations", group);
                    }
                }));
            }
        }

        private RelayCommand _createNewCameraSequenceAnimationCommand;
        public ICommand CreateNewCameraSequenceAnimationCommand
        {
            get
            {
                // Creates a camera sequence holding one switch keyframe at the current time,
                // pointing at the project's current camera, and appends it to the set. The command
                // is enabled only while the set has no camera sequence, so it never creates a
                // second one.
                return _createNewCameraSequenceAnimationCommand ?? (_createNewCameraSequenceAnimationCommand = new RelayCommand(a =>
                {
                    using (uiChanger.BeginCompositeCommand())
                    {
                        var context = documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First();
                        var cameraSequenceAnimationDm = new CameraSequenceAnimationDataModel
                        {
                            Name = documentContext.Get<IObjectNameManager>().CreateName(typeof(CameraSequenceAnimationDataModel), ApplicationLayerResource.CameraSequence_Animation_Name),
                            SequenceAnimationData = new SequenceAnimationData<ICameraDataModel>()
                        };

                        var keyframe = new CameraSwitchKeyframeDm
                        {
                            Time = (float)CurrentTime,
                            Camera = context.Get<IProjectCurrents>().CurrentCamera
                        };

                        cameraSequenceAnimationDm.Keyframes.Add(keyframe);
                        uiChanger.AddReference(CurrentMotionStudy.AnimationSet, "Animations", cameraSequenceAnimationDm);
                    }
                },
                a => !CurrentMotionStudy.AnimationSet.Animations.OfType<ICameraSequenceAnimationDataModel>().Any()));
            }
        }

        /// <summary>
        /// WPF routed-command query for grouping the selection; handled only by this method.
        /// </summary>
        public void CanAddSelectionsToNewGroup(object sender, CanExecuteRoutedEventArgs e)
        {
            //Can add selected animations to new group if one or more animations are selected
            e.CanExecute = SelectedAnimations.Any();
        }

        /// <summary>
        /// Creates a new top-level group, then moves each selected animation out of its parent
        /// group, or out of the set, into it and updates its Parent. All of this is one composite
        /// command.
        /// </summary>
        public void AddSelectionsToNewGroup(object sender, ExecutedRoutedEventArgs e)
        {
            using (uiChanger.BeginCompositeCommand())
            {
                // If we don't copy the collection and iterate, an InvalidOperationException is thrown
                // when removing the references
                var animationVmList = SelectedAnimations.ToList();

                // build the group model
                var group = new GroupedAnimationDm
                {
                    Name = documentContext.Get<IObjectNameManager>().CreateName(typeof(GroupedAnimationDm), ApplicationLayerResource.Grouped_Animation_Name)
                };
                group.Keyframes.Add(new AnimationKeyframeDataModel());
                group.Keyframes.Add(new AnimationKeyframeDataModel());

                // append group to animationSet
                uiChanger.AddReference(CurrentMotionStudy.AnimationSet, "Animations", group);

                // add animations to group
                foreach (var vm in animationVmList)
                {
                    var animDm = vm.AnimationDataModel;

                    // reference to current parent group
                    if (animDm.Parent is GroupedAnimationDm parent)
                    {
                        // MoveReferenceAcross takes the destination first and the source second.
                        uiChanger.MoveReferenceAcross(group, parent, "Animations", animDm);
                    }
                    // no parent, remove from current animationSet
                    else
                    {
                        uiChanger.MoveReferenceAcross(group, CurrentMotionStudy.AnimationSet, "Animations", animDm);
                    }

                    // set parent group reference
                    uiChanger.ChangeProperty(animDm, "Parent", group);
                }
            }
        }

        /// <summary>
        /// LINQ All is true on an empty sequence, so ungrouping is enabled with nothing selected;
        /// executing it then changes nothing.
        /// </summary>
        public void CanUngroup(object sender, CanExecuteRoutedEventArgs e)
        {
            //Can ungroup if all selected animations are children of some group
            e.CanExecute = SelectedAnimations.All(anim => anim.Parent != null);
        }

        /// <summary>
        /// Each selected animation moves to the top level of the current set, not to its parent's
        /// parent, and its Parent is cleared. All moves form one composite command.
        /// </summary>
        public void UngroupSelectedAnimations(object sender, ExecutedRoutedEventArgs e)
        {
            var animationVmList = SelectedAnimations.ToList();

            using (uiChanger.BeginCompositeCommand())
            {
                foreach (var vm in animationVmList)
                {
                    var animDm = vm.AnimationDataModel;
                    var parentGroup = animDm.Parent;

                    // move to animationSet in the same position
                    uiChanger.MoveReferenceAcross(CurrentMotionStudy.AnimationSet, parentGroup, "Animations", animDm);

                    // reset parent group reference
                    uiChanger.ChangeProperty(animDm, "Parent", (IGroupedAnimationDm)null);
                }
            }
        }

        /// <summary>
        /// Drop rule for grouping by drag. Camera sequences can neither be dragged into a group nor
        /// receive one. Self-drops and drops onto the current parent are refused. A dragged group
        /// is refused if its deepest child would pass MAX_ANIMATION_DEPTH, or if the target lies
        /// inside it, which would create a cycle.
        /// </summary>
        public bool CanGroup(IAnimationViewModel draggedAnimation, IAnimationViewModel targetGroup)
        {
            //cameraSequence animations cannot be grouped
            if (draggedAnimation is CameraSequenceAnimationViewModel)
            {
                return false;
            }

            //Can't group to itself
            if (draggedAnimation == targetGroup)
            {
                return false;
            }

            //Don't allow groups that have no changes to be grouped.
            if (draggedAnimation.Parent != null && draggedAnimation.Parent == targetGroup)
            {
                return false;
            }

            //cameraSequence animations cannot be a target group
            if (targetGroup is CameraSequenceAnimationViewModel)
            {
                return false;
            }

            //Target group can't be at max depth. No animation could be added.
            if (targetGroup.Level == MAX_ANIMATION_DEPTH)
            {
                return false;
            }

            if (draggedAnimation is GroupedAnimationVm groupedAnimationVmCheckingForMaxDepth)
            {
                foreach (var animVm in groupedAnimationVmCheckingForMaxDepth.AllChildrenRecursive)
                {
                    // Depth of each descendant once rebased under the target. A dragged group at
                    // Level 1 with a descendant at Level 3, dropped on a target at Level 8, gives
                    // 3 - 1 + 8 + 1 = 11, which exceeds 10, so the drop is refused.
                    var animLocalHeight = animVm.Level - groupedAnimationVmCheckingForMaxDepth.Level + targetGroup.Level + 1;
                    if (animLocalHeight > MAX_ANIMATION_DEPTH)
                        return false;
                }

                return !groupedAnimationVmCheckingForMaxDepth.HasDescendant(targetGroup);
            }

            return true;
        }

        /// <summary>
        /// The test below reduces to whether the target is a group. If it is, the dragged animation
        /// moves into it from its parent group or the set. If not, a new group takes the target's
        /// place and receives the target and then the dragged animation. For example, dropping
        /// top-level A on top-level B leaves a new top-level group holding [B, A].
        /// </summary>
        public void Group(IAnimationViewModel draggedAnimation, IAnimationViewModel targetGroup)
        {
            var animSet = CurrentMotionStudy.AnimationSet;
            var animDm = draggedAnimation.AnimationDataModel;
            var targetGroupDm = targetGroup.AnimationDataModel;

            // moving animations into an existing group
            if (draggedAnimation is GroupedAnimationVm && targetGroup is GroupedAnimationVm || targetGroup is GroupedAnimationVm)
            {
                using (uiChanger.BeginCompositeCommand())
                {
                    var parentGroup = animDm.Parent;

                    // move to target group
                    if (parentGroup != null)
                    {
                        uiChanger.MoveReferenceAcross(targetGroupDm, parentGroup, "Animations", animDm);
                    }
                    // move to animation set
                    else
                    {
                        uiChanger.MoveReferenceAcross(targetGroupDm, animSet, "Animations", animDm);
                    }

                    //set grp ref for dragged animation
                    uiChanger.ChangeProperty(animDm, "Parent", targetGroupDm);
                }
            }
            // target is not a group: wrap both in a new group
            else
            {
                using (uiChanger.BeginCompositeCommand())
                {
                    // create new grp 
                    var structureHolder = new GroupedAnimationDm
                    {
                        Name = documentContext.Get<IObjectNameManager>().CreateName(typeof(GroupedAnimationDm), ApplicationLayerResource.Grouped_Animation_Name),
                        Parent = _animationDataProvider.GetMappedDataModelAnimationToDocument<IGroupedAnimationDm>(targetGroupDm.Parent)
                    };
                    structureHolder.Keyframes.Add(new AnimationKeyframeDataModel());
                    structureHolder.Keyframes.Add(new AnimationKeyframeDataModel());

                    // add grp to respective parent
                    var targetGroupParent = targetGroupDm.Parent;
                    // The new group is added where the target was, in the target's parent group or
                    // in the set, and the target moves into it first.
                    if (targetGroupParent != null)
                    {
                        uiChanger.AddReference(targetGroupParent, "Animations", structureHolder);
                        uiChanger.MoveReferenceAcross(structureHolder, targetGroupParent, "Animations", targetGroupDm);
                    }
                    else
                    {
                        uiChanger.AddReference(CurrentMotionStudy.AnimationSet, "Animations", structureHolder);
                        uiChanger.MoveReferenceAcross(structureHolder, animSet, "Animations", targetGroupDm);
                    }

                    // move animations to new grp
                    var draggedParent = animDm.Parent;
                    if (draggedParent != null)
                    {
                        uiChanger.MoveReferenceAcross(structureHolder, draggedParent, "Animations", animDm);
                    }
                    else
                    {
                        uiChanger.MoveReferenceAcross(structureHolder, animSet, "Animations", animDm);
                    }

                    //set grp ref for children
                    uiChanger.ChangeProperty(animDm, "Parent", structureHolder);
                    // Both animations now report the new group as their Parent, matching the
                    // references moved above.
                    uiChanger.ChangeProperty(targetGroupDm, "Parent", structureHolder);
                }
            }
        }

        /// <summary>
        /// Pre-order walk that appends each subgroup before its own children.
        /// </summary>
        public void AddChildrenToViewRecursively(GroupedAnimationVm groupedAnimationVm, ref List<IAnimationViewModel> animations)
        {
            foreach (var child in groupedAnimationVm.ChildrenVms)
            {
                if (child is GroupedAnimationVm subgroupVm)
                {
                    animations.Add(subgroupVm);
                    AddChildrenToViewRecursively(subgroupVm, ref animations);
                }
                else
                {
                    animations.Add(child);
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read: top-level items first, then each top-level group's
        /// descendants in pre-order. For CurrentAnimations [G, X], where G holds [Y, H] and H holds
        /// [Z], the result is [G, X, Y, H, Z]. Callers that read it several times rebuild it each
        /// time.
        /// </summary>
        public List<IAnimationViewModel> CurrentAnimationsRecursive
        {
            get
            {
                var allAnimations = new List<IAnimationViewModel>();
                allAnimations.AddRange(CurrentAnimations);

                foreach (var vm in CurrentAnimations.OfType<GroupedAnimationVm>())
                {
                    AddChildrenToViewRecursively(vm, ref allAnimations);
                }

                return allAnimations;
            }
        }

        /// <summary>
        /// Same flattening as CurrentAnimationsRecursive, but over Animations, which holds view
        /// models for every motion study, not only the current one.
        /// </summary>
        public List<IAnimationViewModel> AllAnimationsRecursive
        {
            get
            {
                var allAnimations = new List<IAnimationViewModel>();
                allAnimations.AddRange(Animations);

                foreach (var vm in Animations.OfType<GroupedAnimationVm>())
                {
                    AddChildrenToViewRecursively(vm, ref allAnimations);
                }

                return allAnimations;
            }
        }

        /// <summary>
        /// Called by ObjectBuilder after build-up. From here on, playback manager changes reach
        /// AnimationPlaybackManagerPropertyChanged.
        /// </summary>
        public void OnBuiltUp(String id)
        {
            animationPlaybackManager.PropertyChanged += AnimationPlaybackManagerPropertyChanged;
        }

        /// <summary>
        /// Called by ObjectBuilder before teardown; detaches the handler attached in OnBuiltUp.
        /// </summary>
        public void OnTearingDown()
        {
            animationPlaybackManager.PropertyChanged -= AnimationPlaybackManagerPropertyChanged;
        }


        public IFeatureSettings FeatureSettings { get; private set; }
        public IAnimationSettings AnimationSettings => animationSettings;

        /// <summary>
        /// Top-level view models for all motion studies. The CurrentMotionStudy setter fills
        /// CurrentAnimations from it.
        /// </summary>
        public SelectableList<IAnimationViewModel> Animations { get; private set; }
        public ObservableCollection<IAnimationViewModel> CurrentAnimations { get; }
        public ObservableCollection<IAnimationViewModel> SelectedAnimations => selectedAnimations;

        public ObservableCollection<IKeyframeViewModel> SelectedKeyframes => selectedKeyframes;

        /// <summary>
        /// Both guid lists are new copies built on every read.
        /// </summary>
        public IList<Guid> SelectedAnimationGuids => new List<Guid>(selectedAnimations.Select(x => x.Guid));
        public IList<Guid> SelectedKeyframeGuids => new List<Guid>(selectedKeyframes.Select(x => x.Guid));

        public AnimationEditorViewModel AnimationEditor => animationEditor;
        public KeyframeEditorViewModel KeyframeEditor => keyframeEditor;
        public PhysicsManagerViewModel PhysicsManagerViewModel => physicsManagerViewModel;

        public IEnumerable<double> FramesPerSecondModes => framesPerSecondModes;

        /// <summary>
        /// Exact key lookup, so a rate of 29.97 gives an empty string.
        /// </summary>
        public String SelectedFramePerSecondDescription
        {
            get { return framesPerSecondOptions.ContainsKey(FramesPerSecond) ? framesPerSecondOptions[FramesPerSecond] : string.Empty; }
        }

        public double RulerTickInterval
        {
            get => rulerTickInterval;
            set
            {
                if (MathHelpers.IsWithinEpsilon(rulerTickInterval, value, EPSILON))
                {
                    return;
                }

                rulerTickInterval = value;
                RaiseThisPropertyChanged("RulerTickInterval");
            }
        }

        /// <summary>
        /// Values within 0.001 of the current one are ignored, and negative values throw.
        /// </summary>
        public double ViewStart
        {
            get => viewStart;
            set
            {
                if (MathHelpers.IsWithinEpsilon(viewStart, value, EPSILON))
                {
                    return;
                }

                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                viewStart = value;
                RaiseThisPropertyChanged("ViewStart");
            }
        }

        /// <summary>
        /// Also revalidates both zoom commands, since their enablement depends on the visible span.
        /// Reading the command properties creates the commands if needed, so the casts always have
        /// an object.
        /// </summary>
        public double ViewEnd
        {
            get => viewEnd;
            set
            {
                if (MathHelpers.IsWithinEpsilon(viewEnd, value, EPSILON))
                {
                    return;
                }

                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                viewEnd = value;
                RaiseThisPropertyChanged("ViewEnd");
                ((DelegateCommand)DecreaseZoomCommand).Invalidate();
                ((DelegateCommand)IncreaseZoomCommand).Invalidate();
            }
        }

        /// <summary>
        /// Reads the playback manager's overall maximum time, but writes Duration onto the active
        /// set as a float through uiChanger. The getter shows the new value once the playback
        /// manager reports a changed time, which makes the handler below raise Duration.
        /// </summary>
        public double Duration
        {
            get => animationPlaybackManager.OverallMaxTime;
            set => uiChanger.ChangeProperty(animationPlaybackManager.ActiveAnimationSet, "Duration", (float)value);
        }

        /// <summary>
        /// Twice the overall maximum time, rounded down, but never below the default. With a
        /// default of 10 and an overall maximum of 7.6, floor(15.2) = 15 gives 15.
        /// </summary>
        public double MaxDuration => Math.Max(animationSettings.DefaultTimelineMaxDuration, Math.Floor(animationPlaybackManager.OverallMaxTime * 2));

        /// <summary>
        /// Negative values throw, and the value is narrowed to float. The change notification comes
        /// back through AnimationPlaybackManagerPropertyChanged, not from this setter.
        /// </summary>
        public double CurrentTime
        {
            get => animationPlaybackManager.CurrentTime;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                animationPlaybackManager.CurrentTime = (float)value;
            }
        }

        /// <summary>
        /// The workspace bounds pass straight through to the playback manager as floats; its
        /// notifications are re-raised by the handler below.
        /// </summary>
        public double WorkspaceMinTime
        {
            get => animationPlaybackManager.WorkspaceMinTime;
            set => animationPlaybackManager.WorkspaceMinTime = (float)value;
        }

        public double WorkspaceMaxTime
        {
            get => animationPlaybackManager.WorkspaceMaxTime;
            set => animationPlaybackManager.WorkspaceMaxTime = (float)value;
        }

        /// <summary>
        /// The playback manager's speed is signed, with the sign giving the direction. This
        /// property exposes only the magnitude, so setting 3 while the speed is -2 gives -3.
        /// </summary>
        public double Speed
        {
            get => Math.Abs(animationPlaybackManager.Speed);
            set
            {
                // Make sure to maintain the forward/backward mode when setting
                var mult = animationPlaybackManager.Speed < 0 ? -1 : 1;
                animationPlaybackManager.Speed = (float)value * mult;
            }
        }

        public double MinSpeed
        {
            get => minSpeed;
            set
            {
                if (MathHelpers.IsWithinEpsilon(minSpeed, value, EPSILON))
                {
                    return;
                }

                minSpeed = value;
                RaiseThisPropertyChanged("MinSpeed");
            }
        }

        public double MaxSpeed
        {
            get => maxSpeed;
            set
            {
                if (MathHelpers.IsWithinEpsilon(maxSpeed, value, EPSILON))
                {
                    return;
                }

                maxSpeed = value;
                RaiseThisPropertyChanged("MaxSpeed");
            }
        }

        /// <summary>
        /// Saved at once. SecondsPerFrame is raised as well, and the commands are revalidated
        /// because frame stepping depends on the rate.
        /// </summary>
        public double FramesPerSecond
        {
            get { return userSettings.AnimationFramesPerSecond; }
            set
            {
                if (MathHelpers.IsWithinEpsilon(userSettings.AnimationFramesPerSecond, value, EPSILON))
                {
                    return;
                }

                userSettings.AnimationFramesPerSecond = value;
                userSettings.Save();
                RaiseThisPropertyChanged("FramesPerSecond");
                RaisePropertyChanged("SecondsPerFrame");
                InvalidateCommands();
            }
        }

        /// <summary>
        /// The step used by the frame commands: 24 frames per second gives about 0.0417 seconds.
        /// </summary>
        public double SecondsPerFrame => 1d / userSettings.AnimationFramesPerSecond;

        /// <summary>
        /// True only while playing at positive speed. Setting true flips a negative speed and
        /// starts playback. Setting false pauses whatever the direction, so it also stops backward
        /// playback.
        /// </summary>
        public bool IsPlayingForward
        {
            get => animationPlaybackManager.IsPlaying && animationPlaybackManager.Speed > 0;
            set
            {
                if (value)
                {
                    if (animationPlaybackManager.Speed < 0)
                    {
                        animationPlaybackManager.Speed *= -1;
                    }

                    if (!animationPlaybackManager.IsPlaying)
                    {
                        animationPlaybackManager.Play();
                    }
                }
                else
                {
                    if (animationPlaybackManager.IsPlaying)
                    {
                        animationPlaybackManager.Pause();
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of IsPlayingForward for negative speed; setting false likewise pauses forward
        /// playback.
        /// </summary>
        public bool IsPlayingBackward
        {
            get => animationPlaybackManager.IsPlaying && animationPlaybackManager.Speed < 0;
            set
            {
                if (value)
                {
                    if (animationPlaybackManager.Speed > 0)
                    {
                        animationPlaybackManager.Speed *= -1;
                    }

                    if (!animationPlaybackManager.IsPlaying)
                    {
                        animationPlaybackManager.Play();
                    }
                }
                else
                {
                    if (animationPlaybackManager.IsPlaying)
                    {
                        animationPlaybackManager.Pause();
                    }
                }
            }
        }

        /// <summary>
        /// Also saved as the default looping state used by the constructor for the next timeline.
        /// </summary>
        public bool IsLooping
        {
            get => animationPlaybackManager.IsLooping;
            set
            {
                animationPlaybackManager.IsLooping = value;
                animationSettings.EnableLoopingByDefault = value;
                animationSettings.Save();
            }
        }

        /// <summary>
        /// Stored as the user's default, without Save, and written through uiChanger onto every
        /// keyframed animation in every animation set of every world in the project, at any nesting
        /// depth.
        /// </summary>
        public bool IsAutoKeyframing
        {
            get => isAutoKeyframing;

            set
            {
                if (isAutoKeyframing == value)
                {
                    return;
                }

                isAutoKeyframing = value;
                userSettings.EnableAutoKeyframingByDefault = value;

                foreach (var worldDm in dataProvider.Project.Worlds)
                {
                    foreach (var animationSetDm in worldDm.AnimationSets)
                    {
                        foreach (var keyframedAnimationDm in animationSetDm.GetAllAnimationsRecursive().OfType<IKeyframedAnimationDataModel>())
                        {
                            uiChanger.ChangeProperty(keyframedAnimationDm, "EnableAutoKeyframing", value);
                        }
                    }
                }

                RaiseThisPropertyChanged("IsAutoKeyframing");
            }
        }


        /// <summary>
        /// True when the playback manager's active set holds at least one animation at any depth.
        /// The handler below turns auto sizing off when this becomes false.
        /// </summary>
        public bool EnableIsAutoSizingTimeline
        {
            get
            {
                var curAnimSet = animationPlaybackManager.ActiveAnimationSet;
                if (curAnimSet == null)
                {
                    return false;
                }

                return curAnimSet.GetAllAnimationsRecursive().Any();
            }
        }

        /// <summary>
        /// Reads and writes the auto-sizing flag on the current animation set of the first view
        /// context's project currents. It reads false and ignores writes when there is no view
        /// context or no current set; the getter also needs the project's worlds. Writes go through
        /// uiChanger only when the value changes.
        /// </summary>
        public bool IsAutoSizingTimeline
        {
            get
            {
                if (dataProvider.Project?.Worlds == null || !documentContext.FindAllDescendentsInclusive<IViewBaseContext>().Any())
                {
                    return false;
                }

                var curAnimSet = documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First().Get<IProjectCurrents>().CurrentAnimationSet;
                if (curAnimSet == null)
                {
                    return false;
                }

                return curAnimSet.AutomaticallySetDurationToLastKeyframeTime;
            }

            set
            {
                if (!documentContext.FindAllDescendentsInclusive<IViewBaseContext>().Any())
                {
                    return;
                }

                var curAnimSet = documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First().Get<IProjectCurrents>().CurrentAnimationSet;
                if (curAnimSet == null)
                {
                    return;
                }

                if (value == curAnimSet.AutomaticallySetDurationToLastKeyframeTime)
                {
                    return;
                }

                uiChanger.ChangeProperty(curAnimSet, "AutomaticallySetDurationToLastKeyframeTime", value);

                RaiseThisPropertyChanged("IsAutoSizingTimeline");
            }
        }

        /// <summary>
        /// AnimationSelectionsCollectionChanged and the keyframe handler raise this after every
        /// selection change.
        /// </summary>
        public bool AreAnyAnimationsOrKeyframesSelected => selectedAnimations.Count > 0 || selectedKeyframes.Count > 0;

        public bool IsTimelineWorkspaceEnabled
        {
            get { return animationPlaybackManager.EnableWorkspaceTime; }
            set { animationPlaybackManager.EnableWorkspaceTime = value; }
        }

        public bool IsEditPanelOpen
        {
            get
            {
                return isEditPanelOpen;
            }

            set
            {
                if (isEditPanelOpen == value)
                {
                    return;
                }

                isEditPanelOpen = value;
                RaiseThisPropertyChanged("IsEditPanelOpen");
            }
        }

        /// <summary>
        /// Saved to user settings on every change.
        /// </summary>
        public bool IsMinimized
        {
            get { return userSettings.IsTimelineMinimized; }
            set
            {
                if (userSettings.IsTimelineMinimized == value)
                {
                    return;
                }

                userSettings.IsTimelineMinimized = value;
                userSettings.Save();
                RaiseThisPropertyChanged("IsMinimized");
            }
        }

        private AnimationTimelineTimeDisplayMode timeDisplayMode;
        public AnimationTimelineTimeDisplayMode TimeDisplayMode
        {
            get
            {
                return timeDisplayMode;
            }
            set
            {
                if (timeDisplayMode == value)
                {
                    return;
                }

                timeDisplayMode = value;
                RaiseThisPropertyChanged("TimeDisplayMode");
            }
        }

        /// <summary>
        /// The two time display modes offered, in the order shown; SwitchTimeFormatCommand toggles
        /// between them.
        /// </summary>
        private static readonly IEnumerable<AnimationTimelineTimeDisplayMode> TimeDisplayModeEnum =
            new List<AnimationTimelineTimeDisplayMode>
            {
                AnimationTimelineTimeDisplayMode.Time,
                AnimationTimelineTimeDisplayMode.Frames
            };

        public IEnumerable<AnimationTimelineTimeDisplayMode> TimeDisplayModeEnumerable => TimeDisplayModeEnum;

        private bool isEditingStartAndEndTime;
        public bool IsEditingStartAndEndTime
        {
            get
            {
                return isEditingStartAndEndTime;
            }
            set
            {
                if (isEditingStartAndEndTime == value)
                {
                    return;
                }

                isEditingStartAndEndTime = value;
                RaiseThisPropertyChanged("IsEditingStartAndEndTime");
            }
        }

        /// <summary>
        /// These command fields are created lazily by their properties. InvalidateCommands skips
        /// any that were never read, since they are still null.
        /// </summary>
        private DelegateCommand beginningCommand;
        private DelegateCommand previousKeyframeCommand;
        private DelegateCommand nextKeyframeCommand;
        private DelegateCommand previousFrameCommand;
        private DelegateCommand nextFrameCommand;
        private DelegateCommand increaseSpeedCommand;
        private DelegateCommand decreaseSpeedCommand;
        private DelegateCommand increaseZoomCommand;
        private DelegateCommand decreaseZoomCommand;
        private DelegateCommand loopCommand;
        private DelegateCommand endCommand;
        private DelegateCommand toggleAutoKeyframeCommand;
        private DelegateCommand toggleAutoSizeTimelineCommand;
        private DelegateCommand toggleTimelineWorkspaceCommand;
        private DelegateCommand autoZoomCommand;
        private DelegateCommand autoPanCommand;
        private DelegateCommand closeEditPanel;



        public ICommand ToggleAutoKeyframeCommand
        {
            get
            {
                if (toggleAutoKeyframeCommand == null)
                {
                    toggleAutoKeyframeCommand = new DelegateCommand(ExecuteToggleAutoKeyframe, CanExecuteToggleAutoKeyframe);
                }

                return toggleAutoKeyframeCommand;
            }
        }

        public ICommand ToggleAutoSizeTimelineCommand
        {
            get
            {
                if (toggleAutoSizeTimelineCommand == null)
                {
                    toggleAutoSizeTimelineCommand = new DelegateCommand(ExecuteToggleAutoSizeTimeline, CanExecuteToggleAutoSizeTimeline);
                }

                return toggleAutoSizeTimelineCommand;
            }
        }

        public ICommand ToggleTimelineWorkspaceCommand
        {
            get
            {
                if (toggleTimelineWorkspaceCommand == null)
                {
                    toggleTimelineWorkspaceCommand = new DelegateCommand(ExecuteToggleTimelineWorkspace, CanExecuteToggleTimelineWorkspace);
                }

                return toggleTimelineWorkspaceCommand;
            }
        }

        public ICommand BeginningCommand
        {
            get
            {
                if (beginningCommand == null)
                {
                    beginningCommand = new DelegateCommand(null);
                }

                return beginningCommand;
            }
        }

        public ICommand PreviousKeyframeCommand
        {
            get
            {
                if (previousKeyframeCommand == null)
                {
                    // Stored in a DelegateCommand field so that InvalidateCommands can revalidate
                    // it with the others.
                    previousKeyframeCommand = new ParameterizedDelegateCommand(ExecutePreviousKeyframe);
                }

                return previousKeyframeCommand;
            }
        }

        public ICommand NextKeyframeCommand
        {
            get
            {
                if (nextKeyframeCommand == null)
                {
                    nextKeyframeCommand = new ParameterizedDelegateCommand(ExecuteNextKeyframe);
                }

                return nextKeyframeCommand;
            }
        }

        public ICommand PreviousFrameCommand
        {
            get
            {
                if (previousFrameCommand == null)
                {
                    previousFrameCommand = new DelegateCommand(ExecutePreviousFrame, CanExecutePreviousFrame);
                }

                return previousFrameCommand;
            }
        }

        public ICommand NextFrameCommand
        {
            get
            {
                if (nextFrameCommand == null)
                {
                    nextFrameCommand = new DelegateCommand(ExecuteNextFrame, CanExecuteNextFrame);
                }

                return nextFrameCommand;
            }
        }

        public ICommand LoopCommand
        {
            get
            {
                if (loopCommand == null)
                {
                    loopCommand = new DelegateCommand(ExecuteToggleLoop, CanExecuteToggleLoop);
                }

                return loopCommand;
            }
        }

        public ICommand EndCommand
        {
            get
            {
                if (endCommand == null)
                {
                    endCommand = new DelegateCommand(null);
                }

                return endCommand;
            }
        }

        public ICommand IncreaseSpeedCommand
        {
            get
            {
                if (increaseSpeedCommand == null)
                {
                    increaseSpeedCommand = new DelegateCommand(ExecuteIncreaseSpeedCommand, CanExecuteIncreaseSpeedCommand);
                }

                return increaseSpeedCommand;
            }
        }

        public ICommand DecreaseSpeedCommand
        {
            get
            {
                if (decreaseSpeedCommand == null)
                {
                    decreaseSpeedCommand = new DelegateCommand(ExecuteDecreaseSpeedCommand, CanExecuteDecreaseSpeedCommand);
                }

                return decreaseSpeedCommand;
            }
        }

        public ICommand IncreaseZoomCommand
        {
            get
            {
                if (increaseZoomCommand == null)
                {
                    increaseZoomCommand = new DelegateCommand(ExecuteIncreaseZoomCommand, CanExecuteIncreaseZoomCommand);
                }

                return increaseZoomCommand;
            }
        }

        public ICommand DecreaseZoomCommand
        {
            get
            {
                if (decreaseZoomCommand == null)
                {
                    decreaseZoomCommand = new DelegateCommand(ExecuteDecreaseZoomCommand, CanExecuteDecreaseZoomCommand);
                }

                return decreaseZoomCommand;
            }
        }

        public ICommand AutoZoomCommand
        {
            get
            {
                if (autoZoomCommand == null)
                {
                    autoZoomCommand = new DelegateCommand(ExecuteAutoZoomCommand, CanExecuteAutoZoomCommand);
                }

                return autoZoomCommand;
            }
        }

        public ICommand AutoPanCommand
        {
            get
            {
                if (autoPanCommand == null)
                {
                    autoPanCommand = new DelegateCommand(ExecuteAutoPanCommand, CanExecuteAutoPanCommand);
                }

                return autoPanCommand;
            }
        }

        /// <summary>
        /// The order matters: setting IsPhysicsManagerOpen forces the edit panel open, so the panel
        /// is closed only afterwards.
        /// </summary>
        public ICommand CloseEditPanel => closeEditPanel ?? (closeEditPanel = new DelegateCommand(() => { IsPhysicsManagerOpen = false; IsEditPanelOpen = false; }));

        private ICommand toggleAllVisibleCommand;
        private readonly IComposerProductSettings composerProductSettings;
        private readonly IDocumentBaseContext documentContext;
        private readonly IAnimationDataProvider _animationDataProvider;
        private readonly DocumentViewModel _documentViewModel;
        private ICommand toggleAllLockedCommand;
        private ICommand toggleAllShowRibbonInViewportCommand;
        private ICommand createNewKeyframe;

        public ICommand ToggleAllVisibleCommand
        {
            get
            {
                if (toggleAllVisibleCommand == null)
                {
                    toggleAllVisibleCommand = new DelegateCommand(ToggleAllVisible);
                }

                return toggleAllVisibleCommand;
            }
        }

        public ICommand ToggleAllLockedCommand
        {
            get
            {
                if (toggleAllLockedCommand == null)
                {
                    toggleAllLockedCommand = new DelegateCommand(ToggleAllLocked);
                }

                return toggleAllLockedCommand;
            }
        }

        public ICommand ToggleAllShowRibbonInViewportCommand
        {
            get
            {
                if (toggleAllShowRibbonInViewportCommand == null)
                {
                    toggleAllShowRibbonInViewportCommand = new DelegateCommand(ToggleAllShowRibbonInViewport);
                }

                return toggleAllShowRibbonInViewportCommand;
            }
        }

        /// <summary>
        /// Enabled only for keyframed animations and camera sequences; CreateNewKeyframeHandler
        /// decides which kind of keyframe to add.
        /// </summary>
        public ICommand CreateNewKeyframe => createNewKeyframe ?? (createNewKeyframe = new RelayCommand(CreateNewKeyframeHandler, CanCreateNewKeyframe));

        /// <summary>
        /// Always starts the view at 0. The end is the duration plus 1.25, rounded down: a duration
        /// of 4.8 gives floor(6.05) = 6. Without fitting, the end is never below the default
        /// maximum duration, such as 10.
        /// </summary>
        public void ZoomToTimeline(bool fitToDuration)
        {
            ViewStart = 0d;
            if (fitToDuration)
            {
                ViewEnd = Math.Floor(Duration + 1.25);
            }
            else
            {
                ViewEnd = Math.Max(Math.Floor(Duration + 1.25), animationSettings.DefaultTimelineMaxDuration);
            }
           
        }

        public void ZoomToTimeline()
        {
            ZoomToTimeline(false);
        }

        /// <summary>
        /// Puts the view start one second before the current time, clamped at 0. The view end is
        /// left alone, so the visible span changes: at time 5.5 with a 0 to 10 view, the start
        /// becomes 4.5 and the span 5.5.
        /// </summary>
        public void PanToCurrentTime()
        {
            ViewStart = Math.Max(CurrentTime - 1, 0);
        }

        /// <summary>
        /// Off the UI thread, it queues itself on the captured dispatcher with BeginInvoke and
        /// returns at once, so revalidation happens later on the UI thread. Only the
        /// DelegateCommand fields listed are revalidated; RelayCommand instances and the
        /// toggle-all, time-format and edit-panel commands are not in the list.
        /// </summary>
        public void InvalidateCommands()
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new VoidDelegate(InvalidateCommands));
                return;
            }

            var delegateCommands = new[]
                                   {
                                       beginningCommand, previousKeyframeCommand, nextKeyframeCommand, previousFrameCommand, nextFrameCommand,
                                       loopCommand, endCommand, increaseSpeedCommand, decreaseSpeedCommand, increaseZoomCommand, decreaseZoomCommand,
                                       toggleAutoKeyframeCommand, toggleAutoSizeTimelineCommand, toggleTimelineWorkspaceCommand,
                                       autoZoomCommand, autoPanCommand,
                                   };

            foreach (var delegateCommand in delegateCommands)
            {
                if (delegateCommand != null)
                {
                    delegateCommand.Invalidate();
                }
            }
        }

        /// <summary>
        /// Clearing the selections raises Reset in the selection handlers, which also empties both
        /// editors.
        /// </summary>
        public void Reset()
        {
            Animations.Clear();
            SelectedAnimationGuids.Clear();
            SelectedAnimations.Clear();
            SelectedKeyframeGuids.Clear();
            SelectedKeyframes.Clear();
        }

        /// <summary>
        /// Translates the playback manager's property names into this view model's notifications. A
        /// change of MaxTime first clamps each animation's loop end segment. A change of active
        /// set, or of whether animations exist, turns auto sizing off when the set has no
        /// animations. Every notification ends with command revalidation.
        /// </summary>
        private void AnimationPlaybackManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentTime")
            {
                RaisePropertyChanged("CurrentTime");

                CalculateViewStartEnd();
            }
            else if (e.PropertyName == "Speed")
            {
                RaisePropertyChanged("Speed");
                RaisePropertyChanged("IsPlayingForward");
                RaisePropertyChanged("IsPlayingBackward");
            }
            else if (e.PropertyName == "IsLooping")
            {
                RaisePropertyChanged("IsLooping");
            }
            else if (e.PropertyName == "IsPlaying")
            {
                RaisePropertyChanged("IsPlayingForward");
                RaisePropertyChanged("IsPlayingBackward");
            }
            else if (e.PropertyName == "MaxTime" || e.PropertyName == "MinTime" || e.PropertyName == "OverallMaxTime")
            {
                if (e.PropertyName == "MaxTime")
                {
                    CalculateLoopEndSegmentDurations();
                }

                RaisePropertyChanged("Duration");
                RaisePropertyChanged("MaxDuration");
            }
            else if (e.PropertyName == "EnableWorkspaceTime")
            {
                RaisePropertyChanged("IsTimelineWorkspaceEnabled");
            }
            else if (e.PropertyName == "WorkspaceMinTime")
            {
                RaisePropertyChanged("WorkspaceMinTime");
            }
            else if (e.PropertyName == "WorkspaceMaxTime")
            {
                RaisePropertyChanged("WorkspaceMaxTime");
            }
            else if (
               e.PropertyName == "IsAnimationExists" || e.PropertyName == "ActiveAnimationSet")
            {
                RaisePropertyChanged("EnableIsAutoSizingTimeline");
                if (!EnableIsAutoSizingTimeline)
                {
                    IsAutoSizingTimeline = false;
                }
                RaisePropertyChanged("IsAutoSizingTimeline");
            }

            InvalidateCommands();
        }

        /// <summary>
        /// Moves the visible window only during playback, 0.03 seconds per pass, keeping 0.2
        /// seconds ahead and 0.1 seconds behind the current time. With a 0 to 3 view at time 2.9,
        /// four passes give 0.12 to 3.12. Moving back, the start is clamped at 0 while the end
        /// keeps moving, so the span shrinks near time zero.
        /// </summary>
        private void CalculateViewStartEnd()
        {
            // Wait until we're playing to extend the viewEnd
            if (!IsPlayingForward && !IsPlayingBackward)
            {
                return;
            }

            while (CurrentTime + ForwardTimeBuffer > ViewEnd)
            {
                ViewEnd += CurrentTimeIncrement;
                ViewStart += CurrentTimeIncrement;
            }

            // The (CurrentTime - BackTimeBuffer) > 0 test stops the loop once the current time is
            // within 0.1 seconds of zero, so it cannot run forever while the start sits at 0.
            while (CurrentTime - BackTimeBuffer < ViewStart && (CurrentTime - BackTimeBuffer) > 0)
            {
                ViewEnd -= CurrentTimeIncrement;
                ViewStart = Math.Max(0, ViewStart - CurrentTimeIncrement);
            }
        }

        /// <summary>
        /// Clamps each keyframe animation's loop end segment to the range from 0 to MaxTime minus
        /// PathEnd. With MaxTime 10, PathEnd 8 and a length of 3, the length becomes 2. A path
        /// ending past MaxTime allows no segment.
        /// </summary>
        public void CalculateLoopEndSegmentDurations()
        {
            foreach (var animVm in CurrentAnimationsRecursive.OfType<IKeyframeAnimationViewModel>())
            {
                var segmentMaxLength = Math.Max(animationPlaybackManager.MaxTime - animVm.PathEnd, 0);
                if (animVm.LoopEndSegmentLength < 0)
                {
                    animVm.LoopEndSegmentLength = 0;
                }
                else if (animVm.LoopEndSegmentLength > segmentMaxLength)
                {
                    animVm.LoopEndSegmentLength = (float)segmentMaxLength;
                }
            }
        }

        private bool _isSelectingDataModels;

        /// <summary>
        /// An Add clears the keyframe selection under the guard, then marks each animation selected
        /// and adds it to the animation editor. A Remove unmarks it, ends name editing, and takes
        /// it and its keyframes out of both editors. A Reset unmarks every animation in the tree
        /// and empties both editors. Other actions only fall through to the common steps below.
        /// </summary>
        private void SelectedAnimationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (isInternalSelectionChange)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                isInternalSelectionChange = true;

                // The guard makes SelectedKeyframesCollectionChanged return at once here, so it
                // does not clear this selection in turn.
                SelectedKeyframes.Clear();

                foreach (IAnimationViewModel animationViewModel in e.NewItems)
                {
                    animationViewModel.IsSelected = true;

                    animationEditor.AddAnimationToEdit(animationViewModel);
                }

                isInternalSelectionChange = false;
            }
            else
            {
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (IAnimationViewModel animationViewModel in e.OldItems)
                    {
                        animationViewModel.IsSelected = false;
                        animationViewModel.IsNameBeingEdited = false;

                        animationEditor.RemoveAnimationFromEdit(animationViewModel);

                        foreach (IKeyframeViewModel keyframeViewModel in animationViewModel.Frames)
                        {
                            keyframeEditor.RemoveKeyframeFromEdit(keyframeViewModel);
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    foreach (var animationViewModel in CurrentAnimationsRecursive)
                    {
                        animationViewModel.IsSelected = false;
                        animationViewModel.IsNameBeingEdited = false;

                        animationEditor.RemoveAnimationFromEdit(animationViewModel);
                    }

                    animationEditor.RemoveAllAnimationsFromEdit();
                    keyframeEditor.RemoveAllKeyframesFromEdit();
                }
            }

            InvalidateCommands();
            RaisePropertyChanged("AreAnyAnimationsOrKeyframesSelected");

            // Skipped while the document-selection listener is rebuilding this selection, and
            // before the document has loaded.
            if (_isSelectingDataModels || !_documentViewModel.IsLoaded)
            {
                return;
            }

            _isSelectingDataModels = true;
            var dataModels = new List<IBaseDataModel>();
            // Groups contribute nothing to the document selection; each other animation
            // contributes its animatable.
            foreach (var item in SelectedAnimations)
            {
                if (item is GroupedAnimationVm)
                {
                    continue;
                }
                dataModels.Add(item.AnimatableDataModel);
            }

            // Distinct removes duplicates, since several selected animations can share one
            // animatable. The first view context receives the selection.
            documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First().Get<IAnimationSelections>().SetSelection(dataModels.Distinct().ToList());
            _isSelectingDataModels = false;
        }

        /// <summary>
        /// Mirror of SelectedAnimationsCollectionChanged. Adding keyframes clears the animation
        /// selection under the guard, and a Reset clears IsCurrent on the keyframes of all shown
        /// animations. It does not push anything to the document.
        /// </summary>
        private void SelectedKeyframesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (isInternalSelectionChange)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                isInternalSelectionChange = true;

                SelectedAnimations.Clear();

                foreach (IKeyframeViewModel keyframeViewModel in e.NewItems)
                {
                    keyframeViewModel.IsCurrent = true;

                    keyframeEditor.AddKeyframeToEdit(keyframeViewModel);
                }

                isInternalSelectionChange = false;
            }
            else
            {
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (IKeyframeViewModel keyframeViewModel in e.OldItems)
                    {
                        keyframeViewModel.IsCurrent = false;

                        keyframeEditor.RemoveKeyframeFromEdit(keyframeViewModel);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    foreach (IKeyframeViewModel keyframeViewModel in CurrentAnimationsRecursive.SelectMany(x => x.Frames).Where(x => x.IsCurrent))
                    {
                        keyframeViewModel.IsCurrent = false;

                        keyframeEditor.RemoveKeyframeFromEdit(keyframeViewModel);
                    }

                    keyframeEditor.RemoveAllKeyframesFromEdit();
                }
            }

            InvalidateCommands();
            RaisePropertyChanged("AreAnyAnimationsOrKeyframesSelected");
        }

        /// <summary>
        /// Enabled while time is above the playback minimum.
        /// </summary>
        public bool CanExecutePreviousFrame()
        {
            return CurrentTime > animationPlaybackManager.MinTime;
        }

        /// <summary>
        /// Steps back one frame, but not below MinTime: at 25 frames per second, time 1.0 becomes
        /// 0.96.
        /// </summary>
        public void ExecutePreviousFrame()
        {
            CurrentTime = Math.Max(CurrentTime - SecondsPerFrame, animationPlaybackManager.MinTime);
        }

        public bool CanExecuteNextFrame()
        {
            return CurrentTime < animationPlaybackManager.MaxTime;
        }

        /// <summary>
        /// Steps forward one frame, but not past MaxTime.
        /// </summary>
        public void ExecuteNextFrame()
        {
            CurrentTime = Math.Min(CurrentTime + SecondsPerFrame, animationPlaybackManager.MaxTime);
        }

        /// <summary>
        /// Jumps to the latest non-negative keyframe that lies more than 0.001 seconds before the
        /// current time. The NegativeInfinity sentinel means there is none, and then time stays
        /// put. With keyframes at 0, 1 and 2 and time 1.0005, the keyframe at 1 counts as current,
        /// so time goes to 0.
        /// </summary>
        public void ExecutePreviousKeyframe(object param)
        {
            var animationViewModel = param as IAnimationViewModel;

            if (animationViewModel == null)
            {
                return;
            }

            double timeOfClosestKeyframePriorToCurrentTime = animationViewModel.Frames
                                                                                .Where(f => (f.FrameTime < CurrentTime) && !MathHelpers.IsWithinEpsilon(f.FrameTime, CurrentTime, EPSILON) && f.FrameTime >= 0)
                                                                                .Select(x => x.FrameTime)
                                                                                .DefaultIfEmpty(Double.NegativeInfinity) // This is necessary because trying to find the max of an enumerable with no elements will yield an exception
                                                                                .Max();

            if (timeOfClosestKeyframePriorToCurrentTime != Double.NegativeInfinity)
            {
                CurrentTime = timeOfClosestKeyframePriorToCurrentTime;
            }
        }

        /// <summary>
        /// Jumps to the earliest keyframe more than 0.001 seconds after the current time and no
        /// later than Duration. PositiveInfinity means there is none.
        /// </summary>
        private void ExecuteNextKeyframe(object param)
        {
            var animationViewModel = param as IAnimationViewModel;

            if (animationViewModel == null)
            {
                return;
            }

            double timeOfClosestKeyframeAfterCurrentTime = animationViewModel.Frames
                                                                              .Where(f => (f.FrameTime > CurrentTime) && !MathHelpers.IsWithinEpsilon(f.FrameTime, CurrentTime, EPSILON) && f.FrameTime <= Duration)
                                                                              .Select(x => x.FrameTime)
                                                                              .DefaultIfEmpty(Double.PositiveInfinity) // This is necessary because trying to find the min of an enumerable with no elements will yield an exception
                                                                              .Min();

            if (!Double.IsPositiveInfinity(timeOfClosestKeyframeAfterCurrentTime))
            {
                CurrentTime = timeOfClosestKeyframeAfterCurrentTime;
            }
        }

        public bool CanExecuteIncreaseSpeedCommand()
        {
            return Speed < MaxSpeed;
        }

        /// <summary>
        /// Raises the speed magnitude by 0.1, capped at MaxSpeed: 9.95 becomes 10. The Speed setter
        /// keeps the direction.
        /// </summary>
        public void ExecuteIncreaseSpeedCommand()
        {
            Speed = Math.Min(MaxSpeed, Speed + BackTimeBuffer);
        }

        public bool CanExecuteDecreaseSpeedCommand()
        {
            return Speed > MinSpeed;
        }

        /// <summary>
        /// Lowers the speed magnitude by 0.1, but not below MinSpeed.
        /// </summary>
        public void ExecuteDecreaseSpeedCommand()
        {
            Speed = Math.Max(MinSpeed, Speed - BackTimeBuffer);
        }

        public bool CanExecuteIncreaseZoomCommand()
        {
            return (ViewEnd - ViewStart) > MinViewLength;
        }

        /// <summary>
        /// Halves ViewEnd itself, not the span, but keeps at least MinViewLength past the start. A
        /// view of 0 to 8 becomes 0 to 4, and a view of 4 to 10 becomes 4 to 7.
        /// </summary>
        public void ExecuteIncreaseZoomCommand()
        {
            ViewEnd = Math.Max(ViewEnd / 2, ViewStart + MinViewLength);
        }

        /// <summary>
        /// Enabled while the span is below the cap, which is twice the duration rounded down but at
        /// least the default maximum; this is the same value as MaxDuration.
        /// </summary>
        public bool CanExecuteDecreaseZoomCommand()
        {
            return (ViewEnd - ViewStart) < Math.Max(animationSettings.DefaultTimelineMaxDuration, Math.Floor(Duration * 2));
        }

        public void ExecuteDecreaseZoomCommand()
        {
            // Doubles ViewEnd up to that cap: with a cap of 15, a view end of 12 becomes 15.
            ViewEnd = Math.Min(ViewEnd * 2,
                Math.Max(animationSettings.DefaultTimelineMaxDuration, Math.Floor(Duration * 2)));
        }

        public bool CanExecuteToggleAutoKeyframe()
        {
            return userSettings != null;
        }

        public void ExecuteToggleAutoKeyframe()
        {
            IsAutoKeyframing = !IsAutoKeyframing;
        }

        public bool CanExecuteAutoZoomCommand()
        {
            return true;
        }

        public void ExecuteAutoZoomCommand()
        {
            ZoomToTimeline();
        }

        public bool CanExecuteAutoPanCommand()
        {
            return true;
        }

        public void ExecuteAutoPanCommand()
        {
            PanToCurrentTime();
        }

        public bool CanExecuteToggleAutoSizeTimeline()
        {
            return animationPlaybackManager != null;
        }

        /// <summary>
        /// The IsAutoSizingTimeline setter ignores the toggle when there is no current animation
        /// set.
        /// </summary>
        public void ExecuteToggleAutoSizeTimeline()
        {
            IsAutoSizingTimeline = !IsAutoSizingTimeline;
        }

        public bool CanExecuteToggleLoop()
        {
            return animationPlaybackManager != null && animationPlaybackManager.IsLoopable;
        }

        public void ExecuteToggleLoop()
        {
        }

        public bool CanExecuteToggleTimelineWorkspace()
        {
            return animationPlaybackManager != null;
        }

        public void ExecuteToggleTimelineWorkspace()
        {
            // The playback manager raises EnableWorkspaceTime, which the handler re-raises as
            // IsTimelineWorkspaceEnabled.
            IsTimelineWorkspaceEnabled = !IsTimelineWorkspaceEnabled;
        }

        /// <summary>
        /// Acts only on animations and groups that allow ribbon toggling, and sets them all to one
        /// value. All on turns them off, all off turns them on, and a mix turns them on when at
        /// most half are on. Using integer division with five items, two on gives 2 &lt;= 2, so all
        /// turn on; three on turns all off.
        /// </summary>
        private void ToggleAllShowRibbonInViewport()
        {
            var animatableSelectedAnimsAndGroups = CurrentAnimationsRecursive.Where(x => x.AllowRibbonToggle).ToList();

            var toggleValue = false;
            if (animatableSelectedAnimsAndGroups.All(x => x.ShowRibbonInViewport)) //If all are visible, set toggleValue to false
            {
                toggleValue = false;
            }
            else if (animatableSelectedAnimsAndGroups.All(x => !x.ShowRibbonInViewport)) // if none are visible, set toggleValue to true
            {
                toggleValue = true;
            }
            else // if less than half are visible, set toggleValue to true otherwise set it to false
            {
                toggleValue = animatableSelectedAnimsAndGroups.Count(x => x.ShowRibbonInViewport) <= animatableSelectedAnimsAndGroups.Count / 2;
            }

            foreach (var animVm in animatableSelectedAnimsAndGroups)
            {
                animVm.ShowRibbonInViewport = toggleValue;
            }
        }

        /// <summary>
        /// Same majority rule over every shown animation at any depth. With none shown, All is true
        /// and nothing is set.
        /// </summary>
        private void ToggleAllVisible()
        {
            var toggleValue = false;
            if (CurrentAnimationsRecursive.All(x => x.IsVisible)) //If all are visible, set toggleValue to false
            {
                toggleValue = false;
            }
            else if (CurrentAnimationsRecursive.All(x => !x.IsVisible)) // if none are visible, set toggleValue to true
            {
                toggleValue = true;
            }
            else // if less than half are visible, set toggleValue to true otherwise set it to false
            {
                toggleValue = CurrentAnimationsRecursive.Count(x => x.IsVisible) <= CurrentAnimationsRecursive.Count / 2;
            }

            foreach (var animVm in CurrentAnimationsRecursive)
            {
                animVm.IsVisible = toggleValue;
            }
        }

        /// <summary>
        /// Same majority rule as ToggleAllVisible, applied to the locked state.
        /// </summary>
        private void ToggleAllLocked()
        {
            var toggleValue = false;
            if (CurrentAnimationsRecursive.All(x => x.IsLocked)) //If all are locked, set toggleValue to false
            {
                toggleValue = false;
            }
            else if (CurrentAnimationsRecursive.All(x => !x.IsLocked)) // if none are locked, set toggleValue to true
            {
                toggleValue = true;
            }
            else // if less than half are locked, set toggleValue to true otherwise set it to false
            {
                toggleValue = CurrentAnimationsRecursive.Count(x => x.IsLocked) <= CurrentAnimationsRecursive.Count / 2;
            }

            foreach (var animVm in CurrentAnimationsRecursive)
            {
                animVm.IsLocked = toggleValue;
            }
        }

        private bool CanCreateNewKeyframe(object param)
        {
            return (param is IKeyframeAnimationViewModel || param is CameraSequenceAnimationViewModel);
        }

        /// <summary>
        /// For a keyframed animation, the keyframe creator receives its animatable, the current
        /// time as a float and the keyframed animation. For a camera sequence, a switch keyframe at
        /// the current time pointing at the document-side copy of the document's current camera is
        /// added through uiChanger.
        /// </summary>
        private void CreateNewKeyframeHandler(object param)
        {
            if (param is IKeyframeAnimationViewModel keyframedAnimationVm)
            {                
                keyframeCreator.UpdateAnimatedDataModelAtTimeInAnimation(keyframedAnimationVm.AnimatableDataModel, (float)CurrentTime, keyframedAnimationVm.KeyframedAnimationDataModel);
            }
            else if (param is CameraSequenceAnimationViewModel cameraSequenceAnimationVm)
            {
                var cameraSequenceAnimationDataModel = cameraSequenceAnimationVm.CameraSequenceAnimationDataModel;
                var currentCameraDm = documentContext.Get<DocumentViewModel>().CurrentCameraDataModel;
                var cameraSwitchKeyframeDm = new CameraSwitchKeyframeDm()
                {
                    Time = (float)CurrentTime,
                    Camera = _animationDataProvider.GetMappedDataModelAnimationToDocument<ICameraDataModel>(currentCameraDm)
                };
                uiChanger.AddReference(cameraSequenceAnimationDataModel, "Keyframes", cameraSwitchKeyframeDm);
            }
        }

        /// <summary>
        /// Do nothing if there is not a camera in the document.
        /// </summary>
        public void CreateAutoKeyframeForCameraSequence()
        {
            var doc = documentContext.Get<DocumentViewModel>();

            if (doc.CurrentCamera == null || !doc.IsLoaded)
            {
                return;
            }

            //If autokeyframing is enabled and user set allowance we auto create a keyframe for the active CameraSequence animation
            if(IsAutoKeyframing && animationSettings.CanCreateAutoKeyframeForCameraSequence)
            {
                foreach(var csAnimVm in CurrentAnimations.OfType<CameraSequenceAnimationViewModel>())
                {
                    CreateNewKeyframeHandler(csAnimVm);
                }
            }
        }

        /// <summary>
        /// Toggles between the two display modes; any other mode is left unchanged.
        /// </summary>
        private void ToggleSwitchTimeFormat()
        {
            if (TimeDisplayMode == AnimationTimelineTimeDisplayMode.Time)
            {
                TimeDisplayMode = AnimationTimelineTimeDisplayMode.Frames;
            }
            else if (TimeDisplayMode == AnimationTimelineTimeDisplayMode.Frames)
            {
                TimeDisplayMode = AnimationTimelineTimeDisplayMode.Time;
            }
        }

        private void HandleEditStartAndEndTime()
        {
            IsEditingStartAndEndTime = true;
        }

        private ICommand switchTimeFormatCommand;
        private ICommand editStartAndEndTimeCommand;

        public ICommand SwitchTimeFormatCommand
        {
            get
            {
                if (switchTimeFormatCommand == null)
                {
                    switchTimeFormatCommand = new DelegateCommand(ToggleSwitchTimeFormat);
                }

                return switchTimeFormatCommand;
            }
        }

        public ICommand EditStartAndEndTimeCommand
        {
            get
            {
                if (editStartAndEndTimeCommand == null)
                {
                    editStartAndEndTimeCommand = new DelegateCommand(HandleEditStartAndEndTime);
                }

                return editStartAndEndTimeCommand;
            }
        }

        /// <summary>
        /// Item for the motion study combo box, wrapping one animation set. Renames go through
        /// uiChanger so they can be undone, and Name changes made on the data model elsewhere are
        /// re-raised so the combo box shows them.
        /// </summary>
        public class MotionStudyViewNode : BindableObject, ISmartComboBoxItem
        {
            private readonly IUiChanger _uiChanger;

            public MotionStudyViewNode(IAnimationSetDataModel animationSet, IUiChanger uiChanger)
            {
                AnimationSet = animationSet;
                _uiChanger = uiChanger;
                AnimationSet.PropertyChanged += MotionStudyDmPropertyChanged;
            }

            public IAnimationSetDataModel AnimationSet { get; }

            public string Name
            {
                get => AnimationSet.Name;
                set
                {
                    // An unchanged name records no undo step.
                    if (AnimationSet.Name.Equals(value))
                    {
                        return;
                    }

                    _uiChanger.ChangeProperty(AnimationSet, "Name", value);
                    RaiseThisPropertyChanged("Name");
                }
            }

            public bool Locked
            {
                get;
                set;
            }

            private void MotionStudyDmPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName.Equals("Name"))
                {
                    RaisePropertyChanged("Name");
                }
            }
        }
    }

}
