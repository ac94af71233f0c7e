/*
 * Backs a WPF dialog for viewing and editing keyboard shortcut profiles held by a HotKeyManager.
 * The constructor copies the manager's profiles into an observable list, fills in display texts
 * and editability, and builds a filtered, grouped collection view over the selected profile's
 * commands. The selected profile itself lives in the manager, so every switch of profile rebuilds
 * that view. Profile commands (add, duplicate, import, delete, rename) keep the manager's user and
 * full lists in step with the dialog's list. Shortcut edits go through the view's edit
 * transactions, and OK re-registers key bindings on the main and floating windows before saving to
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AvalonDock;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.HotkeyDescriptionResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Converters;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.UI;
using Daldarix.UI.Commands;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Window = System.Windows.Window;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class HotKeyViewModel : BaseViewModel, IHotKeyViewModel
    {
        /// <summary>
        /// Display order of the category filter; GetCategory removes Animation and Physics from
        /// this shared static list for some licenses, so that removal lasts for every later
        /// instance in the process.
        /// </summary>
        private static readonly List<HotKeyCategoryEnum> category = new List<HotKeyCategoryEnum>
        {
            HotKeyCategoryEnum.All,
            HotKeyCategoryEnum.General,
            HotKeyCategoryEnum.Edit,
            HotKeyCategoryEnum.Mode,
            HotKeyCategoryEnum.Display,
            HotKeyCategoryEnum.Presentation,
            HotKeyCategoryEnum.Manipulation,
            HotKeyCategoryEnum.Selection,
            HotKeyCategoryEnum.Scenes,
            HotKeyCategoryEnum.AppearanceControls,
            HotKeyCategoryEnum.CameraControls,
            HotKeyCategoryEnum.Animation,
            HotKeyCategoryEnum.Physics
        };

        private static Daldarix.Common.Base.Diagnostics.ILog Log = LogManager.GetLogger();
        private readonly IUserSettings userSettings;
        private readonly IMainWindowController mainWindowController;
        private readonly HotKeyManager _hotkeyManager;
        private readonly INotifications notifications;
        private readonly IComposerProductSettings productSettings;
        private readonly IFileDialogManager _fileDialogManager;
        private ICommand _removeShortcutCommand;
        private HotKeyCommandData _selectedkey;
        private ICommand _editItemCommand;
        private ICommand _enableeditItemCommand;
        private RelayCommand _lockCommand;
        private string _filterString;
        private ObservableCollection<HotKeyProfile> _hotKeyProfilesList;
        private ICollectionView _hotKeyProfilesListView;
        private HotKeyCategoryEnum _selectedcategory;
        private ICommand _duplicateProfileCommand;
        private ICommand addHotKeyProfileCommand;
        /// <summary>
        /// Cleared while AddHotKeyProfileHandler runs, so CanAddHotKeyProfile reports false until
        /// the new profile is added and selected.
        /// </summary>
        private bool _canAdd = true;
        /// <summary>
        /// Name given to the most recent duplicate, so that committing that same name in
        /// EditCompleteHandler is not rejected as a clash with the profile itself.
        /// </summary>
        private string duplicateName = string.Empty;
        private ICommand _editCompleteCommand;
        private ICommand _loadHotKeyProfileComboBoxCommand;
        private ICommand _deleteProfileCommand;

        public HotKeyViewModel(IUserSettings userSettings, IMainWindowController mainWindowController, INotifications notifications,
            IComposerProductSettings productSettings, HotKeyManager hotKeyManager, IFileDialogManager fileDialogManager)
        {
            this.userSettings = userSettings;
            this.mainWindowController = mainWindowController;
            this.notifications = notifications;
            this.productSettings = productSettings;
            _hotkeyManager = hotKeyManager;
            _fileDialogManager = fileDialogManager;

            OKButtonCommand = new RelayCommand<Window>(HandleOkButtonCommand);
            CancelButtonCommand = new RelayCommand<Window>(HandleCancelButtonCommand);
            ImportButtonCommand = new RelayCommand<Window>(HandleImportButtonCommand);
            ExportButtonCommand = new RelayCommand<Window>(HandleExportButtonCommand);

            // The ObservableCollection constructor copies the manager's items into a new list, so
            // later adds and removes must also reach the manager's lists (see
            // AddSyncViewListAndManager). The property setter also fills in display texts and
            // editability.
            HotKeyProfilesList = new ObservableCollection<HotKeyProfile>(_hotkeyManager.AllHotkeyProfiles);
            // Subscribed after the initial fill, so only later additions auto-select the added
            // profile.
            HotKeyProfilesList.CollectionChanged += OnHotKeyProfilesListViewChanged;
            // Dereferences SelectedHotKeyProfile, so the manager must already have a selected
            // profile when the dialog is created.
            UpdateHotKeyCollectionView();
        }

        public ICommand RemoveShortcutCommand
        {
            get
            {
                return _removeShortcutCommand ?? (_removeShortcutCommand = new RelayCommand(param => { RemoveShortcut(param); }));
            }
        }

        private void RemoveShortcut(object obj)
        {
            // Edits go through IEditableCollectionView so the committed change makes the view
            // re-check filtering and grouping for that item. An empty string, not null, marks "no
            // shortcut".
            IEditableCollectionView view = (IEditableCollectionView) _hotKeyProfilesListView;

            view.EditItem(SelectedKey);
            SelectedKey.Keys = "";
            view.CommitEdit();
        }

        public bool LockButtonStatus
        {
            get
            {
                // Stock profiles can never be unlocked from the dialog; a profile the user created
                // or imported can.
                return SelectedHotKeyProfile != null && !_hotkeyManager.StockHotkeyProfileList.Contains(SelectedHotKeyProfile);
            }
        }

        /// <summary>
        /// Works out IsEditable, stored as the strings "true"/"false", for every command in the
        /// profile. A locked profile makes all commands non-editable. Otherwise a command is
        /// editable only if its identifier has no underscore, a routed command with that name is
        /// registered, and that command is not owned by ApplicationCommands or CameraCommands.
        /// </summary>
        public void UpdateEditableForKeys(HotKeyProfile hotkeyprofile)
        {
            foreach (var hotkeyCommandItem in hotkeyprofile.HotKeyCommandDataCollection)
            {
                // bool.ToString() yields exactly "True" or "False", so one of the two cases always
                // runs.
                switch (hotkeyprofile.Locked.ToString())
                {
                    case "True":
                        hotkeyCommandItem.IsEditable = "false";
                        break;
                    case "False":
                        // Identifiers containing an underscore are never editable, whatever the
                        // registry holds.
                        if (!hotkeyCommandItem.CommandIdentifier.ContainsInvariantIgnoreCase("_"))
                        {
                            // A command name with no registered binding is not editable. The
                            // cast to RoutedCommand also throws if a registered command is not a
                            // RoutedCommand.
                            RoutedUICommand routedCommand =
                                _hotkeyManager.GetCommandBindingRegistry().FirstOrDefault(x => ((RoutedCommand) x.CommandBinding.Command).Name.Equals(hotkeyCommandItem.CommandIdentifier))?.CommandBinding.Command as
                                    RoutedUICommand;

                            if (routedCommand != null && (routedCommand.OwnerType != typeof(ApplicationCommands) && routedCommand.OwnerType != typeof(CameraCommands)))
                            {
                                hotkeyCommandItem.IsEditable = "true";
                            }
                            else
                            {
                                hotkeyCommandItem.IsEditable = "false";
                            }
                        }
                        else
                        {
                            hotkeyCommandItem.IsEditable = "false";
                        }

                        break;
                }
            }
        }

        public RelayCommand<Window> OKButtonCommand { get; set; }

        public void HandleOkButtonCommand(Window window)
        {
            // The registry is emptied before bindings are initialized again for each window, so
            // bindings from the edited profile replace those built earlier.
            _hotkeyManager.GetCommandBindingRegistry().Clear();
            _hotkeyManager.InitializeKeyBindings(mainWindowController.Window);
            // Document and timeline panels can be undocked into their own floating windows, which
            // need the bindings as well as the main window.
            if (mainWindowController.Window.DocumentPanel.Parent is FloatingDockablePane fd)
            {
                _hotkeyManager.InitializeKeyBindings(fd.FloatingWindow);
            }
            if (mainWindowController.Window.TimelinePanel.Parent is FloatingDockablePane fd2)
            {
                _hotkeyManager.InitializeKeyBindings(fd2.FloatingWindow);
            }

            _hotkeyManager.SaveHotKeyProfilesToDisk();
            // Stores the profile by name, so the selection can be restored by name in a later
            // session.
            userSettings.SelectedHotKeyProfile = SelectedHotKeyProfile.Name;
            userSettings.Save();

            window?.Close();
        }

        public bool CanExecuteOkButtonCommand(object obj)
        {
            return true;
        }

        public RelayCommand<Window> CancelButtonCommand { get; set; }

        public void HandleCancelButtonCommand(Window window)
        {
            window?.Close();
        }

        public bool CanExecuteCancelButtonCommand(object obj)
        {
            return true;
        }

        public HotKeyCommandData SelectedKey
        {
            get { return _selectedkey; }
            set
            {
                if (_selectedkey == value)
                {
                    return;
                }

                _selectedkey = value;
                RaiseThisPropertyChanged(nameof(SelectedKey));
            }
        }

        public ICommand EditItemCommand
        {
            get
            {
                return _editItemCommand ?? (_editItemCommand = new RelayCommand<string>(Execute, CanExecuteEditItemCommand));
            }
        }

        private void Execute(string param)
        {
        }

        /// <summary>
        /// Runs the whole assignment of the gesture string param to SelectedKey. It scans the
        /// selected profile for another command that already uses param. If none uses it, the key
        /// is assigned and true is returned. A match on the same command (same LocalizedText)
        /// returns false. Otherwise, the other command must be editable, and the user must confirm
        /// moving the shortcut.
        /// </summary>
        private bool CanExecuteEditItemCommand(string param)
        {
            IEditableCollectionView view = (IEditableCollectionView) _hotKeyProfilesListView;
            foreach (var originalHotKeyCommandData in SelectedHotKeyProfile.HotKeyCommandDataCollection)
            {
                if (originalHotKeyCommandData.Keys != null && originalHotKeyCommandData.Keys.Equals(param))
                {
                    // The comparison uses display text rather than object identity, so two
                    // distinct commands that share a localized text count as the same command
                    // here.
                    if (originalHotKeyCommandData.LocalizedText == SelectedKey.LocalizedText)
                    {
                        return false;
                    }

                    if (!originalHotKeyCommandData.CommandIdentifier.ContainsInvariantIgnoreCase("_"))
                    {
                        RoutedUICommand routedCommand =
                            _hotkeyManager.GetCommandBindingRegistry().FirstOrDefault(x => ((RoutedCommand) x.CommandBinding.Command).Name.Equals(originalHotKeyCommandData.CommandIdentifier))?.CommandBinding.Command as
                                RoutedUICommand;

                        // Unlike UpdateEditableForKeys, camera-owned commands are not named here.
                        // They are still refused through IsEditable, which UpdateEditableForKeys
                        // set to "false" for them.
                        if (routedCommand == null || routedCommand.OwnerType == typeof(ApplicationCommands) || originalHotKeyCommandData.IsEditable == "false")
                        {
                            notifications.Show(HotkeyDescriptionResource.Key_Combination_Cannot_Be_Used, NotificationButtons.OK,
                                NotificationTypes.GenericWarning);
                            return false;
                        }
                        
                        KeyGestureConverters keyGestureConverters = new KeyGestureConverters();
                        // The gesture text is localized and rejoined with "+", and the message
                        // names both the command losing the shortcut and the one receiving it.
                        var warning = notifications.Show(string.Format(HotkeyDescriptionResource.Key_combination_Replace,
                                string.Join("+", keyGestureConverters.GetLocalizedKeyGestureText(null, CultureInfo.DefaultThreadCurrentUICulture, param)),
                                originalHotKeyCommandData.LocalizedText, SelectedKey.LocalizedText), NotificationButtons.OKCancel,
                            NotificationTypes.GenericWarning);

                        // On OK the shortcut moves: the selected command gets param and the
                        // previous owner is cleared to "", so one gesture stays with a single
                        // command. The first conflict found ends the method.
                        if (warning == NotificationResult.OK)
                        {
                            SelectedKey.Keys = param;
                            view.EditItem(originalHotKeyCommandData);
                            originalHotKeyCommandData.Keys = "";
                            view.CommitEdit();
                            return true;
                        }

                        if (warning == NotificationResult.Cancel)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        notifications.Show(HotkeyDescriptionResource.Key_Combination_Cannot_Be_Used, NotificationButtons.OK, NotificationTypes.GenericWarning);
                        return false;
                    }
                }
            }

            // No other command uses param. This is reached only when no conflicting entry returned
            // early.
            SelectedKey.Keys = param;
            view.EditItem(SelectedKey);
            view.CommitEdit();
            return true;
        }

        public ICommand EnableEditItemCommand
        {
            get
            {
                return _enableeditItemCommand ?? (_enableeditItemCommand = new RelayCommand(ExecuteEnableEditItemCommand));
            }
        }

        /// <summary>
        /// Locked profiles cannot be edited in place; on OK the user gets an unlocked copy of the
        /// profile, and that copy is selected.
        /// </summary>
        private void ExecuteEnableEditItemCommand(object obj)
        {
            if (SelectedHotKeyProfile.Locked)
            {
                var warning = notifications.Show(HotkeyDescriptionResource.Profile_Not_Editable, NotificationButtons.OKCancel, NotificationTypes.GenericWarning);
                if (warning == NotificationResult.OK)
                {
                    DuplicateProfileHandler();
                }
            }
        }

        public RelayCommand<Window> ImportButtonCommand { get; set; }

        public void HandleImportButtonCommand(Window window)
        {
            // Cancelling the dialog, an empty file name or a null import result each leave the
            // profile lists untouched.
            if (_fileDialogManager.OpenHotKeyFileDialog.ShowDialog(_fileDialogManager.Win32Window) != DialogResult.OK)
            {
                return;
            }

            var selected = _fileDialogManager.OpenHotKeyFileDialog.FileName;
            if (string.IsNullOrEmpty(selected))
            {
                return;
            }

            var importedProfiles = _hotkeyManager.ImportHotkeyFile(selected);
            if (importedProfiles == null)
            {
                return;
            }

            foreach (var profile in importedProfiles)
            {
                // Each add reaches the dialog list last, whose CollectionChanged handler selects
                // it, so after a multi-profile import the last imported profile is selected.
                AddSyncViewListAndManager(profile);
            }

            // Runs over every profile, not only the imported ones, so display texts and
            // editability are recomputed for the whole list.
            AddLocalizationTextToHotKeyProfiles(HotKeyProfilesList);
        }

        public RelayCommand<Window> ExportButtonCommand { get; set; }

        public void HandleExportButtonCommand(Window window)
        {
            // Cuts a remembered full path down to its file name before the dialog opens, so only
            // the name is prefilled.
            if (!string.IsNullOrWhiteSpace(_fileDialogManager.SaveHotKeyFileDialog.FileName))
            {
                _fileDialogManager.SaveHotKeyFileDialog.FileName = Path.GetFileName(_fileDialogManager.SaveHotKeyFileDialog.FileName);
            }

            if (_fileDialogManager.SaveHotKeyFileDialog.ShowDialog(_fileDialogManager.Win32Window) != DialogResult.OK)
            {
                return;
            }

            // What gets exported is decided by the manager, which holds the selected profile.
            _hotkeyManager.ExportSelectedProfileToDisk(_fileDialogManager.SaveHotKeyFileDialog.FileName);
        }

        public bool IsLocked
        {
            get
            {
                // Stock profiles count as locked even when their Locked flag is false.
                return SelectedHotKeyProfile != null && (SelectedHotKeyProfile.Locked || _hotkeyManager.StockHotkeyProfileList.Contains(SelectedHotKeyProfile));
            }
            set
            {
                // Writes the flag, then recomputes editability and rebuilds the view so the new
                // lock state shows in the grid.
                if (SelectedHotKeyProfile != null)
                {
                    SelectedHotKeyProfile.Locked = value;
                }

                UpdateEditableForKeys(SelectedHotKeyProfile);
                UpdateHotKeyCollectionView();
                RaiseThisPropertyChanged(nameof(IsLocked));
            }
        }

        public ICommand LockCommand
        {
            get
            {
                return _lockCommand ?? (_lockCommand = new RelayCommand(LockCommandHandler));
            }
        }

        private void LockCommandHandler(object obj)
        {
            // Unboxing requires a boxed bool; a null or other parameter throws here.
            bool b = (bool) obj;
            IsLocked = b;
        }

        /// <summary>
        /// Filter for the command view. With no filter text, only the category decides (All shows
        /// everything). With text and category All, an item is hidden when Keys is non-null and
        /// neither LocalizedText nor Keys contains the text; items with null Keys stay visible.
        /// With text and a specific category, a match on the keys still needs the category.
        /// Example: text "ctrl", category Edit, item "Copy"/"Ctrl+C"/Edit: the text does not
        /// contain "ctrl", the keys do, and the category matches, so the item is shown.
        /// </summary>
        private bool ShowHotKeyCommandMappingAtom(object item)
        {
            HotKeyCommandData hotKeyCommandData = item as HotKeyCommandData;
            if (hotKeyCommandData == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(_filterString))
            {
                if (_selectedcategory.Equals(HotKeyCategoryEnum.All))
                {
                    return true;
                }

                return hotKeyCommandData.Category.Equals(_selectedcategory);
            }
            else
            {
                if (_selectedcategory.Equals(HotKeyCategoryEnum.All))
                {
                    if (_filterString != null && hotKeyCommandData.Keys != null && (!hotKeyCommandData.LocalizedText.ContainsInvariantIgnoreCase(_filterString) &&
                                                                                    !hotKeyCommandData.Keys.ContainsInvariantIgnoreCase(_filterString)))
                    {
                        return false;
                    }

                    return true;
                }
                else if (_filterString != null && hotKeyCommandData.Keys != null && !hotKeyCommandData.LocalizedText.ContainsInvariantIgnoreCase(_filterString))
                {
                    if (hotKeyCommandData.Keys.ContainsInvariantIgnoreCase(_filterString))
                    {
                        return hotKeyCommandData.Category.Equals(_selectedcategory);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Reached with a specific category when the filter text is null, LocalizedText
            // contains it, or Keys is null; the category alone then decides.
            return hotKeyCommandData.Category.Equals(_selectedcategory);
        }

        public string FilterString
        {
            get { return _filterString; }
            set
            {
                _filterString = value;
                RaiseThisPropertyChanged(nameof(FilterString));
                // The filter reads _filterString directly, so a refresh is needed for the view to
                // apply the new text.
                _hotKeyProfilesListView.Refresh();
            }
        }

        /// <summary>
        /// Display text comes from the resource entry keyed by the command identifier in the
        /// current UI culture. If that is empty, it falls back to the Text of the registered routed
        /// command with that name. First throws when no such command is registered, and the cast
        /// throws for a non-UI command. Either failure is logged per item, so the remaining items
        /// are still processed. Editability is then recomputed for each profile.
        /// </summary>
        private void AddLocalizationTextToHotKeyProfiles(IEnumerable<HotKeyProfile> hotKeyProfiles)
        {
            foreach (var profile in hotKeyProfiles)
            {
                foreach (var hotKeyCommandItem in profile.HotKeyCommandDataCollection)
                {
                    try
                    {
                        hotKeyCommandItem.LocalizedText = HotkeyDescriptionResource.ResourceManager.GetString(hotKeyCommandItem.CommandIdentifier, CultureInfo.CurrentUICulture);
                        if (string.IsNullOrEmpty(hotKeyCommandItem.LocalizedText))
                        {
                            var binding = _hotkeyManager.GetCommandBindingRegistry()
                                .First(element => ((RoutedUICommand) element.CommandBinding.Command).Name.Equals(hotKeyCommandItem.CommandIdentifier));
                            hotKeyCommandItem.LocalizedText = ((RoutedUICommand) binding.CommandBinding.Command).Text;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Hotkey CommandIdentifier localization failed: " + ex.Message);
                    }
                }

                UpdateEditableForKeys(profile);
            }
        }

        public ObservableCollection<HotKeyProfile> HotKeyProfilesList
        {
            get { return _hotKeyProfilesList; }
            set
            {
                // Assigning a list fills in texts and editability but raises no change
                // notification.
                _hotKeyProfilesList = value;

                AddLocalizationTextToHotKeyProfiles(_hotKeyProfilesList);
            }
        }

        public string NewProfileName
        {
            get
            {
                // Builds a name from the keyboard shortcuts resource string that ObjectNameManager
                // makes distinct from the current profile names.
                ObjectNameManager nameMgr = new ObjectNameManager();
                IEnumerable<string> profileNames = HotKeyProfilesList.Select(r => r.Name);
                return nameMgr.CreateName(MainResource.M_KeyBoard_Shortcuts, profileNames.ToList(), false);
            }
        }

        private void OnHotKeyProfilesListViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // ObservableCollection.Add appends, so the last item is the one just added; selecting
            // it rebuilds the command view for it.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                SelectedHotKeyProfile = HotKeyProfilesList.Last();
            }
        }


        public ICollectionView HotKeyProfilesListView
        {
            get { return _hotKeyProfilesListView; }
        }

        /// <summary>
        /// GetDefaultView hands back the same view object each time for the same collection. Group
        /// descriptions are therefore cleared before adding, so repeat calls do not stack groups.
        /// DeferRefresh makes the filter and grouping changes cost a single refresh when the using
        /// block ends. The field is replaced, so bindings are notified of HotKeyProfilesListView.
        /// </summary>
        private void UpdateHotKeyCollectionView()
        {
            _hotKeyProfilesListView = CollectionViewSource.GetDefaultView(SelectedHotKeyProfile.HotKeyCommandDataCollection);

            using (_hotKeyProfilesListView.DeferRefresh())
            {
                _hotKeyProfilesListView.Filter = ShowHotKeyCommandMappingAtom;
                _hotKeyProfilesListView.GroupDescriptions.Clear();
                _hotKeyProfilesListView.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            }

            RaisePropertyChanged(nameof(HotKeyProfilesListView));
        }

        public HotKeyProfile SelectedHotKeyProfile
        {
            // The selection is stored in the manager, not here, so other code reading the manager
            // sees the same profile.
            get { return _hotkeyManager.SelectedHotKeyProfile; }
            set
            {
                // Null is ignored, keeping the previous selection. Setting IsLocked already
                // rebuilds the view, and it is rebuilt again after it.
                if (value != null)
                {
                    _hotkeyManager.SelectedHotKeyProfile = value;
                    IsLocked = value.Locked;

                    UpdateHotKeyCollectionView();

                    RaiseThisPropertyChanged(nameof(SelectedHotKeyProfile));
                    RaisePropertyChanged(nameof(LockButtonStatus));
                }
            }
        }

        public ObservableCollection<HotKeyCategoryEnum> Category
        {
            get { return GetCategory(); }
        }

        private ObservableCollection<HotKeyCategoryEnum> GetCategory()
        {
            // List.Remove returns false when the item is absent, so repeated calls are harmless;
            // the returned collection is a fresh copy each time.
            if (productSettings.License.LicenseFlavor != LicenseFlavor.VizProfessional)
            {
                category.Remove(HotKeyCategoryEnum.Animation);
                category.Remove(HotKeyCategoryEnum.Physics);
            }

            return new ObservableCollection<HotKeyCategoryEnum>(category);
        }

        public HotKeyCategoryEnum SelectedCategory
        {
            get { return _selectedcategory; }
            set
            {
                if (_selectedcategory == value)
                {
                    return;
                }

                _selectedcategory = value;
                _hotKeyProfilesListView.Refresh();
                RaiseThisPropertyChanged(nameof(SelectedCategory));
            }
        }

        public ICommand DuplicateProfileCommand
        {
            get
            {
                return _duplicateProfileCommand ?? (_duplicateProfileCommand = new DelegateCommand(DuplicateProfileHandler));
            }
        }

        private void DuplicateProfileHandler()
        {
            string profileName;
            // Adds the localized copy suffix only once. For example "Default" becomes "Default
            // Copy", while "Default Copy" keeps its name and relies on ObjectNameManager to make
            // it distinct from the existing names.
            if (!SelectedHotKeyProfile.Name.Contains(" " + CommonResource.C_Copy))
            {
                profileName = SelectedHotKeyProfile.Name + " " + CommonResource.C_Copy;
            }
            else
            {
                profileName = SelectedHotKeyProfile.Name;
            }

            ObjectNameManager nameMgr = new ObjectNameManager();
            var profileList = HotKeyProfilesList.Select(p => p.Name).ToList();
            profileName = nameMgr.CreateName(profileName, profileList, false);

            var profile = new HotKeyProfile
            {
                Name = profileName,
                Locked = false,
                CreationDate = DateTime.Now,
                HotKeyCommandDataCollection = SelectedHotKeyProfile.HotKeyCommandDataCollection.ConvertAll(commandData =>
                    new HotKeyCommandData
                    {
                        Category = commandData.Category,
                        CommandIdentifier = commandData.CommandIdentifier,
                        Keys = commandData.Keys,
                        IsEditable = commandData.IsEditable,
                        LocalizedText = commandData.LocalizedText
                    })
            };

            // Adding already selects the new profile through the CollectionChanged handler; the
            // explicit assignment selects it again.
            AddSyncViewListAndManager(profile);
            SelectedHotKeyProfile = profile;

            if (SelectedHotKeyProfile != null)
            {
                HotKeyProfilesListView.Refresh();
            }

            // Remembered so the rename commit that follows can keep this generated name without a
            // duplicate-name warning.
            duplicateName = profile.Name;
        }

        public ICommand AddHotKeyProfileCommand
        {
            get
            {
                return addHotKeyProfileCommand ?? (addHotKeyProfileCommand = new RelayCommand(AddHotKeyProfileHandler, CanAddHotKeyProfile));
            }
        }

        private bool CanAddHotKeyProfile(object obj)
        {
            return _canAdd;
        }

        private void AddHotKeyProfileHandler(object obj)
        {
            _canAdd = false;
            // The name comes from the command parameter and is null when that is not a string.
            // Commands and current keys are copied from the selected profile.
            HotKeyProfile newHotKeyProfile = new HotKeyProfile
            {
                Name = obj as string,
                Locked = false,
                CreationDate = DateTime.Now,
                HotKeyCommandDataCollection = SelectedHotKeyProfile.HotKeyCommandDataCollection.ConvertAll(profile =>
                    new HotKeyCommandData()
                    {
                        Category = profile.Category,
                        CommandIdentifier = profile.CommandIdentifier,
                        Keys = profile.Keys,
                        IsEditable = profile.IsEditable,
                        LocalizedText = profile.LocalizedText
                    })
            };

            AddSyncViewListAndManager(newHotKeyProfile);
            // Recomputes texts and editability for all profiles; the copied IsEditable values are
            // recalculated for the new, unlocked profile.
            AddLocalizationTextToHotKeyProfiles(HotKeyProfilesList);
            SelectedHotKeyProfile = newHotKeyProfile;
            _canAdd = true;
        }

        private bool IsItemSelected(object o)
        {
            return SelectedHotKeyProfile != null;
        }

        public ICommand EditCompleteCommand
        {
            get
            {
                return _editCompleteCommand ?? (_editCompleteCommand = new RelayCommand(EditCompleteHandler, IsItemSelected));
            }
        }

        private void EditCompleteHandler(object obj)
        {
            // Renames the selected profile if no other listed profile uses the name. The
            // name-clash check also matches the profile itself, so only the name stored in
            // duplicateName escapes it. duplicateName is cleared after every string commit.
            if (obj is string newName)
            {
                if (SelectedHotKeyProfile != null)
                {
                    if (duplicateName != newName && HotKeyProfilesList.Any(x => x.Name == newName))
                    {
                        notifications.Show(string.Format(RenderingOptionsResource.RO_DuplicateProfileName, newName), NotificationButtons.OK, NotificationTypes.GenericWarning);
                    }
                    else
                    {
                        _hotkeyManager.SelectedHotKeyProfile.Name = newName;
                    }
                }

                duplicateName = string.Empty;
            }
        }

        public ICommand LoadHotKeyProfileComboBoxCommand
        {
            get
            {
                return _loadHotKeyProfileComboBoxCommand ?? (_loadHotKeyProfileComboBoxCommand = new RelayCommand(LoadHotKeyProfileComboBoxHandler));
            }
        }

        private void LoadHotKeyProfileComboBoxHandler(object parameter)
        {
            HotKeyProfile profile = parameter as HotKeyProfile;
            if (profile != null)
            {
                // Sets the manager's selection directly, bypassing the SelectedHotKeyProfile
                // setter. IsLocked is therefore not synced and no SelectedHotKeyProfile change is
                // raised; only the view is refreshed and rebuilt.
                _hotkeyManager.SelectedHotKeyProfile = profile;
                _hotKeyProfilesListView.Refresh();
                UpdateHotKeyCollectionView();
            }
        }

        public ICommand DeleteProfileCommand
        {
            get { return _deleteProfileCommand ?? (_deleteProfileCommand = new RelayCommand(DeleteProfileHandler)); }
        }

        private void DeleteProfileHandler(object parameter)
        {
            HotKeyProfile profile = parameter as HotKeyProfile;
            if (profile != null)
            {
                // The two built-in profiles are recognized by their localized names and cannot be
                // deleted.
                if (profile.Name == HotkeyDescriptionResource.HotKey_Default_Profile ||
                    profile.Name == HotkeyDescriptionResource.HotKey_Classic_Profile)
                {
                    notifications.Show(HotkeyDescriptionResource.Profile_Cannot_Be_Deleted, NotificationButtons.OK, NotificationTypes.GenericInformation);
                    return;
                }


                var result = notifications.Show(HotkeyDescriptionResource.Prompt_Before_Deletion, NotificationButtons.OKCancel, NotificationTypes.GenericQuestion);
                if (result == NotificationResult.OK)
                {
                    RemoveSyncViewListAndManager(profile);
                    // Selects the first remaining profile; if the list is empty the setter ignores
                    // null and the manager's selection is unchanged.
                    SelectedHotKeyProfile = HotKeyProfilesList.FirstOrDefault();
                    UpdateHotKeyCollectionView();
                }
            }
        }

        /// <summary>
        /// The dialog list is updated last, so by the time its CollectionChanged handler selects
        /// the profile, both manager lists already contain it.
        /// </summary>
        private void AddSyncViewListAndManager(HotKeyProfile profile)
        {
            _hotkeyManager.UserHotkeyProfileList.Add(profile);
            _hotkeyManager.AllHotkeyProfiles.Add(profile);
            HotKeyProfilesList.Add(profile);
        }

        /// <summary>
        /// Removes the profile from the dialog list and both manager lists; Remove returns false
        /// where the profile is absent.
        /// </summary>
        private void RemoveSyncViewListAndManager(HotKeyProfile profile)
        {
            HotKeyProfilesList.Remove(profile);
            _hotkeyManager.UserHotkeyProfileList.Remove(profile);
            _hotkeyManager.AllHotkeyProfiles.Remove(profile);
        }
    }
}
