/*
 * Loads stock and user hotkey profiles for the current license flavor, tracks the selected
 * profile, and applies it to a WPF element by rebinding that element's routed commands to new key
 * gestures. The constructor builds the combined list, stock profiles first and user profiles after
 * them, then picks the selection from the user setting. InitializeKeyBindings walks the element's
 * command bindings and records each matched command and its key text in a static registry shared
 * by every instance. That registry later supplies context-menu gesture text and the key-up stop
 * bindings for driving commands. The save, export and import paths log failures and report them
 * through notifications instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project;
using Daldarix.Common.Project.Versioning;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Converters;
using Daldarix.UI.Commands;
using Daldarix.LocalizationResources.HotkeyDescriptionResources;
using Daldarix.LocalizationResources.HotkeyKeyCommandResources;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public class HotKeyManager
    {
        private readonly IHotKeyListProvider _hotKeyListProvider;
        private readonly INotifications _notifications;
        private readonly IComposerProductSettings _productSettings;
        private readonly IUserSettings _userSettings;
        private static readonly ILog Log = LogManager.GetLogger();
        /// <summary>
        /// Null only when no profiles exist at all; InitializeKeyBindings then does nothing.
        /// </summary>
        private HotKeyProfile _selectedHotKeyProfile;
        /// <summary>
        /// Never null after construction: it is either the loaded set's own list or a new empty
        /// list.
        /// </summary>
        private List<HotKeyProfile> _userHotkeyProfileList;
        private List<HotKeyProfile> _stockHotkeyProfileList;
        /// <summary>
        /// A separate list holding stock profiles, then user profiles; later changes to
        /// UserHotkeyProfileList do not show up here.
        /// </summary>
        private List<HotKeyProfile> _allHotkeyProfiles;
        private HotKeyProfileLicenseSet _stocktHotkeyProfileLicenseSet;
        private HotKeyProfileLicenseSet _userHotkeyProfileLicenseSet;
        /// <summary>
        /// Static, so entries added by one instance or one InitializeKeyBindings call stay visible
        /// to every later call and instance.
        /// </summary>
        private static CommandBindingRegistry commandBindingRegistry = new CommandBindingRegistry();
        /// <summary>
        /// Turns descriptor text such as "Ctrl+V" into a KeyBinding, or into localized key names
        /// for menu text.
        /// </summary>
        private static KeyGestureConverters typeconverter = new KeyGestureConverters();

        public HotKeyManager(IHotKeyListProvider hotKeyListProvider, INotifications notifications,
            IComposerProductSettings productSettings, IUserSettings userSettings)
        {
            _hotKeyListProvider = hotKeyListProvider;
            // Without a license, no stock profiles are loaded, and the user set is skipped too, so
            // both lists end up empty.
            if (productSettings.License != null)
            {
                _stocktHotkeyProfileLicenseSet =
                    _hotKeyListProvider.LoadStockHotKeyProfileLicenseSet(productSettings.License.LicenseFlavor);
                _stockHotkeyProfileList = _stocktHotkeyProfileLicenseSet.HotKeyProfiles;
            }
            else
            {
                _stockHotkeyProfileList = new List<HotKeyProfile>();
            }

            // A copy, so AddRange below does not also grow the stock list.
            _allHotkeyProfiles = new List<HotKeyProfile>(_stockHotkeyProfileList);


            try
            {
                if (productSettings.License != null)
                {
                    _userHotkeyProfileLicenseSet =
                        _hotKeyListProvider.LoadUserHotKeyProfileLicenseSet(productSettings.License.LicenseFlavor);
                }
            }
            catch (Exception e)
            {
                // On a load failure this empty set, stamped with the current flavor and version,
                // gives SaveHotKeyProfilesToDisk an object to fill; its HotKeyProfiles stays
                // unset, so the user list falls back to empty.
                _userHotkeyProfileLicenseSet = new HotKeyProfileLicenseSet()
                {
                    LicenseFlavor = productSettings.License.LicenseFlavor.ToString(),
                    Version = HotKeyVersioningManager.CurrentVersion.ToString(NumberFormatInfo.InvariantInfo)
                };
                Log.Error("Error loading user shortcut profile: " + e.Message);
                notifications.Show(
                     "Your custom Keyboard Shortcuts are invalid. Please create a new profile.", 
                    NotificationButtons.OK, NotificationTypes.GenericError);
            }

            // The null-conditional covers both a set that was never loaded (no license) and a set
            // without a profile list.
            if (_userHotkeyProfileLicenseSet?.HotKeyProfiles != null)
            {
                _userHotkeyProfileList = _userHotkeyProfileLicenseSet.HotKeyProfiles;
                _allHotkeyProfiles.AddRange(_userHotkeyProfileList);
            }
            else
            {
                _userHotkeyProfileList = new List<HotKeyProfile>();
            }

            _notifications = notifications;
            _productSettings = productSettings;
            _userSettings = userSettings;
            if (_allHotkeyProfiles.Any())
            {
                // Prefers the profile whose Name matches the stored setting, otherwise the first
                // in the list, which is a stock profile whenever any exist. For example, a stored
                // "Custom" with no matching profile selects the first stock profile.
                _selectedHotKeyProfile = _allHotkeyProfiles?.FirstOrDefault(profile => profile.Name.Equals(userSettings.SelectedHotKeyProfile))
                                         ?? _allHotkeyProfiles?.First();
            }
        }

        public List<HotKeyProfile> UserHotkeyProfileList => _userHotkeyProfileList;

        public List<HotKeyProfile> StockHotkeyProfileList => _stockHotkeyProfileList;

        /// <summary>
        /// Writes the user list back into the user set and restamps the flavor and current version
        /// before saving; it relies on both the license and the user set being present.
        /// </summary>
        public void SaveHotKeyProfilesToDisk()
        {
            _userHotkeyProfileLicenseSet.HotKeyProfiles = _userHotkeyProfileList;
            _userHotkeyProfileLicenseSet.LicenseFlavor = _productSettings.License.LicenseFlavor.ToString();
            _userHotkeyProfileLicenseSet.Version = HotKeyVersioningManager.CurrentVersion.ToString(NumberFormatInfo.InvariantInfo);
            SaveHotKeyProfilesToDisk(_userHotkeyProfileLicenseSet);
        }

        public List<HotKeyProfile> AllHotkeyProfiles => _allHotkeyProfiles;

        /// <summary>
        /// Failures are logged and shown as a saving error; nothing is rethrown to the caller.
        /// </summary>
        public void SaveHotKeyProfilesToDisk(HotKeyProfileLicenseSet set)
        {
            try
            {
                _hotKeyListProvider.SaveHotkeyProfileLicenseSet(set);
            }
            catch (Exception e)
            {
                _notifications.ShowException(ExceptionNotificationTypes.Saving, null);
                Log.Error("Error exporting user - ShotcutProfile: " + e.Message);
            }
        }

        /// <summary>
        /// Only the selected profile is exported, wrapped in a new set with the current flavor and
        /// version. A name without the hotkey extension gets an information notice and nothing is
        /// written.
        /// </summary>
        public void ExportSelectedProfileToDisk(string fileName)
        {
            if (DaldarixFileOperations.ContainsDaldarixHotKeyFileExtension(fileName))
            {
                try
                {
                    HotKeyProfileLicenseSet _exportSet = new HotKeyProfileLicenseSet();

                    _exportSet.LicenseFlavor = _productSettings.License.LicenseFlavor.ToString();
                    _exportSet.HotKeyProfiles = new List<HotKeyProfile>() { _selectedHotKeyProfile };
                    _exportSet.Version = HotKeyVersioningManager.CurrentVersion.ToString(NumberFormatInfo.InvariantInfo);

                    _hotKeyListProvider.ExportHotkeyFile(fileName, _exportSet);
                }
                catch (Exception e)
                {
                    _notifications.ShowException(ExceptionNotificationTypes.Export, null);
                    Log.Error("Error exporting ShotcutProfile: " + fileName + " - " + e);
                }
            }
            else
            {
                _notifications.Show(HotkeyDescriptionResource.File_Type_Not_Supported, NotificationButtons.OK, NotificationTypes.GenericInformation);

            }

        }

        /// <summary>
        /// Returns the imported profiles without adding them to any list here. Returns null, after
        /// notifying the user, on a wrong extension or any exception.
        /// </summary>
        public List<HotKeyProfile> ImportHotkeyFile(String filePath)
        {
            try
            {
                if (DaldarixFileOperations.ContainsDaldarixHotKeyFileExtension(filePath))
                {


                    return _hotKeyListProvider
                        .ImportUserHotKeyProfileLicenseSet(_productSettings.License.LicenseFlavor, filePath)
                        .HotKeyProfiles;
                }
                else
                {
                    _notifications.Show(HotkeyDescriptionResource.File_Type_Not_Supported, NotificationButtons.OK, NotificationTypes.GenericInformation);
                }
            }
            catch (Exception e)
            {
                _notifications.ShowException(ExceptionNotificationTypes.Import, null);
                Log.Error("Error importing hotkey file: " + e.Message);
            }

            return null;
        }

        public HotKeyProfile SelectedHotKeyProfile
        {
            get { return _selectedHotKeyProfile; }
            set
            {
                _selectedHotKeyProfile = value;
            }
        }


        public void InitializeKeyBindings(UIElement element)
        {
            if (SelectedHotKeyProfile == null)
            {
                return;
            }

            // For each profile item whose identifier exists in the first stock profile, this
            // registers and binds the matching command. While scanning, it also clears the
            // built-in gestures of every non-camera command it passes, so only profile keys
            // trigger them.
            foreach (var hotKeyCommanditem in SelectedHotKeyProfile.HotKeyCommandDataCollection)
            {
                // Identifiers missing from the first stock profile are ignored; First() throws if
                // the stock list is empty, so stock profiles must be loaded.
                if (_stockHotkeyProfileList.First().HotKeyCommandDataCollection.Any(y => y.CommandIdentifier.Equals(hotKeyCommanditem.CommandIdentifier)))
                {
                    foreach (CommandBinding commandBinding in element.CommandBindings)
                    {
                        RoutedUICommand c = commandBinding.Command as RoutedUICommand;
                        // Paste is left untouched here and is registered separately with Ctrl+V
                        // after the loop.
                        if (c?.Name != ApplicationCommands.Paste.Name)
                        {
                            // Identifiers containing an underscore are skipped entirely, including
                            // the gesture clearing below.
                            if (!(hotKeyCommanditem.CommandIdentifier.ContainsInvariantIgnoreCase("_")))
                            {
                                if (c != null && c.Name.Equals(hotKeyCommanditem.CommandIdentifier))
                                {
                                    HotkeyCommandBinding newHotkeyCommandBinding =
                                        new HotkeyCommandBinding(
                                            new CommandBinding(commandBinding.Command), hotKeyCommanditem.Keys);
                                    // The registry is static, so this check keeps repeated
                                    // initialization from adding the same entry again.
                                    if (!commandBindingRegistry.Contains(newHotkeyCommandBinding))
                                    {
                                        commandBindingRegistry.Add(newHotkeyCommandBinding);
                                    }

                                    // An unassigned command is still registered, but no KeyBinding
                                    // is added for it.
                                    if (hotKeyCommanditem.Keys != HotkeyKeyCommandResource.HotKey_Unassigned) 
                                    {
                                        BindKeysToCommand(hotKeyCommanditem.Keys, c, element);
                                    }
                                }

                                // Clears WPF's default gestures so they do not fire alongside the
                                // profile keys; camera commands keep their defaults.
                                if (c != null && c.OwnerType != typeof(CameraCommands))
                                {
                                    ((RoutedUICommand) commandBinding.Command).InputGestures.Clear();
                                }
                            }
                        }
                    }
                }
            }

            // Paste is registered with Ctrl+V on every call, so context menus can show that text.
            commandBindingRegistry.Add(
                new HotkeyCommandBinding(new CommandBinding(ApplicationCommands.Paste), "Ctrl+V"));

            // Key-up stop bindings are added only when the element is a window.
            if (element is Window)
            {
                BindPhysicDrivingKeys(element);
            }
        }

        /// <summary>
        /// Removes the first existing InputBinding for this command, then adds a KeyBinding built
        /// from the description and updates the window's menu text. An empty description only
        /// removes the old binding.
        /// </summary>
        public void BindKeysToCommand(string newHotkeyDescription, RoutedUICommand routedCommand, UIElement element)
        {
            foreach (InputBinding retreivedBinding in element.InputBindings)
            {
                if (retreivedBinding.Command == routedCommand)
                {
                    element.InputBindings.Remove(retreivedBinding);
                    AssignInputGestureText(newHotkeyDescription, routedCommand, element as Window);
                    // Needed because the collection was just modified; continuing the foreach
                    // would throw.
                    break;
                }
            }

            if (!string.IsNullOrEmpty(newHotkeyDescription))
            {
                AssignInputGestureText(newHotkeyDescription, routedCommand, element as Window);
                KeyBinding gesture = Createkeygesture(newHotkeyDescription);
                gesture.Command = routedCommand;
                element.InputBindings.Add(gesture);
            }
        }

        private void AssignInputGestureText(string newHotkeyDescription, RoutedUICommand routedCommand, Window window)
        {
            // Menu gesture text is updated only for windows; other elements keep only their key
            // bindings.
            if (window == null) return;
            var menuItems = window.GetVisualDescendents<MenuItem>().ToList();
            foreach (var menuItem in menuItems)
            {
                AssignInputGestureTextToWindowMenuItem(newHotkeyDescription, routedCommand, menuItem);
            }
        }

        private void AssignInputGestureTextToWindowMenuItem(string newHotkeyDescription, RoutedUICommand routedCommand,
            MenuItem menuItem)
        {
            // Recurses into submenus first, then sets the text on items bound to this command as
            // localized key names joined with "+".
            for (int i = 0; i < menuItem.Items.Count; i++)
            {
                MenuItem mi = menuItem.Items.GetItemAt(i) as MenuItem;
                if (mi?.Items.Count > 0)
                {
                    AssignInputGestureTextToWindowMenuItem(newHotkeyDescription, routedCommand, mi);
                }

                ICommand command = mi?.Command;
                if (command != null && command.Equals(routedCommand))
                {
                    mi.InputGestureText = String.Join("+",
                        typeconverter.GetLocalizedKeyGestureText(null, CultureInfo.CurrentCulture, newHotkeyDescription));
                }
            }
        }

        /// <summary>
        /// Context-menu text comes from the static registry rather than the selected profile, so it
        /// reflects whatever InitializeKeyBindings has registered so far.
        /// </summary>
        public void AddLocalizedInputGestureText(ref ContextMenu contextMenu)
        {
            for (int i = 0; i < contextMenu.Items.Count; i++)
            {
                MenuItem menuItem = contextMenu.Items.GetItemAt(i) as MenuItem;
                if (menuItem != null)
                {
                    AssignInputGestureTextToContextMenuItem(ref menuItem);
                }
            }
        }

        /// <summary>
        /// Children are handled before the item itself. If several registry entries share the
        /// command's name, the last one's text wins.
        /// </summary>
        private void AssignInputGestureTextToContextMenuItem(ref MenuItem menuItem)
        {
            for (int i = 0; i < menuItem.Items.Count; i++)
            {
                MenuItem mi = menuItem.Items.GetItemAt(i) as MenuItem;
                if (mi != null)
                {
                    AssignInputGestureTextToContextMenuItem(ref mi);
                }
            }

            RoutedUICommand command = menuItem?.Command as RoutedUICommand;
            if (command == null)
            {
                return;
            }

            foreach (var hotKeyBinding in commandBindingRegistry)
            {
                if (command.Name.Equals(((RoutedUICommand) hotKeyBinding.CommandBinding.Command).Name))
                {
                    menuItem.InputGestureText = String.Join("+",
                        typeconverter.GetLocalizedKeyGestureText(null, CultureInfo.CurrentCulture,
                            hotKeyBinding.HotkeyDescriptor));
                }
            }
        }

        private void BindPhysicDrivingKeys(UIElement element)
        {
            // Each registered driving command gets a KeyUpBinding with the same key and modifiers,
            // which fires the matching Stop command on release. For example, releasing
            // ThrottleFront's key fires StopThrottleFront.
            foreach (var hotKeyBinding in commandBindingRegistry)
            {
                RoutedCommand stopRoutedCommand = null;
                HotkeyCommandBinding commandToSaveKeyGestureFrom;
                switch (((RoutedCommand) hotKeyBinding.CommandBinding.Command).Name)
                {
                    case "ThrottleFront":
                        commandToSaveKeyGestureFrom = hotKeyBinding;
                        stopRoutedCommand = PhysicsCommands.StopThrottleFront;
                        break;
                    case "ThrottleReverse":
                        commandToSaveKeyGestureFrom = hotKeyBinding;
                        stopRoutedCommand = PhysicsCommands.StopThrottleReverse;
                        break;
                    case "SteerLeft":
                        commandToSaveKeyGestureFrom = hotKeyBinding;
                        stopRoutedCommand = PhysicsCommands.StopSteerLeft;
                        break;
                    case "SteerRight":
                        commandToSaveKeyGestureFrom = hotKeyBinding;
                        stopRoutedCommand = PhysicsCommands.StopSteerRight;
                        break;
                    case "Brake":
                        commandToSaveKeyGestureFrom = hotKeyBinding;
                        stopRoutedCommand = PhysicsCommands.StopBrake;
                        break;
                    case "HandBrake":
                        commandToSaveKeyGestureFrom = hotKeyBinding;
                        stopRoutedCommand = PhysicsCommands.StopHandBrake;
                        break;
                    default:
                        // Commands that are not driving commands get no key-up binding.
                        continue;
                }

                KeyBinding keyGesture = Createkeygesture(commandToSaveKeyGestureFrom.HotkeyDescriptor);
                KeyUpBinding keyUpBinding = new KeyUpBinding()
                {
                    Command = stopRoutedCommand,
                    Key = keyGesture.Key,
                    Modifiers = keyGesture.Modifiers
                };
                element.InputBindings.Add(keyUpBinding);
            }
        }

        public KeyBinding Createkeygesture(string newkey)
        {
            // The cast throws if the converter returns something other than a KeyBinding.
            KeyBinding returnvalue = (KeyBinding) typeconverter.ConvertFrom(null, CultureInfo.CurrentCulture, newkey);
            return returnvalue ?? null;
        }

        public CommandBindingRegistry GetCommandBindingRegistry()
        {
            return commandBindingRegistry;
        }
    }
}
