/*
 * Holds one process-wide state object for color picker controls: the swatch palette list, the
 * selected palette with a filtered view of its swatches, the recent colors, and the picker mode
 * and tab kept in user settings. Palettes are read once through ColorSwatchPaletteDataProvider,
 * and every add, delete, duplicate, rename or lock change writes the whole list back through it.
 * Selecting a palette clears the search and rebuilds ViewSource over that palette's swatches, and
 * SearchString then narrows that view through _internalFilter. RecentColors and the settings are
 * synchronized in both directions, and _recentColorsInternalChange stops a save from starting a
 * reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.BasicControlsResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.Presentation.BasicControls.ListView;
using System.ComponentModel;
using Daldarix.Common.Base.Types;
using System.Collections.Specialized;
using System.Linq;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
    public class ColorPickerControlSharedStateManager : BindableObject
    {
        #region Singleton

        private static ColorPickerControlSharedStateManager instance = null;

        /// <summary>
        /// Creates the shared instance on the first call; later calls return that same instance and
        /// ignore their arguments.
        /// </summary>
        public static ColorPickerControlSharedStateManager GetInstance(ColorSwatchPaletteDataProvider colorSwatchPaletteDataProvider, SwatchPaletteFileDialogCommandHandler spFileDialogCommandHandler, IUserSettings userSettings, INotifications notifications)
        {
            if (instance == null)
            {
                instance = new ColorPickerControlSharedStateManager(colorSwatchPaletteDataProvider, spFileDialogCommandHandler, userSettings, notifications);
            }

            return instance;
        }

        /// <summary>
        /// Returns null until GetInstance has created the instance and never creates one itself.
        /// </summary>
        public static ColorPickerControlSharedStateManager GetExistingInstance()
        {
            if (instance == null)
            {
                return null;
            }
            return instance;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Limit applied when recent colors are loaded from settings: at most this many entries are
        /// copied into RecentColors.
        /// </summary>
        public static int MaxRecentColors { get; } = 7;

        public ObservableCollection<Color> RecentColors { get; } = new ObservableCollection<Color>();

        #endregion

        #region Data (Private Fields)

        private readonly ColorSwatchPaletteDataProvider _colorSwatchPaletteDataProvider;
        private readonly SwatchPaletteFileDialogCommandHandler _swatchPaletteFileDialogCommandHandler;
        private readonly IUserSettings _userSettings;
        private readonly INotifications _notifications;
        /// <summary>
        /// True while SaveRecentColorsToUserSettings writes the settings, so a settings change
        /// notification raised by that write does not reload RecentColors.
        /// </summary>
        private bool _recentColorsInternalChange;

        private ObservableCollection<SwatchPalette> _swatchPalettesListView;
        private SwatchPalette _selectedSwatchPalette;

        private RelayCommand _lockCommand;
        private ICommand _loadSwatchPaletteComboBoxCommand;
        private ICommand _deleteSwatchPaletteCommand;
        private ICommand _duplicateSwatchPaletteCommand;
        private ICommand _addSwatchPaletteCommand;
        private ICommand _editCompleteCommand;

        private object locker = new object();

        /// <summary>
        /// Name just given to a duplicated palette; EditCompleteHandler accepts this name even
        /// though a palette already has it, then resets it to empty.
        /// </summary>
        private string duplicateName = string.Empty;

        /// <summary>
        /// False while a palette is being added, and CanAddSwatchPalette reports it as the add
        /// command's can-execute state.
        /// </summary>
        private bool _canAdd = true;

        private bool _hasItems;

        private bool _startSearch;

        /// <summary>
        /// Filter set on ItemsSource; SearchFilter is in its Filters list only while SearchString
        /// is non-empty.
        /// </summary>
        private readonly MultiFilter _internalFilter = new MultiAndFilter();

        private Predicate<object> _searchFilter;
        private string _searchString;

        #endregion

        #region Constructor

        private ColorPickerControlSharedStateManager(ColorSwatchPaletteDataProvider colorSwatchPaletteDataProvider, SwatchPaletteFileDialogCommandHandler spFileDialogCommandHandler, IUserSettings userSettings, INotifications notifications)
        {
            _colorSwatchPaletteDataProvider = colorSwatchPaletteDataProvider;
            _swatchPaletteFileDialogCommandHandler = spFileDialogCommandHandler;
            _userSettings = userSettings;
            _notifications = notifications;
            // Palettes must be loaded before the first one is selected; selecting it also binds
            // ViewSource to its swatches, or to nothing when the list is empty.
            ReloadSwatchPalettes();
            SelectedSwatchPalette = SwatchPalettesListView.FirstOrDefault();
            instance = this;

            // Setting SearchFilter runs UpdateFilter, and with SearchString still null the
            // predicate stays out of the filter list.
            SearchFilter = SwatchSearchFilter;

            _userSettings.PropertyChanged += OnUserSettingsPropertyChanged;

            // Recent colors load before the CollectionChanged handler is attached, so this first
            // fill does not write straight back to the settings.
            LoadRecentColorsFromUserSettings();
            RecentColors.CollectionChanged += OnRecentColorsCollectionChanged;
        }

        #endregion

        #region User Settings

        /// <summary>
        /// Kept only in user settings, so every picker sharing this instance sees the same mode; a
        /// change made elsewhere is raised again by OnUserSettingsPropertyChanged.
        /// </summary>
        public ColorPickerMode Mode
        {
            get { return _userSettings.ColorPickerColorMode; }
            set
            {
                if (_userSettings.ColorPickerColorMode == value)
                {
                    return;
                }
                _userSettings.ColorPickerColorMode = value;
                RaiseThisPropertyChanged(nameof(Mode));
            }
        }

        public ColorPickerTabItem CurrentTabItem
        {
            get { return _userSettings.ColorPickerCurrentTabItem; }
            set
            {
                if (_userSettings.ColorPickerCurrentTabItem == value)
                {
                    return;
                }
                _userSettings.ColorPickerCurrentTabItem = value;
                RaiseThisPropertyChanged(nameof(CurrentTabItem));
            }
        }

        /// <summary>
        /// Turns changes made directly on the settings object into change notifications for this
        /// object's own properties, and reloads recent colors unless the change came from
        /// SaveRecentColorsToUserSettings.
        /// </summary>
        private void OnUserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, nameof(IUserSettings.ColorPickerColorMode), StringComparison.Ordinal))
            {
                RaisePropertyChanged(nameof(Mode));
            }
            else if (string.Equals(e.PropertyName, nameof(IUserSettings.ColorPickerCurrentTabItem), StringComparison.Ordinal))
            {
                RaisePropertyChanged(nameof(CurrentTabItem));
            }
            else if (string.Equals(e.PropertyName, nameof(IUserSettings.ColorPickerRecentColors), StringComparison.Ordinal) && !_recentColorsInternalChange)
            {
                LoadRecentColorsFromUserSettings();
            }
        }

        private void OnRecentColorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SaveRecentColorsToUserSettings();
        }

        /// <summary>
        /// Rewrites the whole settings list after each collection change, storing each color
        /// through Color.ToString, e.g. opaque red as #FFFF0000, which ColorConverter reads back on
        /// load; the list is not cut to MaxRecentColors here.
        /// </summary>
        private void SaveRecentColorsToUserSettings()
        {
            _recentColorsInternalChange = true;
            if(_userSettings.ColorPickerRecentColors == null)
            {
                _userSettings.ColorPickerRecentColors = new StringCollection();
            }
            _userSettings.ColorPickerRecentColors.Clear();
            _userSettings.ColorPickerRecentColors.AddRange(RecentColors.Select(x => x.ToString()).ToArray());
            _recentColorsInternalChange = false;
        }

        private void LoadRecentColorsFromUserSettings()
        {
            if(_userSettings.ColorPickerRecentColors == null)
            {
                return;
            }
            // The settings are copied into a local list first because RecentColors.Clear below
            // raises CollectionChanged, and that save overwrites the settings with the now empty
            // collection; each Add then saves again, so the settings end up holding the loaded
            // colors. Entries that convert to null are dropped.
            ObservableCollection<Color> recentColors = new ObservableCollection<Color>(_userSettings.ColorPickerRecentColors.OfType<string>().Select(ColorConverter.ConvertFromString).Where(x => x != null).Cast<Color>().ToList());

            RecentColors.Clear();
            // Keeps only the first MaxRecentColors entries: ten stored colors load as the first
            // seven.
            for(int i = 0; i < recentColors.Count && i < MaxRecentColors; i ++)
            {
                RecentColors.Add(recentColors[i]);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Computed on every read from the localized default palette name and the current palette
        /// names.
        /// </summary>
        public string NewSwatchPaletteName => new ObjectNameManager().CreateName(BasicControlsResource.CPS_Swatch_Palette,
            SwatchPalettesListView.Select(p => p.Name).ToList(), false);

        public ObservableCollection<SwatchPalette> SwatchPalettesListView
        {
            get => _swatchPalettesListView;
            private set
            {
                _swatchPalettesListView = value;
                RaiseThisPropertyChanged(nameof(SwatchPalettesListView));
            }
        }

        public SwatchPalette SelectedSwatchPalette
        {
            get => _selectedSwatchPalette;
            set
            {
                if (_selectedSwatchPalette == value)
                {
                    return;
                }
                _selectedSwatchPalette = value;
                // Leaving search mode clears SearchString, so a newly selected palette never opens
                // filtered by the previous search text.
                StartSearch = false;
                // A null palette passes null, which leaves ViewSource without items and HasItems
                // false.
                SetItems(_selectedSwatchPalette?.Swatches);
                RaiseThisPropertyChanged(nameof(SelectedSwatchPalette));
                // IsLocked reads the selected palette, so its binding has to be refreshed whenever
                // the selection changes.
                RaisePropertyChanged(nameof(IsLocked));
            }
        }

        /// <summary>
        /// False when no palette is selected, and setting it then does nothing; a real change saves
        /// all palettes at once.
        /// </summary>
        public bool IsLocked
        {
            get => SelectedSwatchPalette != null && SelectedSwatchPalette.Locked;
            set
            {
                if (SelectedSwatchPalette == null || SelectedSwatchPalette.Locked == value)
                {
                    return;
                }
                SelectedSwatchPalette.Locked = value;
                RaiseThisPropertyChanged(nameof(IsLocked));

                SaveSwatchPalettes();
            }
        }

        #region Commands

        public ICommand LockCommand => _lockCommand ?? (_lockCommand = new RelayCommand(LockCommandHandler));

        /// <summary>
        /// The command parameter must be a boxed bool; the cast throws for any other value.
        /// </summary>
        private void LockCommandHandler(object obj)
        {
            var newState = (bool)obj;
            IsLocked = newState;
        }

        /// <summary>
        /// Writes the entire palette list through the data provider, not just the palette that
        /// changed.
        /// </summary>
        public void SaveSwatchPalettes()
        {
            _colorSwatchPaletteDataProvider.SaveSwatchPalettes(SwatchPalettesListView);
        }

        private void ReloadSwatchPalettes()
        {
            // Replaces the collection instance rather than its contents, and the setter raises
            // SwatchPalettesListView so bindings switch to the new collection.
            SwatchPalettesListView = new ObservableCollection<SwatchPalette>(_colorSwatchPaletteDataProvider.GetSwatchPalettes());
        }

        public ICommand LoadSwatchPaletteComboBoxCommand => _loadSwatchPaletteComboBoxCommand ?? 
                                                            (_loadSwatchPaletteComboBoxCommand = new RelayCommand(LoadSwatchPaletteComboBoxHandler));
        private void LoadSwatchPaletteComboBoxHandler(object parameter)
        {
            lock (locker)
            {

                // Parameters that are not a SwatchPalette are ignored.
                SwatchPalette palette = parameter as SwatchPalette;
                if (palette != null)
                {
                    SelectedSwatchPalette = palette;
                }
            }
        }

        public ICommand DeleteSwatchPaletteCommand => _deleteSwatchPaletteCommand ?? (_deleteSwatchPaletteCommand = new RelayCommand(DeleteSwatchPaletteHandler));

        private void DeleteSwatchPaletteHandler(object parameter)
        {
            lock (locker)
            {
                SwatchPalette palette = parameter as SwatchPalette;
                if (palette != null)
                {
                    // A locked palette is kept: the user gets an information notice and nothing is
                    // saved.
                    if (palette.Locked)
                    {
                        _notifications.Show(BasicControlsResource.CPS_Palette_Cannot_Be_Deleted, NotificationButtons.OK, NotificationTypes.GenericInformation);
                        return;
                    }

                    int deletedIndex = SwatchPalettesListView.IndexOf(palette);
                    if(deletedIndex >= 0)
                    {
                        SwatchPalettesListView.RemoveAt(deletedIndex);
                        SaveSwatchPalettes();
                        // Selects the palette that moved into the removed slot, or the last one
                        // when the removed palette was last. With palettes A, B, C, deleting C
                        // (index 2) leaves two items, so B is selected; deleting A selects B;
                        // deleting the only palette selects null.
                        SelectedSwatchPalette = SwatchPalettesListView.Count > deletedIndex
                            ? SwatchPalettesListView.ElementAt(deletedIndex)
                            : SwatchPalettesListView.LastOrDefault();
                    }
                }
            }
        }

        public ICommand DuplicateSwatchPaletteCommand => _duplicateSwatchPaletteCommand ?? (_duplicateSwatchPaletteCommand = new DelegateCommand(DuplicateSwatchPaletteHandler));

        private void DuplicateSwatchPaletteHandler()
        {
            if (SelectedSwatchPalette == null)
            {
                return;
            }

            // Adds the localized copy suffix unless the name already contains it, so duplicating a
            // copy does not stack suffixes; the result and the existing names go to CreateName.
            string prefix = !SelectedSwatchPalette.Name.Contains(" " + CommonResource.C_Copy) ? SelectedSwatchPalette.Name + " " + CommonResource.C_Copy : SelectedSwatchPalette.Name;
            string name = new ObjectNameManager().CreateName(prefix,
                SwatchPalettesListView.Select(p => p.Name).ToList(), false);

            // Clone returns object; if the result is not a SwatchPalette, nothing is added or
            // saved.
            if (SelectedSwatchPalette.Clone() is SwatchPalette duplicatedPalette)
            {
                duplicatedPalette.Name = name;
                SwatchPalettesListView.Add(duplicatedPalette);
                SaveSwatchPalettes();

                SelectedSwatchPalette = duplicatedPalette;

                // Kept so that a rename commit following this duplicate is not refused as a clash
                // with the duplicate's own name.
                duplicateName = duplicatedPalette.Name;
            }
        }

        public ICommand AddSwatchPaletteCommand => _addSwatchPaletteCommand ?? (_addSwatchPaletteCommand = new RelayCommand(AddSwatchPaletteHandler, CanAddSwatchPalette));
        
        private void AddSwatchPaletteHandler(object obj)
        {
            lock (locker)
            {
                // The add command reports it cannot execute until this palette has been added,
                // saved and selected.
                _canAdd = false;
                // The name comes from the command parameter and is null when that parameter is not
                // a string.
                SwatchPalette palette = new SwatchPalette(true)
                {
                    Name = obj as string,
                    Locked = false,
                };

                SwatchPalettesListView.Add(palette);
                SaveSwatchPalettes();
                SelectedSwatchPalette = palette;
                _canAdd = true;
            }
        }

        private bool CanAddSwatchPalette(object obj)
        {
            return _canAdd;
        }

        private bool IsItemSelected(object o)
        {
            return SelectedSwatchPalette != null;
        }

        public ICommand EditCompleteCommand => _editCompleteCommand ?? (_editCompleteCommand = new RelayCommand(EditCompleteHandler, IsItemSelected));

        private void EditCompleteHandler(object obj)
        {
            if (obj is string newName)
            {
                if (SelectedSwatchPalette != null)
                {
                    // A name already used by any palette is refused with a warning and nothing
                    // changes, unless it equals duplicateName.
                    if (duplicateName != newName && SwatchPalettesListView.Any(x => x.Name == newName))
                    {
                        _notifications.Show(string.Format(BasicControlsResource.CPS_DuplicatePaletteName, newName),
                            NotificationButtons.OK, NotificationTypes.GenericWarning);
                    }
                    else
                    {
                        SelectedSwatchPalette.Name = newName;
                        SaveSwatchPalettes();
                    }
                }

                // Cleared after every string commit, accepted or not, so the exemption covers only
                // the first commit after duplicating.
                duplicateName = string.Empty;
            }
        }
        
        #endregion

        /// <summary>
        /// Only shows the import dialog through the file dialog handler; this method adds nothing
        /// to the list, and adding goes through AddImportedPalette.
        /// </summary>
        public void ExecuteImportSwatchPalette()
        {
            _swatchPaletteFileDialogCommandHandler.ExecuteImportSwatchPalette();
        }

        /// <summary>
        /// Same steps as AddSwatchPaletteHandler for a palette built elsewhere: append it, save the
        /// whole list and select it, with the add command disabled in the meantime.
        /// </summary>
        public void AddImportedPalette(SwatchPalette importedPalette)
        {
            lock (locker)
            {
                _canAdd = false;
                SwatchPalettesListView.Add(importedPalette);
                SaveSwatchPalettes();
                SelectedSwatchPalette = importedPalette;
                _canAdd = true;
            }
        }

        public void ExecuteExportSwatchPalette()
        {
            // With no selection, the handler returns without showing a dialog.
            _swatchPaletteFileDialogCommandHandler.ExecuteExportSwatchPalette(SelectedSwatchPalette);
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the previous swatch collection to the new
        /// one so HasItems follows only the displayed palette, then builds a new
        /// CollectionViewSource whose view has no filter until RefreshFilter runs.
        /// </summary>
        public void SetItems(INotifyCollectionChanged items)
        {
            if (Items != null)
                Items.CollectionChanged -= ItemsCollectionChanged;

            Items = items;

            if (Items != null)
                Items.CollectionChanged += ItemsCollectionChanged;

            ViewSource = new CollectionViewSource { Source = Items };

            // Checks the unfiltered source collection; with no items given, the view is null and
            // the result is false.
            HasItems = ItemsSource?.SourceCollection?.OfType<object>().Any() ?? false;

            RaisePropertyChanged(nameof(ViewSource));
            RaisePropertyChanged(nameof(ItemsSource));
            RaisePropertyChanged(nameof(HasItems));
        }

        public CollectionViewSource ViewSource { get; private set; }

        public INotifyCollectionChanged Items { get; private set; }

        /// <summary>
        /// An Add can only make the list non-empty, so it sets HasItems without recounting; Remove
        /// and Reset recount the source; Replace and Move cannot change emptiness and are ignored.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_hasItems && e.Action == NotifyCollectionChangedAction.Add)
                HasItems = true;

            else if (e.Action == NotifyCollectionChangedAction.Remove ||
                     e.Action == NotifyCollectionChangedAction.Reset)
                HasItems = ItemsSource.SourceCollection.OfType<object>().Any();
        }

        /// <summary>
        /// Null when there is no view source or view.
        /// </summary>
        public ListCollectionView ItemsSource => (ListCollectionView)ViewSource?.View;

        public bool HasItems
        {
            get => _hasItems;
            private set
            {
                if (_hasItems == value)
                    return;

                _hasItems = value;
                RaiseThisPropertyChanged(nameof(HasItems));
            }
        }

        public bool StartSearch
        {
            get => _startSearch;
            set
            {
                if (_startSearch == value)
                {
                    return;
                }
                _startSearch = value;
                // Turning search off empties SearchString, which removes the search predicate and
                // refreshes the view.
                if (!_startSearch)
                {
                    SearchString = string.Empty;
                }
                RaiseThisPropertyChanged(nameof(StartSearch));
            }
        }

        public Predicate<object> SearchFilter
        {
            get => _searchFilter;
            set
            {
                _searchFilter = value;
                RaiseThisPropertyChanged(nameof(SearchFilter));

                UpdateFilter();
            }
        }

        public string SearchString
        {
            get => _searchString;
            set
            {
                // Unchanged text returns early without rebuilding the filter.
                if (string.Equals(_searchString, value, StringComparison.InvariantCulture))
                    return;

                _searchString = value;
                RaiseThisPropertyChanged(nameof(SearchString));

                // EmptySearchResults depends on the filtered count, so it is raised only after the
                // filter is refreshed.
                UpdateFilter();
                RaisePropertyChanged(nameof(EmptySearchResults));
                RaisePropertyChanged(nameof(ViewSource));
            }
        }

        private void UpdateFilter()
        {
            // The predicate is added at most once and removed when the search is empty, so an
            // empty search leaves the view unfiltered by name.
            if (!string.IsNullOrEmpty(SearchString))
            {
                if (!_internalFilter.Filters.Contains(SearchFilter))
                    _internalFilter.Filters.Add(SearchFilter);
            }
            else
            {
                _internalFilter.Filters.Remove(SearchFilter);
            }

            RefreshFilter();
        }

        /// <summary>
        /// True only for a non-empty search that leaves no visible swatches; an empty palette with
        /// no search text gives false.
        /// </summary>
        public bool EmptySearchResults => !string.IsNullOrEmpty(SearchString) && ItemsSource.Count == 0;

        private void RefreshFilter()
        {
            if (ItemsSource != null)
            {
                // Assigning Filter makes the view evaluate every item again, which a changed
                // SearchString needs even though the filter object itself is unchanged.
                ItemsSource.Filter = _internalFilter.FilterFunction;
            }
        }

        public bool SwatchSearchFilter(object obj)
        {
            // Items that are not swatches are hidden.
            if (!(obj is Swatch swatch))
                return false;

            // Case-insensitive substring match on the swatch name under the current UI culture:
            // the search text blu keeps a swatch named Dark Blue.
            return string.IsNullOrEmpty(SearchString) ||
                   System.Globalization.CultureInfo.CurrentUICulture.CompareInfo.IndexOf(
                       swatch.Name,
                       SearchString,
                       System.Globalization.CompareOptions.IgnoreCase) >= 0;
        }

        #endregion
    }
}
