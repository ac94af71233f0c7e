/*
 * View model for a pattern node, which lays out copies of models in a circle, vee, grid or scatter
 * formation. It wraps an IPatternInstanceDm and keeps its Children in step with the pattern's
 * Models collection. Every edit goes through the changer, and multi-step edits are grouped in
 * composite commands. Formation math is handed to a PatternDataVm whose concrete type is picked to
 * match the type of PatternData. The _isInternalChange flag stops the data-model event handlers
 * from reapplying or rebuilding the formation while this class makes its own changes. Events
 * raised off the UI thread are re-posted to the dispatcher before they are handled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Project.Base;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.LorbeTra.Clipboard.Manage;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.NodeProperties.Parts;
using ModelTreeType = Daldarix.Common.Base.Types.ModelTreeType;
using Daldarix.ObjectPanarchy.Panarchy;



namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    /// <summary>
    /// Besides forwarding properties, this class hides a model while it serves as a pattern source
    /// or a dragged-in original. It makes that model visible again only once no pattern uses it.
    /// </summary>
    public class PatternVm : AnimatableViewModel<IPatternInstanceDm>, IPatternVm
    {
        private readonly IDataProvider _dataProvider;
        private readonly IMainDocumentContext _mainDocumentContext;
        private readonly IModelHelpers _modelHelpers;
        /// <summary>
        /// Gives access to the current model set, its patterns and the view model that belongs to
        /// each data model.
        /// </summary>
        private readonly DocumentViewModel _documentViewModel;
        /// <summary>
        /// The formation choices offered in the UI, filled once in the constructor.
        /// </summary>
        private readonly List<FormationType> _formationTypes;
        private bool _isMatch = true;
        public Stack<ListUndoHistoryData> UndoPositionStack { get; } = new Stack<ListUndoHistoryData>();
        /// <summary>
        /// Reentrancy guard. While it is true, ModelsCollectionChanged skips ApplyFormation, and
        /// PatternInstanceDmPropertyChanged skips its PatternData handling and the final
        /// ReconstructPattern. Each writer sets it before its changer calls and clears it
        /// afterwards.
        /// </summary>
        private bool _isInternalChange;

        public delegate ModelViewModel CreateModelViewModel(IModelInstanceDataModel dataModel);
        /// <summary>
        /// Factory for child view models. It must be assigned before DataModel is set, because the
        /// DataModel setter replays every existing model through ModelsCollectionChanged, which
        /// calls it.
        /// </summary>
        public CreateModelViewModel CreateViewModel;


        public PatternVm(IUiChanger changer,
            IProjectPackageDataStoreProvider projectPackageDataStoreProvider,
            ICurrentViewportContextProvider currentViewportContextProvider,
            IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
            IUserSettings userSettings,
            IUiPositionChanger positionChanger,
            IAnimationAssetAccessor animationAssetAccessor,
            IDeveloperSettings developerSettings,
            IComposerProductSettings composerProductSettings,
            IDataProvider dataProvider,
            IMainDocumentContext mainDocumentContext,
            IModelHelpers modelHelpers,
            FollowableViewModelProvider followableViewModelProvider,
            DocumentViewModel documentViewModel)
            : base(changer, projectPackageDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, followableViewModelProvider, composerProductSettings)
        {
            _dataProvider = dataProvider;
            _mainDocumentContext = mainDocumentContext;
            _modelHelpers = modelHelpers;
            _documentViewModel = documentViewModel;

            _formationTypes = new List<FormationType>();

			// Marks this node as a pattern in the model tree as soon as it is constructed.
			SetModelTreeType();

			// Lists every FormationType value except None, in the order Enum.GetValues returns
			// them, for the formation picker bound to FormationTypes.
			foreach (FormationType formationType in System.Enum.GetValues(typeof(FormationType)))
            {
                if (formationType != FormationType.None)
                    _formationTypes.Add(formationType);
            }
        }


        #region Private Functions


        /// <summary>
        /// Makes a model active again once nothing needs it hidden. A patterned copy is first
        /// resolved to its source model by SourceModelGuid; if that source is not in the current
        /// model set, nothing happens. An already active model is left alone.
        /// </summary>
        private void MakeVisible(IModelInstanceDataModel model)
        {
            if (model == null)
                return;

            // A patterned copy stands for its source, so visibility is restored on the source
            // model rather than on the copy.
            if (model is IPatternedModelInstanceDm patternedModel)
            {
                var sourceDataModel = _documentViewModel.CurrentModelSetDataModel.Models.FirstOrDefault(md => md.Guid == patternedModel.SourceModelGuid);
                if (sourceDataModel != null)
                    model = sourceDataModel;
                else
                    return;
            }

            if (model.Active)
                return;

            // Don't make visible if this model is still a source model for some other pattern
            if (_documentViewModel.CurrentModelSetDataModel.Patterns.Any(pattern => pattern.SourceModelForPattern == model))
                return;

            // Don't make visible if this model is still patterned to some other pattern
            if (_documentViewModel.CurrentModelSetDataModel.Patterns.Any(pattern => pattern.Models.Any(pm => pm.SourceModelGuid == model.Guid)))
                return;
            
            changer.ChangeProperty(model, nameof(IModelInstanceDataModel.Active), true);
        }

        /// <summary>
        /// Mirrors changes to DataModel.Models into Children. Each added patterned model gets a
        /// child view model parented to this node and a visibility listener; each removed one has
        /// its listener detached and its view model dropped. Unless the change came from this
        /// class, the formation is reapplied in one composite command.
        /// </summary>
        private void ModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handlers can fire on a worker thread. The event is re-posted to the UI thread and
            // handled there later, because Children is bound to the UI.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new NotifyCollectionChangedEventHandler(ModelsCollectionChanged), sender, e);
                return;
            }

            // Only IPatternedModelInstanceDm items are taken; any other item type in the event is
            // ignored.
            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems.OfType<IPatternedModelInstanceDm>())
                {
                    var patternedModelInstanceViewModel = CreateViewModel(newItem);
                    patternedModelInstanceViewModel.PropertyChanged += PatternedModelPropertyChanged;

                    ((PatternedInstanceVm) patternedModelInstanceViewModel).Parent = this;
                    Children.Add(patternedModelInstanceViewModel);
                }
            }

            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems.OfType<IPatternedModelInstanceDm>())
                {
                    // The removed child is looked up through the document view model, so it must
                    // still be registered there when this runs.
                    var patternedModelInstanceViewModel = _documentViewModel.FindViewModelFor(oldItem);
                    patternedModelInstanceViewModel.PropertyChanged -= PatternedModelPropertyChanged;
                    Children.Remove(patternedModelInstanceViewModel);
                }
            }

            // An external change such as an undo or another editor reaches this point with the
            // flag clear. The formation is then reapplied, with the flag raised so the resulting
            // Models changes do not reapply it again.
            if (!_isInternalChange)
            {
                _isInternalChange = true;
                using (changer.BeginCompositeCommand())
                {
                    PatternDataVm.ApplyFormation();

                    // Make removed models visible again when the pattern has no source model
                    if (e.OldItems != null)
                    {
                        foreach (var itemRemoved in e.OldItems.OfType<IPatternedModelInstanceDm>())
                        {
                            // Only a custom pattern, one with no source model, owns its copies'
                            // originals. Removing a copy then restores the original it was cloned
                            // from, through MakeVisible's guid lookup.
                            if (DataModel.SourceModelForPattern == null)
                            {
                                MakeVisible(itemRemoved as IModelInstanceDataModel);
                            }
                        }
                    }
                }
                _isInternalChange = false;
            }

            // Adding or removing children can flip IsCustomPattern, which depends on
            // Children.Any().
            RaisePropertyChanged(nameof(IsCustomPattern));
        }


        #endregion


        #region IBaseDataModelWrapper


        /// <summary>
        /// Replacing the wrapped pattern detaches the handlers from the old one, rebuilds Children
        /// and PatternDataVm for the new one, and only then attaches the handlers.
        /// </summary>
        public override IPatternInstanceDm DataModel
        {
            get { return base.DataModel; }
            set
            {
                if (base.DataModel != null)
                {
                    base.DataModel.PropertyChanged -= PatternInstanceDmPropertyChanged;
                    base.DataModel.Models.CollectionChanged -= ModelsCollectionChanged;
                }

                base.DataModel = value;

                // Children are cleared for every assignment, including null, so no child view
                // models of a previous pattern remain.
                Children.Clear();

                if (base.DataModel != null)
                {
                    // The initial build runs under the flag, so existing models are wrapped
                    // without reapplying the formation.
                    _isInternalChange = true;
                    UpdatePatternDataVm();
                    // Replays all current models as one Add event so the same code path builds the
                    // children. This requires Models to be an IList.
                    ModelsCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)base.DataModel.Models));
                    _isInternalChange = false;

                    // Subscribing after the replay means the initial fill is not handled twice.
                    base.DataModel.PropertyChanged += PatternInstanceDmPropertyChanged;
                    base.DataModel.Models.CollectionChanged += ModelsCollectionChanged;
                }
            }
        }


        #endregion


        #region IPatternVm


        public IList FormationTypes
        {
            get { return _formationTypes; }
        }


        /// <summary>
        /// The getter derives the type from the pattern data. The setter swaps in default pattern
        /// data and a matching PatternDataVm for the new type, then rebuilds the pattern, all as
        /// one composite command.
        /// </summary>
        public FormationType FormationType
        {
            get { return DataModel.GetFormationType(); }
            set
            {
                // Without the flag, the PatternData change made here would make the property
                // handler swap and reapply the formation a second time.
                _isInternalChange = true;
                using (changer.BeginCompositeCommand())
                {
                    UpdatePatternDefaults(value);
                    PatternDataVm.ReconstructPattern();
                }
                _isInternalChange = false;

                RaiseThisPropertyChanged(nameof(FormationType));
            }
        }


        /// <summary>
        /// Every non-patterned model in the current model set, mapped to its view model, as
        /// candidates for a pattern source. A new list is built on each read.
        /// </summary>
        public IList<IBaseDataModelViewModel> ModelsAvailable
        {
            get
            {
                return _documentViewModel.CurrentModelSetDataModel.Models
                              .Where(model => !(model is IPatternedModelInstanceDm))
                              .Select(model => _documentViewModel.FindViewModelFor(model))
                              .ToList();
            }
        }


        public IBaseDataModelViewModel SelectedModelForPattern
        {
            get { return _documentViewModel.FindViewModelFor(DataModel.SourceModelForPattern); }
            // The value must wrap an IModelInstanceDataModel. Order matters: the new source is
            // stored first, and the old source is passed to MakeVisible last, when this pattern no
            // longer references it.
            set
            {
                var selectedModel = (IModelInstanceDataModel) ((IBaseDataModelWrapper) value).BaseDataModel;
                _isInternalChange = true;
                using (changer.BeginCompositeCommand())
                {
                    var oldSourceModelForPattern = DataModel.SourceModelForPattern;

                    changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.SourceModelForPattern), selectedModel);

                    // Hide the SourceModelForPattern
                    if (selectedModel.Active)
                        changer.ChangeProperty(selectedModel, nameof(IModelInstanceDataModel.Active), false);

                    // Move the PatternInstanceDm to the model position
                    var model = _mainDocumentContext.Get<IAnimationDataProvider>().GetMappedDataModelAnimationToDocument(selectedModel);
                    // Only the translation row of the source's world matrix is copied. The
                    // pattern's rotation and scale reset to identity, so the pattern sits where
                    // the source model was.
                    var position = Matrix34.Identity;
                    position.D = model.GetWorldMatrix().D;
                    changer.ChangeProperty(DataModel, nameof(IPositionableDataModel.Position), position);

                    PatternDataVm.ReconstructPattern();

                    // A null old source, as on first selection, returns at once inside
                    // MakeVisible.
                    MakeVisible(oldSourceModelForPattern);
                }
                _isInternalChange = false;

                RaiseThisPropertyChanged(nameof(SelectedModelForPattern));
                RaisePropertyChanged(nameof(IsCustomPattern));
            }
        }


        /// <summary>
        /// A custom pattern has no source model but still has copies, as produced by dropping
        /// models onto the pattern.
        /// </summary>
        public bool IsCustomPattern
        {
            get { return DataModel.SourceModelForPattern == null && Children.Any(); }
        }


        /// <summary>
        /// The setter rounds each axis to a whole count, stores it, and for circle patterns
        /// rescales the spacing. The formation is then rebuilt, all in one composite command.
        /// </summary>
        public Float3 ModelCount
        {
            get { return DataModel.ModelCount; }
            set
            {
                _isInternalChange = true;
                using (changer.BeginCompositeCommand())
                {
                    var oldModelCount = new Float3(DataModel.ModelCount);
                    // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    var newModelCount = new Float3(System.Math.Round(value.X), System.Math.Round(value.Y), System.Math.Round(value.Z));

                    changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.ModelCount), newModelCount);

                    // Only circle patterns need the spacing adjusted. Their spacing is stored per
                    // angular step, and that step changes with the count along X.
                    if (DataModel.PatternData is CirclePatternData circlePatternData)
                    {
                        // The existing data is cloned, so the edited copy is a new object handed
                        // to the changer rather than a change made in place on the stored data.
                        var newPatternData = (CirclePatternData) circlePatternData.Clone();
                        float degreesDivideBy;
                        float oldDegreesDivideBy;

                        // The same tolerance as the circle pattern's radius, so an arc that converts
                        // to nearly 360 still counts as a full ring.
                        if (MathHelpers.IsWithinEpsilon(MathHelpers.RadiansToDegrees(newPatternData.MaxRadians), 360, 0.0001f))
                        {
                            // A full ring has as many gaps as copies. degreesDivideBy uses the
                            // count before the change; oldDegreesDivideBy reads
                            // DataModel.ModelCount after the ChangeProperty call, that is, the new
                            // count when it was applied.
                            degreesDivideBy = newPatternData.MaxRadians / oldModelCount.X;
                            oldDegreesDivideBy = newPatternData.MaxRadians / DataModel.ModelCount.X;
                        }
                        else
                        {
                            // An open arc has one gap fewer than copies. A count of 1 or less uses
                            // the whole arc, which avoids dividing by zero.
                            degreesDivideBy = oldModelCount.X > 1 ? newPatternData.MaxRadians / (oldModelCount.X - 1) : newPatternData.MaxRadians;
                            oldDegreesDivideBy = DataModel.ModelCount.X > 1 ? newPatternData.MaxRadians / (DataModel.ModelCount.X - 1) : newPatternData.MaxRadians;
                        }

                        // The length of D divided by the old step, times the new step, gives the
                        // new length, set along A. For a full ring going from 4 to 8 copies, the
                        // step goes from 2π/4 to 2π/8, so the length halves. For a half arc going
                        // from 5 to 3 copies, the step goes from π/4 to π/2, so the length
                        // doubles.
                        var distance = newPatternData.Distance;
                        var magnitude = distance.D.Magnitude() / degreesDivideBy;
                        distance.D = distance.A.Scale(magnitude * oldDegreesDivideBy);
                        newPatternData.Distance = distance;

                        changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.PatternData), newPatternData);
                    }

                    PatternDataVm.ReconstructPattern();
                }
                _isInternalChange = false;

                RaiseThisPropertyChanged(nameof(ModelCount));
            }
        }


        private IPatternDataVm _patternDataVm;
        public IPatternDataVm PatternDataVm
        {
            get { return _patternDataVm; }
            set
            {
                _patternDataVm = value;
                RaiseThisPropertyChanged(nameof(PatternDataVm));
            }
        }


        /// <summary>
        /// ChangePropertyIfNotEqual writes only when the value differs. The property event is
        /// raised in both cases.
        /// </summary>
        public float Opacity
        {
            get { return DataModel.Opacity; }
            set
            {
                changer.ChangePropertyIfNotEqual(DataModel, nameof(IPatternInstanceDm.Opacity), DataModel.Opacity, value);
                RaiseThisPropertyChanged(nameof(Opacity));
            }
        }


        public bool IsVisibleEnabled
        {
            get { return IsEnabled; }
        }


        /// <summary>
        /// Visibility is stored on the pattern and also pushed to every child model view model, all
        /// in one composite command, so it can be undone as one step.
        /// </summary>
        public override bool IsVisible
        {
            get { return DataModel.Active; }
            set
            {
                using (changer.BeginCompositeCommand())
                {
                    changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.Active), value);

                    foreach (var child in Children.OfType<ModelViewModel>())
                        child.IsVisible = value;
                }
                RaiseThisPropertyChanged(nameof(IsVisible));
            }
        }


        /// <summary>
        /// True while the pattern is visible but at least one child is hidden or only partly
        /// visible. Every child is cast to ModelViewModel, so Children must hold only that type.
        /// Writes are ignored.
        /// </summary>
        public bool PartiallyVisible
        {
            get { return IsVisible && Children.Any(vm => ((ModelViewModel) vm).PartiallyVisible || !((ModelViewModel) vm).IsVisible); }
            set { }
        }


        public bool IsShadowCatcher
        {
            get { return false; }
            set { }
        }

        public bool IsFadedShadowCatcher
        {
            get { return false; }
            set { }
        }



        public bool HasShadowCatcherChild
        {
            get { return false; }
            set { }
        }


        public bool IsSingleSelection
        {
            get { return true; }
        }


        /// <summary>
        /// Enabled is stored and pushed to every child. IsVisibleEnabled mirrors IsEnabled, so both
        /// notifications are raised.
        /// </summary>
        public override bool IsEnabled
        {
            get { return DataModel.Enabled; }
            set
            {
                using (changer.BeginCompositeCommand())
                {
                    changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.Enabled), value);

                    foreach (var child in Children.OfType<ModelViewModel>())
                        child.IsEnabled = value;
                }
                RaiseThisPropertyChanged(nameof(IsEnabled));
                RaisePropertyChanged(nameof(IsVisibleEnabled));
            }
        }


        /// <summary>
        /// The environment-only flag is pushed to every child in the same composite command as the
        /// pattern's own change.
        /// </summary>
        public bool ShowInEnvironmentOnly
        {
            get { return DataModel.ShowInEnvironmentPassesOnly; }

            set
            {
                using (changer.BeginCompositeCommand())
                {
                    changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.ShowInEnvironmentPassesOnly), value);

                    foreach (var child in Children.OfType<ModelViewModel>())
                        child.ShowInEnvironmentOnly = value;
                }
                RaiseThisPropertyChanged(nameof(ShowInEnvironmentOnly));
            }
        }


        /// <summary>
        /// These tab and expander states are held in the user settings object, not in this
        /// instance, so every view model reading the same settings object sees the same value.
        /// </summary>
        public PatternTabTabItem CurrentPatternTabTabItem
        {
            get { return userSettings.SelectedPatternTabTabItem; }
            set { userSettings.SelectedPatternTabTabItem = value; }
        }


        public bool ModelTabTransformExpanded
        {
            get { return userSettings.ModelTabTransformExpanded; }
            set { userSettings.ModelTabTransformExpanded = value; }
        }


        public bool ModelTabFormationToolExpanded
        {
            get { return userSettings.ModelTabFormationToolExpanded; }
            set { userSettings.ModelTabFormationToolExpanded = value; }
        }


        public bool ModelTabFollowExpanded
        {
            get { return userSettings.ModelTabFollowExpanded; }
            set { userSettings.ModelTabFollowExpanded = value; }
        }


        #endregion


        #region IModelViewModel


        public bool IsGroup => false;

        /// <summary>
        /// Recomputed from the pattern's world-space bounds on every read, so repeated reads within
        /// a command each do the work again.
        /// </summary>
        public AxisAlignedBoundingBox BoundingBox => _modelHelpers.GetPatternInstanceWorldSpaceBoundingBox(DataModel).GetBoundingBox();

        public IPartParentViewModel Parent => null;


        #endregion


        #region IHierarchicalPartViewModel


        private bool _isExpanded;
        /// <summary>
        /// IsExpanded, IsSelected and the thumbnail flags below notify only when the value actually
        /// changes, so writing the same value does not trigger bindings.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;

                _isExpanded = value;
                RaiseThisPropertyChanged(nameof(IsExpanded));
            }
        }


        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                RaiseThisPropertyChanged(nameof(IsSelected));
            }
        }


        #endregion


        #region IGroupViewModel


        private bool _doGenerateThumbnail;
        public bool DoGenerateThumbnail
        {
            get { return _doGenerateThumbnail; }
            set
            {
                if (_doGenerateThumbnail == value)
                    return;

                _doGenerateThumbnail = value;
                RaiseThisPropertyChanged(nameof(DoGenerateThumbnail));
            }
        }


        private bool _applyChildChangesToThumbnail;
        public bool ApplyChildChangesToThumbnail
        {
            get { return _applyChildChangesToThumbnail; }
            set
            {
                if (_applyChildChangesToThumbnail == value)
                    return;

                _applyChildChangesToThumbnail = value;
                RaiseThisPropertyChanged(nameof(ApplyChildChangesToThumbnail));
            }
        }

        /// <summary>
        /// Starts as true.
        /// </summary>
        public bool IsMatch
        {
            get => _isMatch;
            set
            {
                if (_isMatch == value)
                    return;

                _isMatch = value;
                RaiseThisPropertyChanged(nameof(IsMatch));
            }
        }

        public ICommand MovePartsToGroupCommand => null;
        public ICommand CreateNewGroupCommand => null;
        public ICommand ReorderPartsCommand => null;
        public bool ShowPhysicsItems => false;
        #endregion


        #region RelayCommand


        /// <summary>
        /// Commands are created on first read and then reused for the life of the view model.
        /// </summary>
        private ICommand _resetPatternCommand;
        public ICommand ResetPatternCommand
        {
            get
            {
                // Replaces the pattern data with fresh defaults of the current formation type and
                // reapplies it, so spacing and counts return to their defaults without changing
                // the formation type.
                return _resetPatternCommand ??
                    (_resetPatternCommand = new RelayCommand(a =>
                    {
                        _isInternalChange = true;
                        using (changer.BeginCompositeCommand())
                        {
                            UpdatePatternDefaults(DataModel.GetFormationType());
                            PatternDataVm.ApplyFormation();
                        }
                        _isInternalChange = false;
                    }));
            }
        }


        private ICommand _resetCommand;
        public ICommand ResetCommand
        {
            get
            {
                return _resetCommand ??
                       (_resetCommand = new RelayCommand(a => changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.Position), Matrix34.Identity)));
            }
        }


        private ICommand _snapToGroundCommand;
        public ICommand SnapToGroundCommand
        {
            get
            {
                return _snapToGroundCommand ??
                       (_snapToGroundCommand = new RelayCommand(a =>
                       {
                           // Moves the pattern down by the height of its world bounding box's
                           // bottom. For example, Y = 5 with the bottom at 3 becomes Y = 2, so a
                           // box that moves with the pattern ends with its bottom on Y = 0.
                           var pos = Position;
                           pos.Y = pos.Y - BoundingBox.GetBottomCenter().Y;
                           Position = pos;
                       }));
            }
        }


        private ICommand _centerCommand;
        public ICommand CenterCommand
        {
            get
            {
                return _centerCommand ??
                       (_centerCommand = new RelayCommand(a =>
                       {
                           // Centres the pattern on the world origin in X and Z only, keeping the
                           // height. For example, position (4, 1, 6) with the bounds centre at (5,
                           // 2, 3) becomes (-1, 1, 3).
                           var pos = Position;
                           var boundingCenter = BoundingBox.GetCenter();
                           Position = new Float3(pos.x - boundingCenter.x, pos.Y, pos.z - boundingCenter.z);
                       }));
            }
        }


        public ICommand AutoSizeCommand
        {
            get { return null; }
        }


        private ICommand _centerPivotPointCommand;
        public ICommand CenterPivotPointCommand
        {
            get
            {
                return _centerPivotPointCommand ??
                       (_centerPivotPointCommand = new RelayCommand(a =>
                       {
                           // Keeps the pivot's orientation and moves only its translation to the
                           // centre of the world bounds.
                           var pivotPointMatrix = DataModel.GetPivotPointMatrix();
                           pivotPointMatrix.D = BoundingBox.GetCenter();

                           using (changer.BeginCompositeCommand())
                           {
                               positionChanger.ChangePivotPoint(DataModel, pivotPointMatrix);
                           }
                       }));
            }
        }


        private ICommand _centerPivotPointInEnvironmentCommand;
        public ICommand CenterPivotPointInEnvironmentCommand
        {
            get
            {
                return _centerPivotPointInEnvironmentCommand ??
                       (_centerPivotPointInEnvironmentCommand = new RelayCommand(a =>
                       {
                           // Same as CenterPivotPointCommand, but the pivot translation goes to
                           // the world origin.
                           var pivotPointMatrix = DataModel.GetPivotPointMatrix();
                           pivotPointMatrix.D = Float3.Origin;

                           using (changer.BeginCompositeCommand())
                           {
                               positionChanger.ChangePivotPoint(DataModel, pivotPointMatrix);
                           }
                       }));
            }
        }


        private ICommand _zeroPivotCommand;
        public ICommand ZeroPivotCommand
        {
            get
            {
                return _zeroPivotCommand ??
                       (_zeroPivotCommand = new RelayCommand(a =>
                       {
                           // Folds MeshOffset into the pattern position and applies the inverse
                           // offset to each patterned model's position. MeshOffset is then reset
                           // to identity, all as one undo step.
                           using (changer.BeginCompositeCommand())
                           {
                               // Move combined models instances to the new pivot
                               // Update the pattern instances to the new pivot
                               // Combine the previous pivot with the offset

                               changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.Position), DataModel.MeshOffset * DataModel.Position);
                               // The product is read before MeshOffset is cleared below. Clearing
                               // it first would make the inverse an identity and leave the
                               // children unadjusted.
                               foreach (var pattern in DataModel.Models)
                               {
                                   changer.ChangeProperty(pattern, nameof(IPatternedModelInstanceDm.Position), pattern.Position * DataModel.MeshOffset.Invert());
                               }

                               changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.MeshOffset), Matrix34.Identity);
                           }
                       }));
            }
        }


        private ICommand _patternNodeFreezeTransform;
        public ICommand FreezeTransformCommand
        {
            get
            {
                return _patternNodeFreezeTransform ??
                       (_patternNodeFreezeTransform = new RelayCommand(a =>
                       {
                           using (changer.BeginCompositeCommand())
                           {
                               // Move combined models instances to the new pivot
                               // Update the pattern instances to the new pivot
                               // Combine the previous pivot with the offset

                               foreach (var pattern in DataModel.Models)
                               {
                                   // Bakes the pattern's position into each patterned model's own
                                   // position. The pattern's position and mesh offset are then
                                   // reset to identity.
                                   changer.ChangeProperty(pattern, nameof(IPatternedModelInstanceDm.Position), pattern.Position * DataModel.Position);
                               }
                               changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.Position), Matrix34.Identity);
                               changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.MeshOffset), Matrix34.Identity);
                           }
                       }));
            }
        }


        private ICommand _hideCommand;
        public ICommand HideCommand
        {
            // Routed through IsVisible, so the children are updated and one composite command is
            // recorded.
            get { return _hideCommand ?? (_hideCommand = new RelayCommand(param => IsVisible = false)); }
        }


        private ICommand _showCommand;
        public ICommand ShowCommand
        {
            get { return _showCommand ?? (_showCommand = new RelayCommand(param => IsVisible = true)); }
        }


        private ICommand _showAllPartsCommand;
        public ICommand ShowAllPartsCommand
        {
            get
            {
                // Executes each child's own show-all-parts command. It can run when any child's
                // command can.
                return _showAllPartsCommand ??
                    (_showAllPartsCommand = new RelayCommand(
                        a =>
                        {
                            foreach (var modelViewModel in this.Children.OfType<ModelViewModel>())
                            {
                                modelViewModel.ShowAllPartsCommand.Execute(null);
                            }
                        },
                        a =>
                        {
                            return this.Children.OfType<ModelViewModel>().Any(mvm => mvm.ShowAllPartsCommand.CanExecute(null));
                        }));
            }
        }

        private ICommand _followOrMateToObjectWindowCommand;
        public ICommand FollowOrMateToObjectWindowCommand
        {
            get
            {
                return _followOrMateToObjectWindowCommand ??
                    (_followOrMateToObjectWindowCommand = new RelayCommand(
                        a =>
                        {
                            // Builds a new non-modal tool window on each execution, hosting the
                            // follow/mate control bound to this view model. The main window owns
                            // it and it opens centred on that window.
                            var followPanel = new System.Windows.Controls.StackPanel
                            {
                                Margin = new System.Windows.Thickness(10, 0, 10, 0),
                                Children =
                                {
                                    new ModelFollowMateToPart
                                    {
                                        DataContext = this
                                    }
                                }
                            };

                            var window = new ToolWindow
                            {
                                Title = NodePropertiesResource.NP_Follow_Mate,
                                SizeToContent = System.Windows.SizeToContent.Height,
                                Width = 300,
                                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                                CanMoveByDraggingBackground = true,
                                Content = followPanel
                            };

                            var controller = _mainDocumentContext.Get<IMainWindowController>();
                            window.Owner = controller.Window;
                            window.Show();
                        }));
            }
        }


        public ICommand LostFocusCommand => null;
        public ICommand GotFocusCommand => null;

        #endregion


        /// <summary>
        /// Forwards a child's visibility changes as a change of this node's PartiallyVisible,
        /// marshalled to the UI thread like the other handlers.
        /// </summary>
        private void PatternedModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(PatternedModelPropertyChanged), sender, e);
                return;
            }

            if (e.PropertyName.Equals(nameof(IsVisible)) || e.PropertyName.Equals(nameof(PartiallyVisible)))
                RaisePropertyChanged(nameof(PartiallyVisible));
        }


        /// <summary>
        /// Reacts to changes on the wrapped pattern. Cases that return only forward notifications.
        /// SourceModelForPattern and ModelCount break out to the tail, which rebuilds the pattern
        /// when the change did not come from this class, for example after an undo.
        /// </summary>
        private void PatternInstanceDmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(PatternInstanceDmPropertyChanged), sender, e);
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(DataModel.SourceModelForPattern):
                    RaisePropertyChanged(nameof(SelectedModelForPattern));
                    // IsCustomPattern will change in ModelsCollectionChanged
                    break;

                case nameof(DataModel.PatternData):
                    // This class's own PatternData writes set the flag and install the matching
                    // view model themselves.
                    if (_isInternalChange)
                        return;

                    // An external PatternData change of another type, such as undoing a formation
                    // switch, needs a view model of the matching type. That view model is
                    // installed and the formation reapplied. A change that keeps the same type is
                    // left to the existing view model.
                    if (PatternDataVmDifferentFromPatternData())
                    {
                        _isInternalChange = true;
                        UpdatePatternDataVm();

                        using (changer.BeginCompositeCommand())
                        {
                            PatternDataVm?.ApplyFormation();
                        }

                        RaisePropertyChanged(nameof(FormationType));
                        _isInternalChange = false;
                    }
                    return;

                case nameof(DataModel.ModelCount):
                    RaisePropertyChanged(nameof(ModelCount));
                    break;

                case nameof(DataModel.Active):
                    RaisePropertyChanged(nameof(IsVisible));
                    RaisePropertyChanged(nameof(PartiallyVisible));
                    return;

                case nameof(DataModel.Enabled):
                    RaisePropertyChanged(nameof(IsEnabled));
                    RaisePropertyChanged(nameof(IsVisibleEnabled));
                    return;

                case nameof(DataModel.ShowInEnvironmentPassesOnly):
                    RaisePropertyChanged(nameof(ShowInEnvironmentOnly));
                    return;

                case nameof(DataModel.Opacity):
                    RaisePropertyChanged(nameof(Opacity));
                    // Each patterned copy is told to raise its own opacity notification, since its
                    // displayed opacity follows the pattern's opacity.
                    foreach (var model in DataModel.Models)
                    {
                        model.RaiseOpacityChanged();
                    }
                    return;
            }

            // Other property names reach this point too. They open an empty composite command,
            // because only the two names below lead to a rebuild.
            if (_isInternalChange)
                return;

            _isInternalChange = true;
            using (changer.BeginCompositeCommand())
            {
                if (e.PropertyName.Equals(nameof(DataModel.SourceModelForPattern)) || e.PropertyName.Equals(nameof(DataModel.ModelCount)))
                    PatternDataVm.ReconstructPattern();
            }
            _isInternalChange = false;
        }

        /// <summary>
        /// Disposes the current formation view model, writes a new default pattern data object of
        /// the requested type, and fetches and binds a view model of the same type. Callers then
        /// apply or reconstruct the formation.
        /// </summary>
        private void UpdatePatternDefaults(FormationType formationType)
        {
            PatternDataVm?.Dispose();

            switch (formationType)
            {
                case FormationType.Circle:
                    var circlePatternData = new CirclePatternData();
                    changer.ChangeProperty(DataModel, "PatternData", circlePatternData);
                    PatternDataVm = _mainDocumentContext.Get<CirclePatternDataVm>();
                    PatternDataVm.DataModel = this.DataModel;
                    break;

                case FormationType.Vee:
                    var veePatternData = new VeePatternData();
                    changer.ChangeProperty(DataModel, "PatternData", veePatternData);
                    PatternDataVm = _mainDocumentContext.Get<VeePatternDataVm>();
                    PatternDataVm.DataModel = this.DataModel;
                    break;

                case FormationType.Grid:
                    var gridPatternData = new GridPatternData();
                    changer.ChangeProperty(DataModel, "PatternData", gridPatternData);
                    PatternDataVm = _mainDocumentContext.Get<GridPatternDataVm>();
                    PatternDataVm.DataModel = this.DataModel;
                    break;

                case FormationType.Scatter:
                    var scatterPatternData = new ScatterPatternData();
                    changer.ChangeProperty(DataModel, "PatternData", scatterPatternData);
                    PatternDataVm = _mainDocumentContext.Get<ScatterPatternDataVm>();
                    PatternDataVm.DataModel = this.DataModel;
                    break;
            }
        }


        /// <summary>
        /// True unless the current view model and the stored pattern data belong to the same
        /// formation. This includes a null view model or null pattern data.
        /// </summary>
        private bool PatternDataVmDifferentFromPatternData()
        {
            if ((PatternDataVm is CirclePatternDataVm) && (DataModel.PatternData is CirclePatternData))
                return false;
            if ((PatternDataVm is GridPatternDataVm) && (DataModel.PatternData is GridPatternData))
                return false;
            if ((PatternDataVm is VeePatternDataVm) && (DataModel.PatternData is VeePatternData))
                return false;
            if ((PatternDataVm is ScatterPatternDataVm) && (DataModel.PatternData is ScatterPatternData))
                return false;
            return true;
        }

        /// <summary>
        /// Disposes the current formation view model and fetches one matching the stored
        /// PatternData type. Only a recognised type gets a new view model, which is bound to this
        /// pattern.
        /// </summary>
        private void UpdatePatternDataVm()
        {
            PatternDataVm?.Dispose();

            // Match the type of PatternData to the PatternDataVm
            switch (DataModel.PatternData)
            {
                case CirclePatternData _:
                    PatternDataVm = _mainDocumentContext.Get<CirclePatternDataVm>();
                    break;

                case VeePatternData _:
                    PatternDataVm = _mainDocumentContext.Get<VeePatternDataVm>();
                    break;

                case GridPatternData _:
                    PatternDataVm = _mainDocumentContext.Get<GridPatternDataVm>();
                    break;

                case ScatterPatternData _:
                    PatternDataVm = _mainDocumentContext.Get<ScatterPatternDataVm>();
                    break;

                default:
                    return;
            }
            
            PatternDataVm.DataModel = this.DataModel;
        }

        /// <summary>
        /// Accepts a drop only when every item is a model view model and none is already a
        /// patterned copy. An empty list is accepted.
        /// </summary>
        public bool CanExecuteDrop(IList draggedItems)
        {
            foreach (var dragged in draggedItems)
            {
                if (!(dragged is IModelViewModel))
                    return false;

                if (((IModelViewModel) dragged).BaseDataModel is IPatternedModelInstanceDm)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Turns dropped models into this pattern's copies. If the pattern had a source model, that
        /// source is cleared, all existing copies are deleted, and the source is shown again. Each
        /// dropped model is then cloned into a patterned copy, added to the model set and the
        /// pattern, and hidden. Finally the formation is applied and the pattern moved to the first
        /// dropped model. For example, dropping A and B on a pattern of S removes S's copies, shows
        /// S, adds clones of A and B, and hides A and B.
        /// </summary>
        public void ExecuteDrop(IList draggedItems)
        {
            if (draggedItems == null)
                return;

            // First throws if the document has no main view context.
            var mainViewContext = _mainDocumentContext.FindAllDescendentsInclusive<IMainViewContext>().First();
            var currents = mainViewContext.Get<IProjectCurrents>();
            var dataProvider = _mainDocumentContext.Get<IAnimationDataProvider>();

            // The flag makes ModelsCollectionChanged skip ApplyFormation for each copy removed and
            // added, so the formation is applied once after the loop.
            _isInternalChange = true;

            using (changer.BeginCompositeCommand())
            {
                // When the source model is dropped on the pattern, it becomes one of the pattern models with pattern set to cluster
                if (DataModel.SourceModelForPattern != null)
                {
                    var previousSourceModel = DataModel.SourceModelForPattern;

                    changer.ChangeProperty(DataModel, nameof(IPatternInstanceDm.SourceModelForPattern), (IModelInstanceDataModel) null);

                    // Remove all patterned models except what's dropped on the pattern
                    foreach (var patternModel in new List<IModelInstanceDataModel>(DataModel.Models))
                    {
                        changer.RemoveReference(DataModel, nameof(IPatternInstanceDm.Models), patternModel);
                        changer.RemoveReference(currents.CurrentModelSet, nameof(IModelSetDataModel.Models), patternModel);
                    }

                    // Called after the source is cleared and its copies are removed, so
                    // MakeVisible's checks no longer find this pattern using it.
                    MakeVisible(previousSourceModel);
                }

                // Add dragged items to existing pattern
                IModelInstanceDataModel firstDraggedItem = null;
                foreach (var item in draggedItems)
                {
                    var model = (IModelInstanceDataModel) ((IModelViewModel) item).BaseDataModel;
                    // Dropped items are resolved to their document models before cloning, so the
                    // clone, the hide and the world position all refer to the document model.
                    var mappedModel = dataProvider.GetMappedDataModelAnimationToDocument(model);

                    // Use the first item dragged to determine the location where the pattern will be moved to
                    if (firstDraggedItem == null)
                        firstDraggedItem = mappedModel;

                    // Clone the item being dragged and add it to the model set and pattern
                    var newModel = PatternInstanceActions.CloneModelInstanceIntoPatternModelInstance(mappedModel, mainViewContext, changer, _dataProvider, true);
                    ((PatternedModelInstanceDm) newModel).Parent = dataProvider.GetMappedDataModelAnimationToDocument(DataModel);

                    changer.AddReference(currents.CurrentModelSet, nameof(IModelSetDataModel.Models), newModel);
                    changer.AddReference(DataModel, nameof(IPatternInstanceDm.Models), newModel);

                    // Hide dragged item if it's visible
                    if (mappedModel.Active)
                        changer.ChangeProperty(mappedModel, nameof(IModelInstanceDataModel.Active), false);
                }

                PatternDataVm.ApplyFormation();

                // Move the pattern location to the dragged item location
                var position = Matrix34.Identity;
                // Only the translation of the first dropped model is taken, and the pattern's
                // rotation resets to identity.
                position.D = firstDraggedItem.GetWorldMatrix().D;
                changer.ChangeProperty(DataModel, nameof(IPositionableDataModel.Position), position);
            }

            _isInternalChange = false;
        }

        public void SetIsVisible(bool value)
        {
        }

        public void SetIsEnabled(bool value, bool updateChildren)
        {
        }

        public void SetShowInEnvironmentOnly(bool value, bool updateChildren)
        {
        }

        public void ShowOnly(IBaseDataModelViewModel part)
        {
        }

        public IEnumerable<IPartParentViewModel> GetSelfAndDescendentsExcept(IPartParentViewModel thiss)
        {
            return this.SelfAndDescendentsExcept(thiss);
        }

        /// <summary>
        /// Stops listening to the pattern and lets go of its formation view model.
        /// </summary>
        public void Dispose()
        {
            if (base.DataModel != null)
            {
                base.DataModel.PropertyChanged -= PatternInstanceDmPropertyChanged;
                base.DataModel.Models.CollectionChanged -= ModelsCollectionChanged;
            }
            // Disposing the formation view model as well ends its work on this pattern when the
            // node goes away.
            PatternDataVm?.Dispose();
        }

        /// <summary>
        /// Yields this node first, then each child's own subtree depth-first, lazily as the caller
        /// enumerates. Only children that are IPartParentViewModel are walked.
        /// </summary>
        public IEnumerable<IPartParentViewModel> GetSelfAndDescendents()
        {
            yield return this;

            foreach (IPartParentViewModel child in this.Children.OfType<IPartParentViewModel>())
            {
                foreach (IPartParentViewModel descendent in child.GetSelfAndDescendents())
                    yield return descendent;
            }
        }

        public IBaseDataModel GetModel()
        {
            return this.BaseDataModel;
        }

        public void UpdatePolygonCount(bool refreshChildren)
        {
        }

        public IBaseDataModel GetDataModelInstance()
        {
            return this.DataModel;
        }

		/// <summary>
		/// Called from the constructor, so the tree type is set before any data model is assigned.
		/// </summary>
		public void SetModelTreeType() => ModelTreeType = ModelTreeType.Pattern;
	}
}
