/*
 * Lets the user put a rotating platform under selected models and spin them for presentation. The
 * view model keeps a selectable list of every non-turntable model in the document. It also keeps a
 * map from each target model's Id to a TurntableData, which pairs the target with its platform and
 * holds the spin state. Commands create, disable, start, stop, speed up, slow down, reverse and
 * reset the turntables of the selected models; a background DispatcherTimer then calls Advance on
 * each animating entry, which turns target and platform together by writing Position through the
 * animation changer. OnBuiltUp must run first, since it hooks the document, selection and currents
 * events and builds the first model list; OnTearingDown unhooks them and empties both maps. The
 * shared flag isSettingValuesInternally is raised around internal updates so that handlers and the
 * diameter setter do not react to changes this class makes itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Microsoft.Practices.ObjectBuilder;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.DataModel.Currents;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class TurntablePresentationViewModel : BaseViewModel, IBuilderAware
    {
        /// <summary>
        /// Speed is in revolutions per second, since Advance turns it into an angle as speed × 2π ×
        /// seconds; -1/60 is one full turn a minute, in the negative direction about the Y axis.
        /// </summary>
        private const double DEFAULT_SPEED = -1d / 60d;
        /// <summary>
        /// Factor by which SpeedUp multiplies and SlowDown divides the target speed: from -1/60
        /// (about -0.0167) one SpeedUp gives about -0.0217.
        /// </summary>
        private const double SPEED_STEP = 1.3;
        private const double MAX_SPEED = 5.0;
        /// <summary>
        /// Once playback stops, a coasting speed whose magnitude drops below this is snapped to
        /// zero, which ends IsAnimating for that entry.
        /// </summary>
        private const double MIN_SPEED = 0.0001;
        /// <summary>
        /// Fraction of the gap between current and target speed closed on each tick, and the
        /// fraction of speed lost each tick while coasting; it applies per tick, so ramp time
        /// depends on the tick rate rather than on elapsed seconds.
        /// </summary>
        private const double DAMPEN = 0.05;

        #region Private Members

        private readonly DocumentViewModel documentViewModel;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IObjectCreationManager objectCreationManager;
        private readonly IDeletionManager deletionManager;
        private readonly IModelHelpers modelHelpers;
        private readonly IUiChanger uiChanger;
        private readonly IAnimationChanger animationChanger;
        private readonly IAnimationCurrents animationCurrents;
        private readonly IProjectCurrents projectCurrents;

        /// <summary>
        /// Turntables of the current model set, keyed by the Id of the model standing on the
        /// platform. Entries survive removal of a turntable, because the platform is only disabled,
        /// and are dropped only when DetermineAvailableModels no longer finds a platform pointing
        /// back to the key.
        /// </summary>
        private readonly IDictionary<Guid, TurntableData> _turnTables = new Dictionary<Guid, TurntableData>();
        /// <summary>
        /// Stash of entries seen across model-set switches, keyed the same way; OnCurrentsChanged
        /// copies into it before rebuilding and back afterwards so speed and saved transforms
        /// survive a switch. Only teardown removes from it.
        /// </summary>
        private readonly IDictionary<Guid, TurntableData> _allTurnTables = new Dictionary<Guid, TurntableData>();
        /// <summary>
        /// Drives Advance roughly every 10 ms at background priority; it is switched on by
        /// comparing IsAnimating across all entries, not only the selected ones.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = new TimeSpan(0, 0, 0, 0, 10),
        };
        /// <summary>
        /// Replaced wholesale by DetermineAvailableModels, so bindings learn of a new list only
        /// through the AvailableModels notification raised there.
        /// </summary>
        private SelectableList<SelectableModelViewModel> availableModels = new SelectableList<SelectableModelViewModel>();
        private readonly IAnimationSelections selections;
        /// <summary>
        /// Null until the first tick, which only records the time; it is not cleared when the timer
        /// stops, so the first step after a restart spans the idle gap and is cut down by
        /// MAX_UPDATE_TIME.
        /// </summary>
        private DateTime? _previousTick = null;

        /// <summary>
        /// Upper bound in seconds on one step: if the dispatcher stalls for 2 s, the platforms turn
        /// as if 0.25 s had passed.
        /// </summary>
        private const double MAX_UPDATE_TIME = 0.25;

        /// <summary>
        /// Raised around changes this class makes itself; the property and collection handlers
        /// return early while it is set, and the TurntableDiameter setter stores the value instead
        /// of rescaling. It is a plain flag, so any method that clears it on exit also clears it
        /// for a caller that raised it.
        /// </summary>
        private bool isSettingValuesInternally;

        /// <summary>
        /// Null when no turntable is selected or the selected ones differ in diameter.
        /// </summary>
        private float? turntableDiameter;

        private DelegateCommand createTurntable;
        private DelegateCommand removeTurntable;
        private DelegateCommand startTurntable;
        private DelegateCommand endTurntable;
        private DelegateCommand accelerateTurntable;
        private DelegateCommand decelerateTurntable;
        private DelegateCommand reverseTurntable;
        private DelegateCommand resetTurntable;
        private ICommand selectAll;
        private ICommand selectNone;
        private ICommand _selectFromDocument;

        #endregion

        #region Public Properties

        /// <summary>
        /// True if we are in turntable presentation mode.
        /// Set must create or remove the turntable as required.
        /// </summary>
        public bool IsTurntablePresentationModeOn
        {
            // On as soon as any selected model has a turntable applied, even if other selected
            // models have none.
            get { return availableModels.Any(x => x.IsSelected && x.IsTurntableApplied); }
            set
            {
                // Every edit made by the create or remove path falls inside this composite command
                // scope, which ends with the using block.
                using (uiChanger.BeginCompositeCommand())
                {
                isSettingValuesInternally = true;

                // Both handlers pick their targets from the current selection; creating with
                // nothing selected first selects every available model.
                if (value)
                {
                        // add a turntable underneath the selected model, if there is one and we haven't already
                        HandleCreateTurntable();
                }
                else
                {
                        // remove the turntable underneath the selected model, if required
                        HandleRemoveTurntable();
                    }

                isSettingValuesInternally = false;
            }
        }
        }

        /// <summary>
        /// True if we can change the presentation mode.
        /// </summary>
        public bool CanToggleTurntablePresentationMode
        {
            get
            {
                // Toggling is allowed only when the selection is uniform. If every selected model
                // is applied, the inner return gives true; if none is, the first All fails and the
                // second passes; a mix fails both and gives false.
                if (availableModels.Any(x => x.IsSelected))
                {
                    if (!availableModels.All(x => !x.IsSelected || x.IsTurntableApplied))
                        return availableModels.All(x => !x.IsSelected || !x.IsTurntableApplied);

                    return true;
                }

                // Nothing selected means nothing to toggle.
                return false;
            }
        }

        /// <summary>
        /// Gets the available models from which to base turntables.
        /// </summary>
        public SelectableList<SelectableModelViewModel> AvailableModels
        {
            get { return availableModels; }
        }

        /// <summary>
        /// Gets the selected models from which to base turntables.
        /// </summary>
        public List<SelectableModelViewModel> SelectedModels
        {
            // Builds a new list on every read, so callers get a snapshot.
            get { return availableModels.Where(x => x.IsSelected).ToList(); }
        }

        /// <summary>
        /// For the selected models, gets the turntable data.
        /// </summary>
        private List<TurntableData> SelectedTurntables
        {
            get
            {
                // Skips selected models whose flag is set but whose entry is missing from
                // _turnTables, so the indexing in Select cannot throw.
                return availableModels
                    .Where(x => x.IsSelected && x.IsTurntableApplied && _turnTables.ContainsKey(x.Id))
                    .Select(x => _turnTables[x.Id])
                    .ToList();
            }
        }

        public bool AreAnyModelsAvailable { get { return availableModels.Count > 0; } }

        /// <summary>
        /// True if at least one selected turntable is playing; this gates accelerate, decelerate
        /// and reverse.
        /// </summary>
        public bool IsPlaying { get { return SelectedTurntables.Any(x => x.IsPlaying); } }

        /// <summary>
        /// For all the selected turntables, this gets or sets the diameter for all of them.
        /// If there are more than one and they have varying diameters, then return null.
        /// </summary>
        public float? TurntableDiameter
        {
            get { return turntableDiameter; }
            set
            {
                // A non-null value set from outside, such as from a slider, rescales the selected
                // platforms; internal updates and null only store the value, which keeps the
                // diameter calculations from feeding back into a rescale.
                if (!isSettingValuesInternally && value.HasValue)
                {
                    // on scaling the turntable.
                    SetTurntableScaleFromSlider(value.Value);
                }
                else
                {
                    turntableDiameter = value;
                    RaiseThisPropertyChanged("TurntableDiameter");
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the services; nothing is hooked up or populated until OnBuiltUp runs.
        /// </summary>
        public TurntablePresentationViewModel(DocumentViewModel documentViewModel, 
                                              IAnimationDataProvider animationDataProvider, 
                                              IObjectCreationManager objectCreationManager, 
                                              IDeletionManager deletionManager, 
                                              IModelHelpers modelHelpers, 
                                              IUiChanger uiChanger, 
                                              IChanges changes,
                                              IAnimationSelections selections,
                                              IAnimationCurrents animationCurrents,
                                              IProjectCurrents projectCurrents,
                                              IAnimationChanger animationChanger)
        {
            this.documentViewModel = documentViewModel;
            this.animationDataProvider = animationDataProvider;
            this.objectCreationManager = objectCreationManager;
            this.deletionManager = deletionManager;
            this.modelHelpers = modelHelpers;
            this.uiChanger = uiChanger;
            this.selections = selections;
            this.animationCurrents = animationCurrents;
            this.projectCurrents = projectCurrents;
            this.animationChanger = animationChanger;
        }

        #endregion

        #region Interface Implementations

        #region IBuilderAware

        /// <summary>
        /// Hooks the events before building the first model list, so changes after this point keep
        /// the list in step with the document.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            documentViewModel.PropertyChanged += OnDocumentViewModelPropertyChanged;
            documentViewModel.AllModelsCollectionChanged += OnAllModelsCollectionChanged;

            projectCurrents.CurrentsChanged += OnCurrentsChanged;
            selections.SelectionChanged += OnSelectionChanged;

            _timer.Tick += OnTimerTick;

            DetermineAvailableModels();
        }

        #endregion

        #region IBuilderTeardown

        /// <summary>
        /// Unhooks the document, currents and selection events and forgets every turntable in both
        /// maps.
        /// </summary>
        public void OnTearingDown()
        {
            projectCurrents.CurrentsChanged -= OnCurrentsChanged;
            documentViewModel.PropertyChanged -= OnDocumentViewModelPropertyChanged;
            documentViewModel.AllModelsCollectionChanged -= OnAllModelsCollectionChanged;
            selections.SelectionChanged -= OnSelectionChanged;

            _turnTables.Clear();
            _allTurnTables.Clear();
        }

        #endregion

        #endregion

        #region Private Methods

        private void StashCurrentTurntables()
        {
            // Overwrites older stashed entries with the live ones, so the stash holds the latest
            // instance for each model Id.
            foreach (var key in _turnTables.Keys)
            {
                if (!_allTurnTables.ContainsKey(key))
                {
                    _allTurnTables.Add(key, _turnTables[key]);
                }
                else
                {
                    _allTurnTables[key] = _turnTables[key];
                }
            }
        }

        /// <summary>
        /// Only keys the rebuild kept are restored, replacing the fresh TurntableData built by
        /// DetermineAvailableModels with the stashed one and carrying over speed, playing state and
        /// saved transforms. A stashed entry whose target is absent from the new model set stays in
        /// the stash.
        /// </summary>
        private void ApplyStashedTurntables()
        {
            foreach (var key in _allTurnTables.Keys)
            {
                if (_turnTables.ContainsKey(key))
                {
                    _turnTables[key] = _allTurnTables[key];
                }
            }
        }

        private void OnCurrentsChanged(object sender, CurrentsChangedEventArgs e)
        {
            // Reacts only to a change of the current model set, and not during inline rendering.
            if (!string.IsNullOrEmpty(e.PropertyName) && !documentViewModel.IsInlineRendering && e.PropertyName == "CurrentModelSet")
            {
                // Order matters: stash first because the rebuild prunes _turnTables, then rebuild,
                // then restore, then reselect so the selection refers to the new list.
                StashCurrentTurntables();

                DetermineAvailableModels();

                ApplyStashedTurntables();

                SelectFromDocumentHandler();
                // Restored entries may still be playing or coasting, so the timer is switched to
                // match.
                _timer.IsEnabled = _turnTables.Values.Any(x => x.IsAnimating);
            }
        }

        private void OnSelectionChanged(object sender, System.EventArgs e)
        {
            // Mirrors the document selection into AvailableModels.
            SelectFromDocumentHandler();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            if (_previousTick != null)
            {
                // Elapsed seconds since the previous tick, capped; at the nominal 10 ms interval t
                // is about 0.01.
                var t = Math.Min(MAX_UPDATE_TIME, now.Subtract(_previousTick.Value).TotalSeconds);
                // Entries that are disabled, or stopped with zero speed, are not advanced.
                _turnTables.Values.Where(x => x.IsAnimating).ToList().ForEach(x => x.Advance(t));
            }
            _previousTick = now;
        }

        #region Command Handling

        /// <summary>
        /// Raises the mode flags, then refreshes every playback command's CanExecute.
        /// </summary>
        private void InvalidateCommands()
        {
            RaisePropertyChanged("IsTurntablePresentationModeOn");
            RaisePropertyChanged("CanToggleTurntablePresentationMode");
            InvalidatePlaybackCommands();
        }

        private void InvalidatePlaybackCommands()
        {
            RaisePropertyChanged("IsPlaying");

            // Commands are created lazily on first read, so any that have not been read yet are
            // still null.
            if (startTurntable != null) { startTurntable.Invalidate(); }
            if (endTurntable != null) { endTurntable.Invalidate(); }
            if (accelerateTurntable != null) { accelerateTurntable.Invalidate(); }
            if (decelerateTurntable != null) { decelerateTurntable.Invalidate(); }
            if (reverseTurntable != null) { reverseTurntable.Invalidate(); }
            if (resetTurntable != null) { resetTurntable.Invalidate(); }
        }

        public ICommand ToggleTurntable
        {
            // A fresh command on every read, with no CanExecute; it flips the mode through the
            // setter, which creates or removes.
            get { return new DelegateCommand( () => { IsTurntablePresentationModeOn = !IsTurntablePresentationModeOn; } ); }
        }

        public ICommand CreateTurntable
        {
            // Each command is built once on first read and cached in its field.
            get { return createTurntable ?? (createTurntable = new DelegateCommand(HandleCreateTurntable, CanCreateTurntable)); }
        }

        public ICommand RemoveTurntable
        {
            get { return removeTurntable ?? (removeTurntable = new DelegateCommand(HandleRemoveTurntable, CanRemoveTurntable)); }
        }

        public ICommand StartTurntable
        {
            get { return startTurntable ?? (startTurntable = new DelegateCommand(HandleStartTurntable, CanStartTurntable)); }
        }

        public ICommand EndTurntable
        {
            get { return endTurntable ?? (endTurntable = new DelegateCommand(HandleEndTurntable, CanEndTurntable)); }
        }

        public ICommand AccelerateTurntable
        {
            get { return accelerateTurntable ?? (accelerateTurntable = new DelegateCommand(HandleAccelerateTurntable, CanAccelerateTurntable)); }
        }

        public ICommand DecelerateTurntable
        {
            get { return decelerateTurntable ?? (decelerateTurntable = new DelegateCommand(HandleDecelerateTurntable, CanDecelerateTurntable)); }
        }

        public ICommand ReverseTurntable
        {
            get { return reverseTurntable ?? (reverseTurntable = new DelegateCommand(HandleReverseTurntable, CanReverseTurntable)); }
        }

        public ICommand ResetTurntable
        {
            get { return resetTurntable ?? (resetTurntable = new DelegateCommand(HandleResetTurntable, CanResetTurntable)); }
        }

        private bool CanCreateTurntable()
        {
            // Needs editing enabled and at least one selected model without a turntable.
            return documentViewModel.EditingEnabled
                   && SelectedModels.Any(x => !x.IsTurntableApplied);
        }

        private void HandleCreateTurntable()
        {
            // Set so the TurntableDiameter assignments below are stored instead of rescaling the
            // platforms just made.
            isSettingValuesInternally = true;

            var diametersCreated = new List<float>();

            // if no models selected, select all
            if (availableModels.Count(x => x.IsSelected) == 0)
            {
                // With an empty selection, every available model gets a turntable.
                foreach (var model in availableModels)
                {
                    model.IsSelected = true;
                }
            }

            // for the selected and non-turntable applie dmodels, create a turntable
            foreach (SelectableModelViewModel model in availableModels.Where(x => x.IsSelected && !x.IsTurntableApplied))
            {
                var modelDataModel = model.Model.DataModel;
                // Finds the model set whose data model contains this model; the turntable is
                // created in that set's animation counterpart, and a model in no set gets neither
                // flag nor turntable.
                var documentModelSet = documentViewModel.ModelSets.FirstOrDefault(x => x.DataModel.Models.Contains(modelDataModel));
                if (documentModelSet != null)
                {
                    // animated Turntable Flag
                    model.IsTurntableApplied = true;

                    // Use animated DataModel
                    var modelSetDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument(documentModelSet.DataModel);

                    IModelInstanceDataModel newTurntable = null;
                    float diameter;

                    // An existing entry, kept after an earlier removal, is reused with its spin
                    // state; its platform's enabled state is set to the target model's.
                    if (_turnTables.ContainsKey(model.Id))
                    {
                        var tt = _turnTables[model.Id];
                        newTurntable = tt.PlatformModel.DataModel;
                        tt.IsEnabled = model.Model.IsEnabled;
                    }
                    else
                    {
                        // Creation in animation DataModel
                        newTurntable = objectCreationManager.CreateTurntableModel(modelSetDataModel, modelDataModel);

                        // The new platform must already appear in AllModels under its Guid; First
                        // throws otherwise.
                        var vm = documentViewModel.AllModels.First(x => x.DataModel.Guid == newTurntable.Guid);

                        // Tags the platform with its target's Id; DetermineAvailableModels reads
                        // this back to rebuild the pairing after the list or model set changes.
                        newTurntable.TurntableParentGuid = model.Id;
                        _turnTables.Add(model.Id, new TurntableData(model.Model, vm, animationChanger) { IsEnabled = model.Model.IsEnabled });
                    }

                    // determine the new turntable diameter and any existing ones.
                    diameter = newTurntable.Position.A.Magnitude();
                    // Diameters are compared as they are collected: with 2.0, 2.0 and then 3.0,
                    // the third comparison finds a mismatch and sets null. Once null, it is not
                    // set back, since only the first diameter is ever assigned.
                    diametersCreated.Add(diameter);

                    if (diametersCreated.Count > 1)
                    {
                        foreach (var existingDiameter in diametersCreated)
                        {
                            if (!MathHelpers.FloatingEqual(diameter, existingDiameter))
                            {
                                TurntableDiameter = null;
                                break;
                            }
                        }
                    }
                    else
                    {
                        TurntableDiameter = diameter;
                    }

                    // Lets Position edits refresh the diameter and Enabled edits reset the spin;
                    // see OnTurntableModelPropertyChanged.
                    newTurntable.PropertyChanged += OnTurntableModelPropertyChanged;
                }
            }

            isSettingValuesInternally = false;
            InvalidateCommands();
        }

        private bool CanRemoveTurntable()
        {
            return documentViewModel.EditingEnabled
                   && SelectedModels.Any(x => x.IsTurntableApplied);
        }

        private void HandleRemoveTurntable()
        {
            isSettingValuesInternally = true;
            // ToList snapshots the models before their IsTurntableApplied flags are cleared, since
            // the filter tests that flag.
            foreach (var selectedModel in availableModels.Where(x => x.IsSelected && x.IsTurntableApplied).ToList())
            {
                // Removal keeps the entry and its platform model: the transforms saved at the
                // first Advance are restored, the spin is zeroed and the platform is disabled, so
                // a later create reuses it.
                if (_turnTables.ContainsKey(selectedModel.Id))
                {
                    // remove for untable animation
                    var tt = _turnTables[selectedModel.Id];
                    if (tt != null)
                    {                        
                        tt.Reset();
                        tt.IsEnabled = false;
                    }
                }
                // The flag is cleared even when no entry exists for the model.
                selectedModel.IsTurntableApplied = false;
            }
            isSettingValuesInternally = false;
            InvalidateCommands();
        }

        private bool CanStartTurntable()
        {
            // Needs at least one selected, existing turntable that is not playing.
            return documentViewModel.EditingEnabled &&
                   SelectedTurntables.Any(x => !x.IsPlaying);
        }

        private void HandleStartTurntable()
        {
            SelectedTurntables.ForEach(x => x.IsPlaying = true);
            // Checks all turntables, not only the selected ones, because one timer drives them
            // all.
            _timer.IsEnabled = _turnTables.Values.Any(x => x.IsAnimating);
            InvalidatePlaybackCommands();
        }

        private bool CanEndTurntable()
        {
            return documentViewModel.EditingEnabled && 
                SelectedTurntables.Any(x => x.IsPlaying);
        }

        private void HandleEndTurntable()
        {
            SelectedTurntables.ForEach(x => x.IsPlaying = false);
            // Stopped platforms keep IsAnimating while their speed coasts down, so the timer
            // usually stays on after this; from the full default speed, about 100 ticks pass
            // before the magnitude drops below MIN_SPEED.
            _timer.IsEnabled = _turnTables.Values.Any(x => x.IsAnimating);
            InvalidatePlaybackCommands();
        }

        private bool CanAccelerateTurntable()
        {
            // Speed changes need a playing selected turntable; they only change the target speed,
            // and Advance eases toward it.
            return documentViewModel.EditingEnabled && IsPlaying;
        }

        private void HandleAccelerateTurntable()
        {
            // Each call multiplies the target by 1.3; the current speed follows over later ticks.
            SelectedTurntables.ForEach(x => x.SpeedUp());
        }

        private bool CanDecelerateTurntable()
        {
            return documentViewModel.EditingEnabled && IsPlaying;
        }

        private void HandleDecelerateTurntable()
        {
            SelectedTurntables.ForEach(x => x.SlowDown());
        }

        private bool CanReverseTurntable()
        {
            return documentViewModel.EditingEnabled && IsPlaying;
        }
        
        private void HandleReverseTurntable()
        {
            // Flips the target's sign; because of damping, the current speed passes through zero
            // gradually rather than jumping.
            SelectedTurntables.ForEach(x => x.Reverse());
        }

        private bool CanResetTurntable()
        {
            // Allowed whenever any selected model has a turntable applied, playing or not.
            return documentViewModel.EditingEnabled && IsTurntablePresentationModeOn;
        }
        
        private void HandleResetTurntable()
        {
            // Stops playback and puts target and platform back to their transforms from before the
            // first Advance.
            SelectedTurntables.ForEach(x => x.Reset());
            InvalidatePlaybackCommands();
        }

        public ICommand SelectAll
        {
            get { return selectAll ?? (selectAll = new DelegateCommand(SelectAllAvailableModels)); }
        }

        private void SelectAllAvailableModels()
        {
            // The flag keeps each item's IsSelected change from triggering its own command refresh
            // and diameter recalculation; one notification is raised after the loop instead.
            isSettingValuesInternally = true;
            foreach (var selectableModel in AvailableModels)
            {
                selectableModel.IsSelected = true;
            }
            isSettingValuesInternally = false;
            RaisePropertyChanged("AvailableModels");
            InvalidateCommands();
        }

        public ICommand SelectNone
        {
            get { return selectNone ?? (selectNone = new DelegateCommand(SelectNoAvailableModelsHandler)); }
        }

        private void SelectNoAvailableModelsHandler()
        {
            // Same batching as SelectAllAvailableModels.
            isSettingValuesInternally = true;
            foreach (var selectableModel in AvailableModels)
            {
                selectableModel.IsSelected = false;
            }
            isSettingValuesInternally = false;
            RaisePropertyChanged("AvailableModels");
            InvalidateCommands();
        }

        public ICommand SelectFromDocument
        {
            get { return _selectFromDocument ?? (_selectFromDocument = new DelegateCommand(SelectFromDocumentHandler)); }
        }

        private void SelectFromDocumentHandler()
        {
            // Clears every selection first, then selects the entries matching the document's
            // selected model instances.
            isSettingValuesInternally = true;
            foreach (var availableModel in availableModels)
            {
                availableModel.IsSelected = false;
            }
            foreach (var dataModel in documentViewModel.SelectedDataModels)
            {
                var modelInstanceDataModel = dataModel as IModelInstanceDataModel;
                if(modelInstanceDataModel != null)
                {
                    SelectableModelViewModel foundModel = null;
                    // A selected platform selects the model standing on it, found through the
                    // turntable entry whose platform data model is this instance.
                    if (modelInstanceDataModel.IsTurntable)
                    {
                        // new animation part                   
                        var tt = _turnTables.Values.Where(t => t.PlatformModel.DataModel == modelInstanceDataModel).FirstOrDefault();
                        if (tt != null)
                        {
                            foundModel = availableModels.Where(m => m.Model == tt.TargetModel).FirstOrDefault();
                        }
                    }
                    else
                    {
                        // Plain models match by their data model; anything not in the list is
                        // ignored.
                        foundModel = availableModels.Where(m => m.Model.DataModel == modelInstanceDataModel).FirstOrDefault();
                    }
                    if (foundModel != null)
                    {
                        foundModel.IsSelected = true;
                    }
                }
            }
            var countTurntableModels = availableModels.Where(a => a.IsTurntableApplied).Count();
            var countSelectedModels = availableModels.Where(a => a.IsSelected).Count();
            // When turntables exist but the document selection matches none of the listed models,
            // everything is selected, which leaves the playback commands with targets.
            if (countTurntableModels > 0 && countSelectedModels == 0)
            {
                SelectAllAvailableModels();
            }
            isSettingValuesInternally = false;
            RaisePropertyChanged("AvailableModels");
            InvalidateCommands();
        }

        private void SetTurntablesVisibility()
        {
            isSettingValuesInternally = true;
            foreach (var tt in _turnTables.Values)
            {
                tt.IsEnabled = tt.TargetModel.IsVisible;
            }
            isSettingValuesInternally = false;
        }

        /// <summary>
        /// Determines the available models from which to base turntables.
        /// This is all models that are not turntables themselves.
        /// </summary>
        private void DetermineAvailableModels()
        {
            // Skipped while internal updates run, so a rebuild cannot happen in the middle of a
            // create, remove or selection batch.
            if (isSettingValuesInternally)
            {
                return;
            }

            // Handlers are detached from the old list and its items before the list is replaced,
            // and reattached to the new ones at the end.
            availableModels.CollectionChanged -= OnAvailableModelsCollectionChanged;
            foreach (var availableModel in availableModels)
            {
                availableModel.PropertyChanged -= OnAvailableModelPropertyChanged;
            }

            // First create a list of new view model instances with all the available models.  This ensure that any models that 
            // get deleted from the selection view model get removed.
            var newAvailableModels = new List<SelectableModelViewModel>();
            // Candidates are all document models that are not platforms; each is looked up again
            // by Guid, and the first model with that Guid is wrapped.
            foreach (var newModel in documentViewModel.AllModels.Where(x => !x.IsTurntable).Select(x => x.BaseDataModel))
            {
                var foundModel = documentViewModel.AllModels.FirstOrDefault(dm => dm.BaseDataModel.Guid == newModel.Guid);
                if (foundModel != null)
                {
                    newAvailableModels.Add(new SelectableModelViewModel(foundModel));
                }
            }

            // transfer any selection over
            foreach (var selectedItem in availableModels.Where(x => x.IsSelected))
            {
                // Selection carries over by Id; selected models that left the document are
                // dropped.
                var selectableModelViewModel = newAvailableModels.FirstOrDefault(x => x.Id == selectedItem.Id);

                if (selectableModelViewModel != null)
                {
                    selectableModelViewModel.IsSelected = true;
                }
            }

            // assign the new view model
            availableModels = new SelectableList<SelectableModelViewModel>(newAvailableModels);

            // corresponding to the new available models, to get hold of them in the turntables
            var foundTurntables = new List<Guid>();
            // Pairs each platform in the document with its target through the TurntableParentGuid
            // on the platform's animation data model; platforms with no mapping, no such Guid, or
            // a target missing from the new list are left out.
            foreach (var newTurntableModel in documentViewModel.AllModels.Where(x => x.IsTurntable).ToList())
            {
                // corresponding animation turntable model
                var animTurntableDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument(newTurntableModel.DataModel);

                if (animTurntableDataModel != null)
                {
                    if (animTurntableDataModel.TurntableParentGuid.HasValue)
                    {
                        var availableModel = availableModels.FirstOrDefault(x => x.Id == (animTurntableDataModel.TurntableParentGuid.Value));
                        if (availableModel != null)
                        {
                            foundTurntables.Add(availableModel.Id);

                            // An existing entry is kept as it is, so spin state survives the
                            // rebuild; only a missing one is created from the platform found here.
                            if (!_turnTables.ContainsKey(availableModel.Id))
                            {
                                var turnTable = new TurntableData(availableModel.Model, newTurntableModel, animationChanger);
                                
                                _turnTables.Add(availableModel.Id, turnTable);
                                // IsTurntableApplied mirrors whether the platform is enabled, so a
                                // platform disabled by an earlier removal shows as not applied.
                                availableModel.IsTurntableApplied = turnTable.IsEnabled;
                            }
                            else
                            {
                                availableModel.IsTurntableApplied = _turnTables[availableModel.Id].IsEnabled;
                            }
                        }
                    }
                }
            }

            // remove any turntables for models we don't have
            foreach (var key in _turnTables.Keys.ToList())
            {
                // Entries whose platform or target was not found this time are dropped from
                // _turnTables; _allTurnTables still holds any that were stashed.
                if (!foundTurntables.Contains(key))
                {
                    // No turntable anymore
                    _turnTables.Remove(key);
                }
            }

            availableModels.CollectionChanged += OnAvailableModelsCollectionChanged;
            foreach (var availableModel in availableModels)
            {
                availableModel.PropertyChanged += OnAvailableModelPropertyChanged;
            }

            RaisePropertyChanged("AvailableModels");

            // Only the create command's CanExecute is refreshed here.
            if (createTurntable != null)
            {
                createTurntable.Invalidate();
            }
        }

        /// <summary>
        /// Determines the selected turntable diameter (which may be null if there are
        /// multiple diameters).
        /// </summary>
        private void DetermineTurntableDiameter()
        {
            // Set so the assignments below only store the value and do not rescale.
            isSettingValuesInternally = true;
            var diametersCreated = new List<float>();
            var models = availableModels.Where(x => x.IsSelected && x.IsTurntableApplied).ToList();
            if (models.Count > 0)
            {
                foreach (var model in models)
                {
                    if (_turnTables.ContainsKey(model.Id))
                    {
                        // Uses the same comparison as HandleCreateTurntable, over the selected
                        // turntables only; with none selected the result is null.
                        var diameter = _turnTables[model.Id].PlatformModel.DataModel.Position.A.Magnitude();
                        diametersCreated.Add(diameter);

                        if (diametersCreated.Count > 1)
                        {
                            foreach (var existingDiameter in diametersCreated)
                            {
                                if (!MathHelpers.FloatingEqual(diameter, existingDiameter))
                                {
                                    TurntableDiameter = null;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            TurntableDiameter = diameter;
                        }
                    }
                }
            }
            else
            {
                TurntableDiameter = null;
            }
            isSettingValuesInternally = false;
        }

        /// <summary>
        /// Takes the value from the turntable slider and sets the scale transform value on the platform.
        /// </summary>
        private void SetTurntableScaleFromSlider(float value)
        {
            // Keeps the Position change events raised by this loop from recomputing the diameter
            // while the platforms are being rescaled.
            isSettingValuesInternally = true;

            // This rescales the selected turntables only.
            foreach (var turnTable in SelectedTurntables)
            {
                var dm = turnTable.PlatformModel.DataModel;
                // The new Position holds only a uniform scale and a translation to this world
                // bounding-box center, so any rotation Advance had put on the platform's Position
                // is replaced.
                var boundingBox = modelHelpers.GetModelInstanceWorldSpaceBoundingBox(dm);
                Float3 center = boundingBox.GetCenter();

                Matrix34 scaleTransform = Matrix34.Scale(value) * Matrix34.Translation(center);

                uiChanger.ChangeProperty(dm, "Position", scaleTransform);
            }

            isSettingValuesInternally = false;

            // Stored directly, since the setter would call this method again for a non-null value.
            turntableDiameter = value;
            RaisePropertyChanged("TurntableDiameter");
        }

        #endregion

        #region Handlers

        private void OnAllModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (isSettingValuesInternally)
            {
                return;
            }

            // Rebuilds for every action except Move.
            if (e.Action == NotifyCollectionChangedAction.Remove ||
                e.Action == NotifyCollectionChangedAction.Replace ||
                e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Reset)
            {
                DetermineAvailableModels();
            }

            // Removals and resets can take away selected models or turntables, so the mode flags
            // and commands are refreshed, with the internal flag raised meanwhile.
            if (e.Action == NotifyCollectionChangedAction.Remove ||
                e.Action == NotifyCollectionChangedAction.Reset)
            {
                isSettingValuesInternally = true;
                InvalidateCommands();
                isSettingValuesInternally = false;
            }
        }

        private void OnAvailableModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps per-item subscriptions in step when items are added to or removed from the
            // list after it is built.
            if (e.OldItems != null)
            {
                foreach (var oldModel in e.OldItems.OfType<SelectableModelViewModel>())
                {
                    oldModel.PropertyChanged -= OnAvailableModelPropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var newModel in e.NewItems.OfType<SelectableModelViewModel>())
                {
                    newModel.PropertyChanged += OnAvailableModelPropertyChanged;
                }
            }
        }

        private void OnAvailableModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (isSettingValuesInternally)
            {
                return;
            }

            // Selection or applied-flag changes made outside the flagged sections refresh the
            // commands; a selection change also recomputes the shared diameter.
            if (e.PropertyName == "IsSelected" ||
                e.PropertyName == "IsTurntableApplied")
            {
                InvalidateCommands();
            }

            if (e.PropertyName == "IsSelected")
            {
                DetermineTurntableDiameter();
            }
        }

        private void OnTurntableModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (isSettingValuesInternally)
            {
                return;
            }

            // Position changes made outside the flagged sections refresh the diameter.
            if (e.PropertyName == "Position")
            {
                // Handle a turntable diameter change.
                DetermineTurntableDiameter();
            }
            else if(e.PropertyName == "Enabled")
            {
                // Handle a turntable move by user's handling
                var tt = _turnTables.Values.Where(t => t.PlatformModel.DataModel.Guid == (sender as IModelInstanceDataModel).Guid).FirstOrDefault();                
                // Toggling a platform's Enabled puts both models back to their saved transforms
                // and zeroes the speed; disabling also stops playback, and the target's applied
                // flag follows the new state.
                if (tt != null && sender is IModelInstanceDataModel)
                {
                    bool bEnabled = (sender as IModelInstanceDataModel).Enabled; // same flag

                    // clear platform and target position
                    tt.Reset();
                    if (!bEnabled)
                    {
                        tt.IsPlaying = false;
                    }

                    var foundModel = availableModels.Where(m => m.Model == tt.TargetModel).FirstOrDefault();
                    if (foundModel != null)
                    {
                        foundModel.IsTurntableApplied = (sender as IModelInstanceDataModel).Enabled;
                    }
                }
                InvalidateCommands();
            }
        }

        private void OnDocumentViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every Can method requires EditingEnabled, so all commands are refreshed when it
            // changes.
            if (e.PropertyName == "EditingEnabled")
            {
                InvalidateCommands();
            }
        }

        #endregion 

        #endregion
        /// <summary>
        /// Pairs a target model with its platform and holds the spin state: current and target
        /// speed plus the transforms saved before the first step.
        /// </summary>
        private class TurntableData
        {
            /// <summary>
            /// Starts at zero and eases toward _targetSpeed while playing.
            /// </summary>
            private double _currentSpeed;
            private double _targetSpeed = DEFAULT_SPEED;

            /// <summary>
            /// Target and platform transforms captured by the first Advance after construction or
            /// Reset; Reset restores and clears them, so the next Advance captures them again.
            /// </summary>
            private Matrix34? _originalTransform;
            private Matrix34? _ttOriginalTransform;

            public ModelViewModel TargetModel { get; private set; }

            public ModelViewModel PlatformModel { get; private set; }

            public IAnimationChanger AnimationChanger { get; private set; }
            public TurntableData(ModelViewModel targetModel, ModelViewModel platformModel, IAnimationChanger animationChanger)
            {
                TargetModel = targetModel;
                PlatformModel = platformModel;
                AnimationChanger = animationChanger;
            }

            public bool IsPlaying { get; set; }

            public bool IsEnabled
            {
                get
                {
                    // A pair without a platform counts as disabled.
                    return PlatformModel != null && PlatformModel.IsEnabled;
                }
                set
                {
                    // Writes only on an actual change.
                    if (PlatformModel != null && PlatformModel.IsEnabled != value)
                    {
                        PlatformModel.IsEnabled = value;
                    }
                }
            }

            public bool IsAnimating
            {
                // Stays true after playback stops until the coasting speed reaches zero, which
                // keeps the timer advancing the spin-down.
                get { return IsEnabled && (IsPlaying || Math.Abs(_currentSpeed) > 0.0); }
            }

            public void SpeedUp()
            {
                _targetSpeed *= SPEED_STEP;
            }

            public void SlowDown()
            {
                // Dividing by the same step undoes a SpeedUp, up to rounding.
                _targetSpeed *= 1.0d / SPEED_STEP;
            }

            public void Reverse()
            {
                _targetSpeed *= -1;
            }

            public void Reset()
            {
                // Stops at once with no coasting, since the current speed is zeroed too.
                IsPlaying = false;
                _currentSpeed = 0.0;
                _targetSpeed = DEFAULT_SPEED;

                // Restores only if Advance has run since the last Reset; otherwise this entry has
                // not moved the models.
                if (_originalTransform != null)
                {
                    TargetModel.Transform = _originalTransform.Value;
                    PlatformModel.Transform = _ttOriginalTransform.Value;
                    _originalTransform = null;
                    _ttOriginalTransform = null;
                }
            }

            public void Advance(double t)
            {
                if (IsPlaying)
                {
                    // Exponential approach: from rest toward -1/60, the speed after one tick is
                    // about -0.00083, and it reaches about half the target after 14 ticks.
                    _currentSpeed = _currentSpeed * (1.0d - DAMPEN) + _targetSpeed * DAMPEN;
                }
                else
                {
                    // Coasting loses 5% of the speed per tick.
                    _currentSpeed *= (1.0d - DAMPEN);
                    if (Math.Abs(_currentSpeed) < MIN_SPEED)
                    {
                        _currentSpeed = 0;
                    }
                }

                // Actual rotation object
                var rotationAngle = _currentSpeed * Math.PI * 2d * t;                
                // Angle in radians for this step: at -1/60 rev/s and t = 0.01 s it is about
                // -0.00105. The rotation is about the Y axis through the platform's bounding-box
                // center, and the same matrix is used for both models so the target rides on the
                // platform.
                var platformCenter = PlatformModel.BoundingBox.GetCenter();
                var rotation = Matrix34.RotationAroundPoint((float) rotationAngle, Float3.YAxis, platformCenter);

                // Keep original transforms
                if (_originalTransform == null)
                {
                    // Saved before the first write, so Reset can undo the accumulated turning.
                    _originalTransform = TargetModel.Transform;
                    _ttOriginalTransform = PlatformModel.Transform;
                }

                // UpdatePropertyChanged
                AnimationChanger.ChangeProperty(TargetModel.BaseDataModel, "Position", GetNewAdvancedPosition(TargetModel, rotation));
                // Each step turns the current transforms by a small increment, so the total angle
                // builds up across ticks rather than being computed from a start angle.
                AnimationChanger.ChangeProperty(PlatformModel.BaseDataModel, "Position", GetNewAdvancedPosition(PlatformModel, rotation));
            }

            /// <summary>
            /// Gets new advanced position
            /// </summary>
            private Matrix34 GetNewAdvancedPosition(ModelViewModel model, Matrix34 rotation)
            {
                // Applies the step rotation to the model's current transform, then removes the
                // mesh offset by premultiplying its inverse; for a model with UseWcs and a parent,
                // it also multiplies by the inverse parent world matrix, so the value written to
                // Position is relative to the parent.
                var newTransform = model.Transform * rotation;
                Matrix34 delta = model.DataModel.MeshOffset.Invert() * newTransform;
                if (model.UseWcs && model.DataModel.Parent != null)
                {
                    delta = delta * model.DataModel.GetParentWorldMatrix().Invert();
                }
                return delta;
            }
        }
    }
}
