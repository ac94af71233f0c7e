/*
 * Connects the rendering app to a product-data platform through a connector plugin held in _iec.
 * The constructor picks the plugin and reads the server address from the current-user registry. It
 * then builds the login browser and, in auto-connect mode, logs in from a local port file on a
 * background thread, after which Initialize places that browser in the main window and creates the
 * poll timer. Messages from the page reach ProcessMessage, which sends each one to a save,
 * reserve, release, reload, replace-by-revision, open or selection branch. Those branches share
 * the lock object, the dependent CAD file list, the login response and the session controller,
 * which keeps the session panel in sync. Once a project has a server copy, the timer and undo/redo
 * handlers start, and unloading the project stops both and resets the shared state.
 */
using AvalonDock;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Events;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.PathSettings;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Licensing.LicensingSolidworks;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange;
using Daldarix.Exchange._3DExperience;
using Daldarix.Exchange.Exceptions;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.PowerByResources;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.DragDrop;
using Daldarix.Rendering.ApplicationLayer.Platform;
using Daldarix.Rendering.ApplicationLayer.Platform._3DEXPERIENCEAPPS;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI._3DExperience;
using Daldarix.UI.Commands;
using Daldarix.UI.Main;
using CefSharp;
using CefSharp.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using PowerByConnector;
using PowerByConnector.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using FileInfo = Daldarix.Exchange._3DExperience.FileInfo;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Bridges the rendering app and the product-data platform. It hosts the login browser, relays
    /// browser messages, and runs save, reserve, release, open and reload against the server
    /// through the connector plugin. It also keeps the online session view in sync and uploads
    /// images. Many operations take _lockObject on the calling thread and release it inside the
    /// completion or error callback of a long job, so every exit path of those callbacks must call
    /// Monitor.Exit and re-enable the browser.
    /// </summary>
    public class PlatformManager : DispatcherObject
    {
        /// <summary>
        /// Holds the single instance that GetInstance hands out. Only Instantiate writes it, and
        /// only while it is still null, so the constructor never sets it itself.
        /// </summary>
        private static PlatformManager _platformManager = null;
        private readonly Daldarix.Rendering.ApplicationLayer.Controllers.IDocumentManager _documentManager;
        private readonly IProjectDocument _projectDocument = null;
        private readonly Daldarix.Rendering.ApplicationLayer.ViewModels.DocumentViewModel _documentViewModel = null;
        private readonly IUndoRedoManager _undoRedoManager = null;
        private readonly IAnimationChanges _changes;

        /// <summary>
        /// Every server call goes through this connector: file info, reserve, check-in, checkout
        /// and polling. Callers test it with a type pattern against IPowerByConnectorPluginV3 to
        /// reach the richer Init and BeginCheckin overloads. It is not readonly because a helper
        /// method assigns it while the constructor runs.
        /// </summary>
        private IPowerByConnectorPlugin _iec = null;
        private readonly INotifications _notifications;
        private readonly IUserSettings _userSettings;
        private readonly IMainWindowController _mainWindowController;
        private readonly IDataModelImporter _dataModelImporter;
        private readonly Daldarix.Rendering.ApplicationLayer.ViewModels.MainWindowViewModel _mainWindowViewModel = null;
        /// <summary>
        /// Built with the same connector reference as _iec. Its DispatchScript event is wired to
        /// the login browser, so scripts it produces run in that page, and its modification flag
        /// decides whether a save has anything to upload.
        /// </summary>
        private readonly MySessionController _mySessionController = null;
        /// <summary>
        /// Owns the login browser control. Initialize puts its Browser into the main window grid,
        /// ProcessMessage receives its relayed messages, and its connect page is reloaded on logout
        /// and on failed connects.
        /// </summary>
        private readonly BoundObject _webClass;
        private readonly ILongJobManager _longJobManager;
        private readonly IProgressManager _progressManager;
        private readonly IUserApplicationDataFolders _userApplicationDataFolders;
        private readonly Daldarix.Rendering.ApplicationLayer.ViewModels.OptionsViewModel _optionsViewModel;
        private readonly IMainShellContext _shellContext;
        private readonly IUndoRedoDataProvider _undoRedoDataProvider;
        private readonly IComposerProductSettings _productSettings;

        /// <summary>
        /// Starts as the Windows user name. Only the V3 Init path replaces it with the login user
        /// name. Every reservation check compares the lock holder against it, ignoring case.
        /// </summary>
        private string _currUser = Environment.UserName;
        private IMainViewContext _viewContext = null;
        /// <summary>
        /// Set by Init and cleared by a successful logout. Its space address, tenant, dashboard,
        /// social-site address and collab space feed the upload, search, bookmark, revision and
        /// publish code, and those paths dereference it directly.
        /// </summary>
        private LoginResponseInfo _loginResponse = null;
        private bool _autoConnect = false;
        /// <summary>
        /// File name, without folder, of the object last selected in the session panel, taken from
        /// the select message. The save message acts only while this is non-empty.
        /// </summary>
        private string _selectedObjectInMySession = null;
        /// <summary>
        /// Local paths of the CAD files the project depends on. Save resolves them to server ids,
        /// the session panel lists them, and reload, import, replace-by-revision and reference
        /// removal add or drop entries. Reset and logout clear it.
        /// </summary>
        private List<string> _swDependentFiles = new List<string>();
        /// <summary>
        /// Base server address from the registry, used to build the login page URL and passed to
        /// every Init call.
        /// </summary>
        private string ServerURL = "";
        /// <summary>
        /// Created in Initialize, so it is null before that method runs. It is started once a
        /// project has a server copy and stopped when the project unloads; its Enabled flag doubles
        /// as the marker that change tracking is already attached.
        /// </summary>
        private System.Timers.Timer _timer = null;
        /// <summary>
        /// Counts seconds. It is used both as the poll interval and as the upper bound of the
        /// port-file wait in the connect message.
        /// </summary>
        private const float PollTime = 10.0f;

        /// <summary>
        /// Serialises connector and session-panel work between UI actions, browser messages and the
        /// timer. Monitor is reentrant, so the owning thread may enter again, but every Enter needs
        /// its own Exit before another thread can get in.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Spin flag: the launch-time wait job loops on it on another thread, and the pageReady
        /// message clears it when no project or view context is loaded.
        /// </summary>
        private bool _waitForVisualizeDataToLoadOnLaunch = false;
        /// <summary>
        /// Collab space string, from the V3 login response or from an accepted ctx:: message. Save
        /// shows its third dot-separated segment, and image upload sends it as the security
        /// context.
        /// </summary>
        private string _currSelectedCollabSpace = null;
        /// <summary>
        /// Set by Show3DSwymBrowser. UploadImageTo3DSwym runs its createContent script in this
        /// browser, so an upload expects that publish window to still be showing.
        /// </summary>
        private ChromiumWebBrowser _swymBrowser = null;
        /// <summary>
        /// The modal window hosting the publish browser; the relay handler closes it on cancel or
        /// when no upload is pending.
        /// </summary>
        private WindowBase _swymWindow = null;
        /// <summary>
        /// The login browser control taken from _webClass in Initialize. Server operations switch
        /// its IsEnabled off while they run, and each of their exit paths switches it back on.
        /// </summary>
        private ChromiumWebBrowser _browser;
        /// <summary>
        /// Last size of the platform panel content, updated by the SizeChanged handler and written
        /// into the layout file when the window closes.
        /// </summary>
        private Size _platformSize;
        /// <summary>
        /// Folder ids sent as FolderAssign with a V3 check-in, joined with '|'. Save refills it
        /// from the file's connected folders, and the bookmark dialog appends newly chosen folders.
        /// </summary>
        private List<string> _selectedBookmarkIDs = new List<string>();
        /// <summary>
        /// When true, the right-button-up handler marks the event handled so the browser does not
        /// receive it.
        /// </summary>
        private bool _disableBrowserRightClick = false;
        /// <summary>
        /// Backing fields for the two drag-drop properties at the end of the class, whose setters
        /// move the DropFile subscription.
        /// </summary>
        private ProjectDragDropHandler _viewportProjectDragDropHandler;
        private ProjectDragDropHandler _welcomeViewProjectDragDropHandler;

        /// <summary>
        /// The first call stores the instance resolved from the context. Later calls keep that
        /// first instance, so GetInstance returns null until this has run once.
        /// </summary>
        public static void Instantiate(IDocumentBaseContext documentContext)
        {
            if (_platformManager == null)
            {
                _platformManager = documentContext.Get<PlatformManager>();
            }
        }

        public static PlatformManager GetInstance()
        {
            return _platformManager;
        }

        /// <summary>
        /// Stores the injected services, chooses the connector and prepares its cache, reads the
        /// server address, and builds the login browser and wires its messages. It ends by calling
        /// Initialize. _browser and _timer are only set inside Initialize, so nothing before that
        /// call can use them directly.
        /// </summary>
        public PlatformManager(Daldarix.Rendering.ApplicationLayer.Controllers.IDocumentManager documentManager, IProjectDocument projectDocument, IUndoRedoManager undoRedoManager, INotifications notifications, IUserSettings userSettings, IMainWindowController mainWindowController, IDataModelImporter dataModelImporter, ILongJobManager longJobManager, IProgressManager progressManager, IUserApplicationDataFolders userApplicationDataFolders,
                               Daldarix.Rendering.ApplicationLayer.ViewModels.DocumentViewModel documentViewModel, Daldarix.Rendering.ApplicationLayer.ViewModels.MainWindowViewModel mainWindowViewModel, Daldarix.Rendering.ApplicationLayer.ViewModels.OptionsViewModel optionsViewModel, IAnimationChanges changes, IComposerProductSettings productSettings, IMainShellContext shellContext, IUndoRedoDataProvider undoRedoDataProvider)
        {
            _documentManager = documentManager;
            _projectDocument = projectDocument;
            _documentViewModel = documentViewModel;
            _undoRedoManager = undoRedoManager;
            _notifications = notifications;
            _userSettings = userSettings;
            _mainWindowController = mainWindowController;
            _mainWindowViewModel = mainWindowViewModel;
            _changes = changes;
            _shellContext = shellContext;
            _undoRedoDataProvider = undoRedoDataProvider;
            _dataModelImporter = dataModelImporter;
            _longJobManager = longJobManager;
            _progressManager = progressManager;
            _userApplicationDataFolders = userApplicationDataFolders;
            _optionsViewModel = optionsViewModel;
            _productSettings = productSettings;

            // If the connector fails to load or its cache fails to initialise, construction still
            // goes on. _iec can then be null, and most members below dereference it without a
            // check.
            try
            {
                // Cache settings are applied only after a connector has been chosen, since the
                // cache root and InitCache belong to that connector instance.
                InstantiatePowerByConnector();
                if (_iec != null)
                {
                    // The cache root comes from user settings and is assigned before InitCache
                    // runs, so the cache is prepared under that folder.
                    _iec.BaseCacheDirectory = _userSettings.DefaultCachePath;
                    _iec.InitCache();
                }
            }
            catch (Exception e)
            {
                // The failure is only written to standard error. No notification is shown, and the
                // constructor carries on with whatever _iec now holds.
                Console.Error.WriteLine(e);
            }

            // The controller is created even when no connector was found, and it keeps the same
            // reference that _iec holds.
            _mySessionController = new MySessionController(_iec);

            // Auto-connect mode is chosen only by the presence of this environment variable. In
            // that mode the login page is not loaded at first, and the session is initialised from
            // the local port file instead.
            _autoConnect = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SYLERIXDesktopLauncherUrl"));

            // Per-user registry key. A missing key leaves registryKey null, the ?. call then
            // yields null, and that takes the error branch below.
            string registryKeyPath = @"Software\Dassault Systemes\SolidWorksPDM\Servers\3DEXPERIENCE";
            using (var registryKey = Registry.CurrentUser.OpenSubKey(registryKeyPath))
            {
                var spaceUrl = registryKey?.GetValue(@"SpaceUrl");
                // Without the registry value, ServerURL stays empty and the login page URL becomes
                // a bare relative path.
                if (spaceUrl != null)
                {
                    ServerURL = spaceUrl as string;
                }
                else
                {
                    // Only a notification and a log entry result, and construction still goes on
                    // to build the browser.
                    _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_3DExperience_Connection_Error_Message);
                    Log.Error("Registry entry for SpaceUrl not present.");
                }
            }

            // The login page path is appended to the base address. This one URL is both the first
            // page loaded in interactive mode and the connect page reloaded on logout or on a
            // failed connect.
            var browserPageURL = ServerURL + @"/webapps/PowerByLogin/PowerByLogin.html";

            // In auto-connect mode the browser starts with no page. The ticketed URL is loaded
            // later by the background thread below once Init succeeds.
            _webClass = new BoundObject(_autoConnect ? string.Empty : browserPageURL, _productSettings.ExeName)
            {
                ConnectPage = browserPageURL
            };

            if (_autoConnect)
            {
                // This runs before the login thread starts, so the wait flag is already set by the
                // time any page can load and report pageReady.
                ProcessVisualizeDataLoadOnLaunch();

                // The port file read and connector Init run on a background thread so the UI does
                // not block. Any UI feedback from here must go through the application dispatcher.
                new Thread(() =>
                {
                    // The port file sits under the user profile. If it is absent, nothing else
                    // happens on this thread and the browser keeps its empty start page.
                    var portFilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + $@"\AppData\Local\DassaultSystemes\CATTemp\SYLERIXDesktop\decengine.port";
                    if (File.Exists(portFilePath))
                    {
                        // The whole file text is parsed as the port number. A non-numeric value
                        // makes Int32.Parse throw, and the catch below then shows the connection
                        // error.
                        var port = File.ReadAllText(portFilePath);
                        try
                        {
                            if (_iec is IPowerByConnectorPluginV3 iecV3)
                            {
                                // The V3 connector returns the user name and collab space, and
                                // both are needed later for lock ownership checks and security
                                // context. The older connector leaves _currUser as the Windows
                                // user name.
                                _loginResponse = iecV3.Init(Int32.Parse(port), FolderPaths.ProgramDataViz, ServerURL);
                                _currUser = _loginResponse.UserName;
                                _currSelectedCollabSpace = _loginResponse.SelectedCollabSpace;
                            }
                            else
                            {
                                // The older connector's Init takes one more string argument,
                                // passed empty here, and leaves the user and collab space fields
                                // untouched.
                                _loginResponse = _iec.Init(Int32.Parse(port), FolderPaths.ProgramDataViz, ServerURL, string.Empty);
                            }
                            // A null result from Init makes this dereference throw, which also
                            // ends in the catch and its connection error.
                            _webClass.Load(_loginResponse.URLWithTransientTicket);
                        }
                        catch (Exception)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_3DExperience_Connection_Error_Message);
                            });
                        }

                    }
                })
                {
                    // As a background thread it does not keep the process alive if the app exits
                    // while the port read or Init is still running.
                    IsBackground = true
                }.Start();
            }

            // Messages from the login page are raised on browser threads. ProcessMessage marshals
            // them back to the dispatcher.
            _webClass.RelayMessage += ProcessMessage;

            // Scripts produced by the session controller run in the same login page that relays
            // messages.
            _mySessionController.DispatchScript += _webClass.ExecuteScript;
            // Initialize reads _webClass.Browser, so it has to come after the bound object is
            // created.
            Initialize();
        }

        /// <summary>
        /// Looks for a -phid argument. If one is present, it holds a long job open until the page
        /// is ready and then opens that object from the server. Without the flag, nothing is
        /// scheduled and the wait flag stays false.
        /// </summary>
        private void ProcessVisualizeDataLoadOnLaunch()
        {
            // GetCommandLineArgs puts the executable path first, so the array normally has at
            // least one element.
            var cmdArgs = Environment.GetCommandLineArgs();
            if (cmdArgs.Any())
            {
                // "-phid" is matched case-insensitively, and the object id is the very next
                // argument. So the flag must not be the last argument.
                var phidIndex = cmdArgs.FindIndex(x => x.Equals("-phid", StringComparison.OrdinalIgnoreCase));
                if (phidIndex != -1)
                {
                    // For example, arguments "app.exe -phid ABC" give phidIndex 1 and the id
                    // "ABC".
                    var visualizeDataPhIdToLoadAfterLaunch = cmdArgs[phidIndex + 1];
                    // This flag holds the long job open until the page reports "pageReady" with no
                    // view context loaded. The completion step then opens the object passed on the
                    // command line.
                    _waitForVisualizeDataToLoadOnLaunch = true;

                    // The work delegate spins on the flag without sleeping, so it keeps a thread
                    // busy until pageReady clears it.
                    _longJobManager.RunLongJob(() =>
                    {
                        do
                        {
                        } while (_waitForVisualizeDataToLoadOnLaunch);
                    }, () =>
                    {
                        // An empty id after -phid ends the wait without opening anything.
                        if (!string.IsNullOrEmpty(visualizeDataPhIdToLoadAfterLaunch))
                        {
                            ProcessOpen(visualizeDataPhIdToLoadAfterLaunch);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Picks the connector from the plugin store. The chosen instance is created through the V3
        /// interface when possible, so the later 'is IPowerByConnectorPluginV3' tests succeed for
        /// it.
        /// </summary>
        private void InstantiatePowerByConnector()
        {
            // ToList materialises the loaded plugins once, so the V3 search and the fallback below
            // look at the same items.
            var plugins = PlugInStore.GetLoadedPlugins(typeof(IPowerByConnectorPlugin)).ToList();

            var iecPluginV3Token = plugins.FirstOrDefault(token => typeof(IPowerByConnectorPluginV3).IsAssignableFrom(token.Type));
            // A V3-capable plugin is preferred when one is loaded. Otherwise the first plugin of
            // the base interface is used, or null if none is loaded.
            _iec = iecPluginV3Token == null ? plugins.FirstOrDefault()?.CreateInstance<IPowerByConnectorPlugin>() : iecPluginV3Token.CreateInstance<IPowerByConnectorPluginV3>();
        }

        /// <summary>
        /// Saves the current project to the server. It validates the extension and works out the
        /// target folder and whether the project is already on the server. Under the lock it
        /// queries the server in a long job, shows the save dialog and passes the result to DoSave.
        /// With quickSave the full dialog is skipped, and for a project already on the server no
        /// dialog appears at all.
        /// </summary>
        public void ProcessSave(string path, bool quickSave = false)
        {
            var extension = Path.GetExtension(path).ToLowerInvariant();

            // An empty extension (an unsaved project) is accepted. Only non-project extensions are
            // rejected.
            if (!string.IsNullOrEmpty(extension) && !DaldarixFileOperations.PROJECT_FILE_EXTENSIONS.Contains(extension))
            {
                // The save is refused before the lock is taken, so this early return has nothing
                // to release.
                _notifications.Show(PowerByResource.PM_CAD_Warn, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                return;
            }

            // By default a new project gets its own fresh GUID folder under the connector cache.
            // Each save of an unsaved project therefore lands in a separate folder.
            var directory = Path.Combine(_iec.VisualizeFilesCacheDirectory, Guid.NewGuid().ToString());
            // Default name used only when path is empty; it already has the project extension,
            // which is added back after the dialog.
            var fileName = "Untitled Project.svpj";
            var existingProject = false;
            if (!string.IsNullOrEmpty(path))
            {
                // A path inside the connector cache is treated as a project already known to the
                // server. Any other path only lends its file name to a new upload.
                if (path.IndexOf(_iec.VisualizeFilesCacheDirectory, 0, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    directory = Path.GetDirectoryName(path);
                    fileName = Path.GetFileName(path);
                    existingProject = true;
                }
                else
                {
                    // Only the file name is taken from an outside path. The directory stays the
                    // new GUID folder, so the project is written as a fresh copy inside the cache.
                    fileName = Path.GetFileName(path);
                }
            }

            // These locals are filled by the first delegate of the long job and read by the second
            // one, which runs after the first completes.
            FileInfo fileInfo = null;
            var existingRevisionNum = string.Empty;
            var fileReserved = false;
            string currRevisionDisabledTooltip = null;
            var specialNewRevisionAccess = false;
            var reservedByOthers = false;
            var powerBySaveViewModel = default(PlatformSaveViewModel);
            WindowBase saveWnd = null;

            // The lock is taken here and released in one of the callbacks below. Every early
            // return inside them must exit it and re-enable the browser.
            Monitor.Enter(_lockObject);

            _longJobManager.RunLongJob(() =>
            {
                // The browser is a UI element and this delegate runs as job work, so the change
                // goes through Dispatcher.Invoke.
                Dispatcher.Invoke(() => _browser.IsEnabled = false);
                if (existingProject)
                {
                    // Only a project already in the cache is queried. For a new project fileInfo
                    // stays null, and the later steps treat it as a first upload.
                    fileInfo = _iec.GetFileInfo(fileName, directory, true, true);
                }
            }, () =>
            {
                if (existingProject)
                {
                    // An obsolete file is not saved. The lock and browser are restored before
                    // returning, as on every early exit below.
                    if (fileInfo != null && fileInfo.IsObsoleteFromServer)
                    {
                        _notifications.Show(PowerByResource.IEC_File_Obsolete_Info, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                        Monitor.Exit(_lockObject);
                        _browser.IsEnabled = true;
                        return;
                    }

                    // An unchanged session has nothing to upload. The check uses the session
                    // controller's modification tracking, which is reset after each successful
                    // check-in.
                    if (!_mySessionController.IsModified)
                    {
                        _notifications.Show(PowerByResource.IEC_File_NotModified, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                        Monitor.Exit(_lockObject);
                        _browser.IsEnabled = true;
                        return;
                    }

                    if (fileInfo != null)
                    {
                        // With no info returned, fileReserved stays false and the file is handled
                        // as unreserved.
                        fileReserved = fileInfo.IsLocked;
                    }

                    if (fileReserved)
                    {
                        // The holder of the parent file's lock decides. A null result is treated
                        // as having no foreign reservation, so the save continues.
                        var parentLockInfo = _iec.GetParentFileLockedBy(fileName, directory, false);
                        // Saving onto a reservation held by someone else is allowed only when the
                        // file grants special new-revision access. In that case the save can only
                        // create a new revision.
                        if (parentLockInfo != null
                            && !parentLockInfo.LockedBy.Equals(_currUser, StringComparison.OrdinalIgnoreCase))
                        {
                            reservedByOthers = true;
                            // The file's RevisionAccess flag is the only exception that lets a
                            // save go ahead over someone else's reservation.
                            specialNewRevisionAccess = fileInfo.RevisionAccess;
                            if (!specialNewRevisionAccess)
                            {
                                var error = string.Format(PowerByResource.PM_Save_Locked_Error, parentLockInfo.LockedByFullName);
                                _notifications.Show(error, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                                Monitor.Exit(_lockObject);
                                _browser.IsEnabled = true;
                                return;
                            }
                        }
                    }

                    if (fileInfo != null)
                    {
                        // The revision label shown in the dialog; it stays empty when there is no
                        // file info.
                        existingRevisionNum = fileInfo.Revision;
                    }
                }

                if (!fileReserved)
                {
                    // This tooltip explains why the "current revision" option is disabled. It
                    // applies when the file is not reserved, or when only new-revision access
                    // exists.
                    currRevisionDisabledTooltip = existingProject ? PowerByResource.IEC_File_Not_Locked : PowerByResource.IEC_FileDoesntExist_In_Server;
                }
                else if (specialNewRevisionAccess)
                {
                    currRevisionDisabledTooltip = PowerByResource.IEC_Current_Revision_Error;
                }

                // Empty when there are no connected folders. It becomes the bookmark button's text
                // in the view model built below.
                var connectedFolders = string.Empty;
                if (fileInfo != null)
                {
                    // When the file has info but no folder ids, _selectedBookmarkIDs keeps what it
                    // already held. Only a missing fileInfo clears it.
                    if (!string.IsNullOrEmpty(fileInfo.ConnectedFolderIDs))
                    {
                        // The platform returns folder names and ids separated by "|". Names are
                        // shown comma-separated, and the ids are kept for the check-in folder
                        // assignment.
                        connectedFolders = fileInfo.ConnectedFolders.Replace("|", ", ");
                        _selectedBookmarkIDs = fileInfo.ConnectedFolderIDs.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                }
                else
                {
                    // A new project starts with no folder assignment for its check-in.
                    _selectedBookmarkIDs.Clear();
                }

                // A collab space string is split on '.', and the third segment is shown. The
                // string must have at least three dot-separated parts. For example, "a.b.c" yields
                // "c".
                var currConnectedSpace = !string.IsNullOrEmpty(_currSelectedCollabSpace) ? _currSelectedCollabSpace.Split('.')[2] : _loginResponse.SelectedCollabSpace.Split('.')[2];
                // The collab space recorded on the file takes precedence over the one currently
                // connected.
                var collabSpaceToSave = fileInfo != null && !string.IsNullOrEmpty(fileInfo.CollabSpace) ? fileInfo.CollabSpace : currConnectedSpace;
                // Release-after-save is passed in as true, so the dialog starts with it set.
                powerBySaveViewModel = CreateSaveUIData(Path.GetFileNameWithoutExtension(fileName), collabSpaceToSave, existingRevisionNum, currRevisionDisabledTooltip, true, fileReserved, reservedByOthers, _userSettings, connectedFolders);

                if (!quickSave)
                {
                    // The full dialog has the bookmark button. Its click opens the folder picker,
                    // which updates this view model and _selectedBookmarkIDs.
                    saveWnd = new PlatformSaveWindow();
                    var btn = ((PlatformSaveWindow)saveWnd).BookmarkButton;
                    btn.Click += LaunchBookmarkApp;
                    // When the button text equals the add-bookmark label, the fixed add tooltip is
                    // used. Otherwise the tooltip repeats the folder names.
                    btn.ToolTip = powerBySaveViewModel.BookmarkButtonText.Equals(PowerByResource.PM_Add_Bookmark_Button) ? PowerByResource.PM_Add_Bookmark_Tooltip : powerBySaveViewModel.BookmarkButtonText;
                }
                else if (!existingProject)
                {
                    // A quick save of a new project still shows the small quick-save window.
                    saveWnd = new QuickSaveWindow();
                }

                if (saveWnd != null)
                {
                    saveWnd.DataContext = powerBySaveViewModel;
                    saveWnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // The main window owns the dialog, so the dialog stays above it while it is
                    // open.
                    saveWnd.Owner = Application.Current.MainWindow;
                }

                // A quick save of an existing project has no window, so it saves straight away
                // without asking.
                if (saveWnd == null || saveWnd.ShowDialog() == true)
                {
                    // Edited values are copied back before FileName and the revision options are
                    // read below.
                    powerBySaveViewModel.CopyViewModelToDataModel();
                    var fileExt = Path.GetExtension(fileName);
                    // The dialog edits the name without its extension, so the original extension
                    // is added back. For example, "Car" plus ".svpj" gives "Car.svpj".
                    powerBySaveViewModel.FileName = fileName = powerBySaveViewModel.FileName + fileExt;
                    // DoSave takes over the held lock and releases it on each of its own outcomes.
                    DoSave(fileInfo, fileName, directory, existingProject, powerBySaveViewModel.IsNewRevision, powerBySaveViewModel.RevisionComment, powerBySaveViewModel.ReleaseReservationAfterSave);
                }
                else
                {
                    // A cancelled dialog ends the save here, restoring the lock and browser
                    // without contacting the server again.
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                }

                var platformSaveWindow = saveWnd as PlatformSaveWindow;
                if (platformSaveWindow != null)
                {
                    // The handler is removed so the dialog instance does not keep this manager
                    // subscribed.
                    platformSaveWindow.BookmarkButton.Click -= LaunchBookmarkApp;
                }

            }, exception =>
            {

                // If the server query throws, the lock and browser are restored and no message is
                // shown.
                Monitor.Exit(_lockObject);
                _browser.IsEnabled = true;
            });
        }

        /// <summary>
        /// Second half of a save, entered with the lock held. It checks check-in access, then in a
        /// long job resolves each dependent CAD file to a server id and re-reads the project's
        /// info. Finally it calls SaveProjectAs as either a first upload or an update of a server
        /// file.
        /// </summary>
        private void DoSave(FileInfo fileInfo, string fileName, string directory, bool existingProject, bool isNewRevision, string revisionComment, bool releaseReservationAfterSave)
        {
            try
            {
                if (existingProject)
                {
                    // A fresh query. HasCheckinAccess is tested here, before any dependent lookup
                    // or upload starts.
                    fileInfo = _iec.GetFileInfo(fileName, directory, true, false);
                    if (fileInfo != null && !fileInfo.HasCheckinAccess)
                    {
                        _notifications.Show(PowerByResource.IEC_No_Checkin_Access, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                        Monitor.Exit(_lockObject);
                        _browser.IsEnabled = true;
                        return;
                    }
                }

                // If a dependent file is missing on the server, the background step clears fileInfo
                // and returns early, so the completion step's null check stops the save.
                var dependentPhIDs = new string[] { };

                // dependentPhIDs keeps the order of _swDependentFiles, so index i in one matches
                // index i in the other.
                _longJobManager.RunLongJob(() =>
                {
                    // ToArray takes a snapshot, so changes to the list while the job runs do not
                    // affect this loop.
                    var dependentFilePaths = _swDependentFiles.ToArray();

                    dependentPhIDs = new string[dependentFilePaths.Length];
                    for (var i = 0; i < dependentFilePaths.Length; i++)
                    {
                        var dependentFileName = Path.GetFileName(dependentFilePaths[i]);
                        var dependentDirectory = Path.GetDirectoryName(dependentFilePaths[i]);
                        var dependentFileInfo = _iec.GetFileInfo(dependentFileName, dependentDirectory, false, true);
                        if (dependentFileInfo == null || !dependentFileInfo.ExistsOnServer)
                        {
                            // The lock is released here through the dispatcher because the
                            // completion step returns at once, without releasing it, when fileInfo
                            // is null.
                            Dispatcher.Invoke(() =>
                            {
                                _notifications.Show(PowerByResource.IEC_LinkedFileDontExist, NotificationButtons.Ok, NotificationTypes.GenericError);
                                Monitor.Exit(_lockObject);
                                _browser.IsEnabled = true;
                            });

                            fileInfo = null;
                            return;
                        }
                        dependentPhIDs[i] = dependentFileInfo.Oid;
                    }

                    // The project's info is read again after the dependents have resolved. The
                    // completion step branches on this value.
                    fileInfo = _iec.GetFileInfo(fileName, directory, true, true);
                }, () =>
                {
                    if (fileInfo == null)
                    {
                        return;
                    }
                    // The lock is released before the save starts. The check-in handler reached
                    // through the Saved event takes it again on its own.
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                    try
                    {
                        // A file not yet on the server is uploaded as new. An existing one is
                        // re-checked for a foreign reservation just before the save.
                        if (fileInfo != null && !fileInfo.ExistsOnServer)
                        {
                            // false marks a first upload. Later, after the check-in, that flag
                            // stops the automatic release of a reservation.
                            SaveProjectAs(fileName, directory, dependentPhIDs, false, isNewRevision, revisionComment, releaseReservationAfterSave);
                        }
                        else
                        {
                            if (fileInfo != null && fileInfo.IsLocked)
                            {
                                FileLockInfo parentLockInfo = _iec.GetParentFileLockedBy(fileName, directory, false);
                                if (parentLockInfo != null
                                    && !parentLockInfo.LockedBy.Equals(_currUser, StringComparison.OrdinalIgnoreCase))
                                {
                                    var error = string.Format(PowerByResource.PM_Save_Locked_Error, parentLockInfo.LockedByFullName);
                                    _notifications.Show(error, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                                    // This return leaves nothing to restore, since the lock and
                                    // browser were already released at the start of this step.
                                    return;
                                }
                            }

                            // true marks an update of a file already on the server, which lets the
                            // post-save release run when the user asked for it.
                            SaveProjectAs(fileName, directory, dependentPhIDs, true, isNewRevision, revisionComment, releaseReservationAfterSave);
                        }
                    }
                    catch (Exception)
                    {
                        _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Saving_Message);

                        // The lock was already exited at the start of this step; only a hold the
                        // check-in left behind when it threw is released here.
                        if (Monitor.IsEntered(_lockObject))
                            Monitor.Exit(_lockObject);
                        _browser.IsEnabled = true;
                    }
                }, exception =>
                {
                    // Reached when the dependent lookup or the info query throws inside the job's
                    // work.
                    _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Saving_Message);
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                });
            }
            catch (PowerByException)
            {
                // Catches a PowerByException from the synchronous access check, before the long
                // job is started.
                _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Saving_Message);
                Monitor.Exit(_lockObject);
                _browser.IsEnabled = true;
            }
        }

        /// <summary>
        /// Prepares the event args that the document save will carry, subscribes the one-shot Saved
        /// handler, makes sure the folder exists, and asks the document manager to write the
        /// project there. The check-in itself is started by the Saved event, not by this method.
        /// </summary>
        private void SaveProjectAs(string fileName, string directory, string[] dependentFilePhIDs, bool fileAlreadyInServer, bool isNewRevision, string revisionComment, bool releaseReservationAfterSave)
        {
            // The Saved handler is attached for this one save only. ProcessProjectSaveByDispatcher
            // removes it and clears the event args afterwards.
            _projectDocument.Saved += ProjectDocumentSavedFromPlatform;
            var eventArgs = new PlatformProjectDocumentEventArgs(fileName, directory, revisionComment, releaseReservationAfterSave, dependentFilePhIDs, fileAlreadyInServer, isNewRevision);
            // The args are set before the save starts, so the Saved event arrives with them. The
            // handler ignores events whose args are of another type.
            _projectDocument.SetEventArgs(eventArgs);
            if (!Directory.Exists(directory))
            {
                // CreateDirectory also creates any missing parent folders, such as a new GUID
                // folder under the cache.
                Directory.CreateDirectory(directory);
            }

            _documentManager.SaveProjectAs(Path.Combine(directory, fileName), false);
        }

        /// <summary>
        /// Filters Saved events down to those raised by a ProjectDocument that carry platform args.
        /// The permanent ProjectDocumentSaved handler still runs for every save.
        /// </summary>
        void ProjectDocumentSavedFromPlatform(object sender, EventArgs e)
        {
            if (sender is ProjectDocument && e is PlatformProjectDocumentEventArgs)
            {
                // The save event can arrive off the UI thread. Check-in runs synchronously on the
                // dispatcher.
                Dispatcher.Invoke(() => ProcessProjectSaveByDispatcher((PlatformProjectDocumentEventArgs)e));
            }
        }

        /// <summary>
        /// Runs the check-in for a platform save and then the follow-up steps: an optional release,
        /// cache registration, a session refresh and, on a first upload, starting the poll timer.
        /// Both the normal exit and the PowerByException path remove the one-shot Saved handler and
        /// clear the event args.
        /// </summary>
        private void ProcessProjectSaveByDispatcher(PlatformProjectDocumentEventArgs eventArgs)
        {
            var fileName = eventArgs.FileName;
            var directory = eventArgs.Directory;

            // Only projects stored under the connector cache are checked in. Saves elsewhere just
            // drop the per-save handler.
            if (directory.ToUpper().Contains(_iec.VisualizeFilesCacheDirectory.ToUpper()))
            {
                Monitor.Enter(_lockObject);
                try
                {
                    if (_iec is IPowerByConnectorPluginV3 iecV3)
                    {
                        // The package thumbnail written with the project is uploaded with the V3
                        // check-in as its own folder and file name.
                        var thumbnailPath = _undoRedoDataProvider.ProjectDataStore.PackageThumbnail.FilePath;
                        var checkinData = new CheckinData()
                        {
                            DependentPhIDs = eventArgs.DependentFilePhIDs,
                            Dir = directory,
                            FileName = fileName,
                            FolderAssign = string.Join("|", _selectedBookmarkIDs),
                            IsNewRevision = eventArgs.NewRevision,
                            RevisionComment = eventArgs.RevisionComment,
                            ThumbnailDir = Path.GetDirectoryName(thumbnailPath),
                            ThumbnailFileName = Path.GetFileName(thumbnailPath)
                        };

                        // BeginCheckin only starts the transfer. Completion is found out by the
                        // status polling loop below.
                        iecV3.BeginCheckin(checkinData);
                    }
                    else
                    {
                        // The older connector takes no thumbnail or folder assignment, so
                        // bookmarks chosen in the dialog are not sent on this path.
                        _iec.BeginCheckin(fileName, directory, eventArgs.DependentFilePhIDs, eventArgs.NewRevision, eventArgs.RevisionComment);
                    }

                    var checkinProcessed = false;
                    // The check-in status is polled every 100 ms until the connector reports
                    // completion. This blocks the dispatcher for that time.
                    while (!checkinProcessed)
                    {
                        checkinProcessed = _iec.RequestCheckinStatus();
                        // For example, a check-in reported complete on the third status request
                        // costs about 300 ms of sleep on the dispatcher.
                        Thread.Sleep(100);
                    }            
                }
                catch (PowerByException)
                {
                    // A failed check-in undoes all per-save setup and re-enables the browser, and
                    // only then shows the error.
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                    _projectDocument.Saved -= ProjectDocumentSavedFromPlatform;
                    _projectDocument.SetEventArgs(null);
                    _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Saving_Message);
                    return;
                }

                Monitor.Exit(_lockObject);
                _browser.IsEnabled = true;
                // The reservation is released only for a plain in-place save of a file already on
                // the server, when the user asked for it. A new revision skips the release.
                if (!eventArgs.NewRevision && eventArgs.FileAlreadyInServer &&
                    eventArgs.ReleaseReservationAfterSave)
                {
                    // handleConditions false releases directly, with no new lock and no prompts.
                    // The lock was exited just above, so this path does not hold it.
                    ProcessUnreserve(Path.Combine(directory, fileName), false);
                }

                // The info is read after the check-in, so the cache maps the saved path to the
                // server id that the check-in produced.
                var fileInfoPostSave = _iec.GetFileInfo(fileName, directory, true, true);
                _iec.AddFileToCache(Path.Combine(directory, fileName), fileInfoPostSave.Oid);
                // false tells the connector the session is unmodified, to match the controller
                // reset on the next line.
                _iec.UpdateSessionStatus(false);
                _mySessionController.ResetModifications();
                _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, false);
                // The first successful upload of a project starts polling and change tracking.
                // Later saves find the timer already running.
                if (!_timer.Enabled)
                {
                    AttachUndoRedoHandlers();
                    _timer.Start();
                }
            }

            _projectDocument.Saved -= ProjectDocumentSavedFromPlatform;
            _projectDocument.SetEventArgs(null);
        }

        /// <summary>
        /// Reserves the selected object on the server. It takes the lock and checks in a long job
        /// that a server copy exists. It then refuses obsolete, released or already reserved files,
        /// and otherwise reserves in a nested long job whose callbacks release the lock.
        /// </summary>
        public void ProcessReserve(string path)
        {
            // An empty path gives an empty name and folder, and CheckForFileNotExistsAndShowDB
            // then reports the file as missing, which asks the user to save first.
            var fileName = !string.IsNullOrEmpty(path) ? Path.GetFileName(path) : string.Empty;
            var directory = !string.IsNullOrEmpty(path) ? Path.GetDirectoryName(path) : string.Empty;

            var fileExt = Path.GetExtension(path).ToLowerInvariant();

            if (!string.IsNullOrEmpty(fileExt) && !DaldarixFileOperations.PROJECT_FILE_EXTENSIONS.Contains(fileExt))
            {
                _notifications.Show(PowerByResource.PM_UnsupportedAction_Warn, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                return;
            }

            Monitor.Enter(_lockObject);

            bool showSaveDialog = false;
            _longJobManager.RunLongJob(() =>
            {
                // As in save, the browser is disabled from the job's work through the dispatcher.
                Dispatcher.Invoke(() => _browser.IsEnabled = false);
                // If the selected object has no server copy, the user is asked to save first
                // instead of reserving.
                if (CheckForFileNotExistsAndShowDB(fileName, directory))
                {
                    showSaveDialog = true;
                }

            }, () =>
            {
                if (showSaveDialog)
                {
                    _notifications.Show(PowerByResource.PM_RequestSave_Warn, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                    return;
                }
                var fileInfoReserve = _iec.GetFileInfo(fileName, directory, true, false);
                // Reserving is refused when the maturity state is obsolete or released. See
                // IsMaturityStateWritable.
                if (!string.IsNullOrEmpty(fileInfoReserve.State) && IsMaturityStateWritable(fileInfoReserve.State))
                {
                    _notifications.Show(PowerByResource.IEC_NotGoodMaturityState, NotificationButtons.Ok, NotificationTypes.GenericError);
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                    return;
                }
                if (fileInfoReserve.IsObsoleteFromServer)
                {
                    _notifications.Show(PowerByResource.IEC_File_Obsolete_Info, NotificationButtons.Ok, NotificationTypes.GenericError);
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                    return;
                }
                // Reserving an already reserved file always stops here. The message only differs
                // by whether the holder is the current user.
                if (fileInfoReserve.IsLocked)
                {
                    FileLockInfo parentLockInfo = _iec.GetParentFileLockedBy(fileName, directory, false);
                    if (parentLockInfo != null && !parentLockInfo.LockedBy.Equals(_currUser, StringComparison.OrdinalIgnoreCase))
                    {
                        var error = string.Format(PowerByResource.IEC_File_Locked_By_Error_1, parentLockInfo.LockedByFullName);
                        _notifications.Show(error, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                    }
                    else
                    {
                        _notifications.Show(PowerByResource.IEC_File_Locked_By_Error_2, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                    }
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                    return;
                }

                _longJobManager.RunLongJob(() =>
                {
                    // Reserve reports failure by returning false. The throw turns that into the
                    // error callback, which shows the reserve error and restores state.
                    if (!_iec.Reserve(fileName, directory))
                    {
                        throw new PowerByException("Unable to reserve");
                    }
                }, () =>
                {
                    // The session panel is refreshed before the lock is released, so the new
                    // reservation shows there.
                    _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, false);
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                }, exception =>
                {
                    _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Reserve_Message);
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                });
            }, exception =>
            {
                _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Reserve_Message);
                Monitor.Exit(_lockObject);
                _browser.IsEnabled = true;
            });
        }

        /// <summary>
        /// Releases a reservation. With handleConditions true it validates and runs through long
        /// jobs as reserve does. With false it calls UnReserve at once on the calling thread and
        /// shows the reserve error message if that returns false.
        /// </summary>
        public void ProcessUnreserve(string path, bool handleConditions)
        {
            var fileName = !string.IsNullOrEmpty(path) ? Path.GetFileName(path) : string.Empty;
            var directory = !string.IsNullOrEmpty(path) ? Path.GetDirectoryName(path) : string.Empty;

            // With handleConditions false, the caller already holds the lock and has checked the
            // file. The release then runs synchronously with no prompts. The post-save path relies
            // on this.
            if (handleConditions)
            {
                var fileExt = Path.GetExtension(path).ToLowerInvariant();

                if (!string.IsNullOrEmpty(fileExt) && !DaldarixFileOperations.PROJECT_FILE_EXTENSIONS.Contains(fileExt))
                {
                    _notifications.Show(PowerByResource.PM_UnsupportedAction_Warn, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                    return;
                }

                Monitor.Enter(_lockObject);

                bool showSaveDialog = false;
                _longJobManager.RunLongJob(() =>
                {
                    Dispatcher.Invoke(() => _browser.IsEnabled = false);
                    if (CheckForFileNotExistsAndShowDB(fileName, directory))
                    {
                        showSaveDialog = true;
                    }

                }, () =>
                {
                    if (showSaveDialog)
                    {
                        _notifications.Show(PowerByResource.PM_RequestSave_Warn, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                        Monitor.Exit(_lockObject);
                        _browser.IsEnabled = true;
                        return;
                    }
                    // The same checks as reserve, except that the maturity state is not tested
                    // before a release.
                    var fileInfoUnreserve = _iec.GetFileInfo(fileName, directory, true, false);
                    if (fileInfoUnreserve.IsObsoleteFromServer)
                    {
                        _notifications.Show(PowerByResource.IEC_File_Obsolete_Info, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                        Monitor.Exit(_lockObject);
                        _browser.IsEnabled = true;
                        return;
                    }
                    // Release is allowed only when the file is reserved by the current user, or
                    // when the holder is unknown. ProcessUnreserveOnLongJob then takes over
                    // releasing the lock.
                    if (fileInfoUnreserve.IsLocked)
                    {
                        FileLockInfo parentLockInfo = _iec.GetParentFileLockedBy(fileName, directory, false);
                        if (parentLockInfo != null && !parentLockInfo.LockedBy.Equals(_currUser, StringComparison.OrdinalIgnoreCase))
                        {
                            var error = string.Format(PowerByResource.IEC_File_Locked_By_Error_1, parentLockInfo.LockedByFullName);
                            _notifications.Show(error, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                            Monitor.Exit(_lockObject);
                            _browser.IsEnabled = true;
                            return;
                        }

                        // Ownership of the lock passes to ProcessUnreserveOnLongJob, so this
                        // branch does not exit it itself.
                        ProcessUnreserveOnLongJob(fileName, directory);
                    }
                    else
                    {
                        // A file that is not reserved only gets an information message.
                        _notifications.Show(PowerByResource.IEC_File_Unlock_Error, NotificationButtons.Ok, NotificationTypes.GenericInformation);
                        Monitor.Exit(_lockObject);
                        _browser.IsEnabled = true;
                    }
                }, exception =>
                {
                    // A failure in the checks restores the lock and browser without a message.
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                });
            }
            else
            {
                fileName = Path.GetFileName(path);
                directory = Path.GetDirectoryName(path);
                // The post-save release is decided by the return value alone, and success
                // refreshes the session panel.
                if (_iec.UnReserve(fileName, directory))
                {
                    _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, false);
                }
                else
                {
                    _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Reserve_Message);
                }
            }
        }

        /// <summary>
        /// This takes over the lock acquired by ProcessUnreserve, and releases it in both the
        /// completion and error paths.
        /// </summary>
        private void ProcessUnreserveOnLongJob(string fileName, string directory)
        {
            _longJobManager.RunLongJob(() =>
            {
                // A false result becomes an exception, so the error callback shows the message and
                // releases the lock.
                if (!_iec.UnReserve(fileName, directory))
                {
                    throw new PowerByException("Unable to Unreserve");
                }
            }, () =>
            {
                _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, false);
                Monitor.Exit(_lockObject);
                _browser.IsEnabled = true;
            }, exception =>
            {
                _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Reserve_Message);
                Monitor.Exit(_lockObject);
                _browser.IsEnabled = true;
            });
        }

        /// <summary>
        /// Builds the save dialog's view model. fileName arrives without its extension, and
        /// connectedFolders becomes the bookmark button text.
        /// </summary>
        private PlatformSaveViewModel CreateSaveUIData(string fileName, string collabSpaceDisplayName, string revision, string disabledToolTip, bool releaseReservationAfterSave, bool fileReserved, bool reservedByOthers, IUserSettings userSettings, string connectedFolders)
        {
            return new PlatformSaveViewModel(userSettings)
            {
                FileName = fileName,
                CollabSpace = collabSpaceDisplayName,
                ReleaseReservationAfterSave = releaseReservationAfterSave,
                CurrentRevision = revision,
                CurrentRevisionToolTip = disabledToolTip,
                IsFileReserved = fileReserved,
                ReservedByOthers = reservedByOthers,
                BookmarkButtonText = connectedFolders
            };
        }

        /// <summary>
        /// Wires the main window. It tracks the platform panel size, sets up docking, saves the
        /// layout and trims the cache on close, and places the login browser in the grid. It also
        /// hooks drag-drop, save and shutdown events, and creates the poll timer without starting
        /// it.
        /// </summary>
        public void Initialize()
        {
            var mainWindowContent = _mainWindowController.Window.PlatformPanel.Content as FrameworkElement;
            if (mainWindowContent != null)
            {
                // The last panel size is cached because SavePlatformLayout runs while the window
                // is closing.
                mainWindowContent.SizeChanged += (sender, arg) =>
                {
                    _platformSize = arg.NewSize;
                };
            }

            // The docking controller's FloatingWindowPoint is read when the window closes, for the
            // saved layout.
            var dockingController = new PlatformDockingController(_mainWindowController.Window);
            dockingController.Initialize();

            _mainWindowController.Window.Closing += (s, e) =>
            {
                // The layout is saved on every close, before the cache size check.
                SavePlatformLayout(dockingController.FloatingWindowPoint);
                // On exit, the whole cache folder is emptied when usage exceeds the configured
                // maximum. Delete failures are ignored.
                if (_optionsViewModel.CurrentCacheStorage > _userSettings.MaximumCacheStorage)
                {
                    try
                    {
                        // Files at the cache root are deleted first, then each subfolder with its
                        // contents.
                        var cacheFiles = Directory.GetFiles(_optionsViewModel.DefaultCachePath);
                        foreach (var cacheFile in cacheFiles)
                        {
                            File.Delete(cacheFile);
                        }

                        var cacheFolders = Directory.GetDirectories(_optionsViewModel.DefaultCachePath);
                        foreach (var cacheFolder in cacheFolders)
                        {
                            Directory.Delete(cacheFolder, true);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Removes the right-click handler that is subscribed further down in this method.
                _browser.PreviewMouseRightButtonUp -= OnBrowserPreviewRightMouseButtonUp;
            };

            _browser = (ChromiumWebBrowser)_webClass.Browser;
            // CleanupElement ties the browser's cleanup to the main window.
            _browser.CleanupElement = _mainWindowController.Window;
            _mainWindowController.Window.PlatformGrid.Children.Add(_browser);
            // Row 1 of the platform grid holds the browser.
            _browser.SetValue(Grid.RowProperty, 1);
            // Leaving the platform grid disables the browser and entering enables it. This is the
            // same IsEnabled flag that server operations switch.
            _mainWindowController.Window.PlatformGrid.MouseLeave += OnBrowserMouseLeave;
            _mainWindowController.Window.PlatformGrid.MouseEnter += OnBrowserMouseEnter;
            _browser.PreviewMouseRightButtonUp += OnBrowserPreviewRightMouseButtonUp;
            // The property setter subscribes TryToOpenFile to the welcome view's file drops.
            WelcomeViewProjectDragDropHandler = _mainWindowController.WelcomeViewDragDropManager.ProjectDragDropHandler;

            // This handler stays for the manager's lifetime, unlike the one-shot platform save
            // handler.
            _projectDocument.Saved += ProjectDocumentSaved;
            _projectDocument.ShuttingDown += (s, e) =>
            {
                ProjectUnloading();
            };

            // A second Closing handler. It logs out only in auto-connect mode.
            _mainWindowController.Window.Closing += MainWindowClosing;

            // The timer fires every PollTime seconds (10 s gives 10000 ms) and repeats. Elapsed
            // runs on a thread-pool thread, not on the dispatcher.
            _timer = new System.Timers.Timer(TimeSpan.FromSeconds(PollTime).TotalMilliseconds) { AutoReset = true };
            // Polling begins only when the timer is started later by an upload, a project load or
            // a pageReady message.
            _timer.Elapsed += PollIEFData;
        }

        private void OnBrowserMouseLeave(object sender, MouseEventArgs e)
        {
            _browser.IsEnabled = false;
        }

        private void OnBrowserMouseEnter(object sender, MouseEventArgs e)
        {
            _browser.IsEnabled = true;
        }

        /// <summary>
        /// Marking the event handled keeps the right-button release from reaching the browser.
        /// </summary>
        private void OnBrowserPreviewRightMouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_disableBrowserRightClick)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Refreshes server data for the open project and pushes it to the session panel. It passes
        /// true as the fourth UpdateMySession argument, unlike the refreshes driven by user
        /// actions.
        /// </summary>
        private void PollIEFData(object sender, ElapsedEventArgs e)
        {
            // Polling is skipped with no project, during a long job, or while disconnected.
            if (string.IsNullOrEmpty(_projectDocument.Filename) || _longJobManager.IsActive || !_iec.IsConnected())
            {
                return;
            }

            // TryEnter lets a tick skip quietly while a user operation holds the lock, instead of
            // queuing behind it.
            if (Monitor.TryEnter(_lockObject))
            {
                try
                {
                    var fileName = Path.GetFileName(_projectDocument.Filename);
                    var directory = Path.GetDirectoryName(_projectDocument.Filename);
                    // The query runs inside the lock, since the connector is shared with user
                    // operations and messages.
                    var fileInfo = _iec.GetFileInfo(fileName, directory, true, true);
                    // A local-only project that is not obsolete has nothing on the server to poll.
                    if (fileInfo != null && !fileInfo.ExistsOnServer && !fileInfo.IsObsoleteFromServer)
                    {
                        // This return still passes through finally, which exits the lock.
                        return;
                    }
                    // Polled data is fetched before the panel refresh, which reads it.
                    _iec.GetPolledIEFFileData(fileName, directory);
                    _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, false, true);
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// Runs after a project loads. It records the main view context and wires viewport drops.
        /// When connected, it listens for removed references and lists the project with its
        /// dependents in the session panel. A project that has a server copy and is not yet tracked
        /// also starts change tracking and polling.
        /// </summary>
        public void ProjectInitialized()
        {
            if (Dispatcher != null)
            {
                // VerifyAccess throws when called from a thread other than this object's
                // dispatcher.
                VerifyAccess();
            }

            // This assumes at least one viewport view model exists.
            _viewContext = (IMainViewContext)_mainWindowViewModel.ViewportViewModels[0].Context;

            var mainViewportController = _viewContext.Get<MainViewportController>();
            var viewportDragDropHandler = mainViewportController?.ProjectDragDropHandler;
            if (viewportDragDropHandler != null)
            {
                // Setting the property moves the DropFile subscription to the new handler.
                ViewportProjectDragDropHandler = viewportDragDropHandler;
            }

            // Drag-drop handlers are wired even when offline, but session sync starts only when
            // connected.
            if (!_iec.IsConnected())
            {
                return;
            }

            // Removed again in ProjectUnloading.
            _changes.ReferenceRemoved += ChangesReferenceRemoved;

            if (!string.IsNullOrEmpty(_projectDocument.Filename))
            {
                var fileName = Path.GetFileName(_projectDocument.Filename);
                var directory = Path.GetDirectoryName(_projectDocument.Filename);
                var fileInfo = _iec.GetFileInfo(fileName, directory, true, true);
                // The !_timer.Enabled test keeps the undo/redo handlers from being attached twice
                // while tracking already runs.
                if (fileInfo != null && fileInfo.ExistsOnServer && !_timer.Enabled)
                {
                    // Dependent CAD files are fetched from the server only when none are known
                    // yet, for example after opening from disk.
                    if (!_swDependentFiles.Any())
                    {
                        _swDependentFiles = GetDependentFilesFromServer(fileName, directory);
                    }
                    _mySessionController.SendContentToMySession(_projectDocument.Filename, _swDependentFiles);
                    AttachUndoRedoHandlers();
                    _timer.Start();
                }
                else
                {
                    // A local-only project, or one already tracked, is still listed in the panel.
                    _mySessionController.SendContentToMySession(_projectDocument.Filename, _swDependentFiles);
                }
            }
            else
            {
                // An unsaved project sends an empty path together with whatever dependents are
                // known.
                _mySessionController.SendContentToMySession(string.Empty, _swDependentFiles);
            }
        }

        /// <summary>
        /// Tears down per-project state when the document shuts down: the handlers, the timer and,
        /// under the lock, the session state.
        /// </summary>
        private void ProjectUnloading()
        {
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                // Cleanup must run on the dispatcher, because it touches view models and the undo
                // handlers.
                Dispatcher.BeginInvoke((VoidDelegate)ProjectUnloading);
                return;
            }

            DetachUndoRedoHandlers();
            _changes.ReferenceRemoved -= ChangesReferenceRemoved;

            // Reload clears this flag to suppress the unsaved-changes prompt. It is set again here
            // once the project unloads.
            _mainWindowViewModel.CurrentDocument.ShowSaveWarningDialog = true;
            // Stopped here, so the next upload, load or pageReady can start it again through their
            // !Enabled checks.
            _timer.Stop();

            // The reset runs under the lock, so it does not interleave with a poll or a
            // message-driven session update.
            Monitor.Enter(_lockObject);
            try
            {
                ResetPowerBy();
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Auto-connect sessions are logged out when the window closes. Interactive logins are left
        /// as they are.
        /// </summary>
        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            if (_autoConnect)
            {
                _iec.Logout();
            }
        }

        /// <summary>
        /// Refreshes the session panel after any project save, but only while connected.
        /// </summary>
        private void ProjectDocumentSaved(object sender, EventArgs e)
        {
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                // Marshalled to the dispatcher with the original sender and args.
                Dispatcher.BeginInvoke(new EventHandler<EventArgs>(ProjectDocumentSaved), sender, e);
                return;
            }

            if (_iec.IsConnected())
            {
                _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, false);
            }
        }

        /// <summary>
        /// Clears per-project state: the view context, session objects, modification tracking and
        /// dependents. Its one caller holds the lock.
        /// </summary>
        private void ResetPowerBy()
        {
            _viewContext = null;
            _mySessionController.FlushSessionObjects(true);
            _mySessionController.ResetModifications();
            _swDependentFiles.Clear();
        }

        /// <summary>
        /// Ends the platform session. Dependents are cleared, the browser returns to the connect
        /// page, and a successful logout drops the login response. A false result is turned into an
        /// exception, so both kinds of failure share one error path.
        /// </summary>
        private void Logout()
        {
            _swDependentFiles.Clear();
            try
            {
                // The connect page is shown before logout and again on failure, so the browser
                // never stays on a signed-in page.
                _webClass.LoadConnectPage();
                if (_iec.Logout())
                {
                    _loginResponse = null;
                }
                else
                {
                    throw new PowerByException("Logout IEF call returns failure");
                }
            }
            catch (Exception)
            {
                _webClass.LoadConnectPage();
                _notifications.Show(PowerByResource.IEC_Logout_Error, NotificationButtons.Ok, NotificationTypes.GenericError);
            }
        }

        /// <summary>
        /// Passes straight through to the connector.
        /// </summary>
        public bool IsConnected()
        {
            return _iec.IsConnected();
        }

        private void TryToOpenFile(object sender, RelayedMessageEventArgs e)
        {
            // The dropped file name in Parameters[0] is resolved to a server object id before the
            // checkout.
            Monitor.Enter(_lockObject);
            try
            {
                // Any failure in the id lookup or in starting the checkout shows the loading
                // error, and finally releases the lock either way.
                ProcessCheckout(_iec.GetObjectIdForTryOpenFile(e.Parameters[0]), String.Empty, false);
            }
            catch (Exception)
            {
                _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Loading_Data_Message);
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Downloads a server object and its dependents, then either opens a project or brings a
        /// CAD file into the scene. The work step picks the target folder and expands the object.
        /// It checks every file involved for local changes or obsolescence, asks before continuing,
        /// and downloads under a progress entry. The completion step opens, reloads or imports,
        /// depending on what came down and on reloadInSameProject.
        /// </summary>
        private void ProcessCheckout(string phIDToDownload, string path, bool reloadInSameProject)
        {
            DownloadCheckoutInfo downloadInfo = null;
            _longJobManager.RunLongJob(() =>
            {
                downloadInfo = new DownloadCheckoutInfo();

                // A cached copy's path, when there is one, decides the folder the download goes
                // to.
                var localPath = _iec.GetFilePathFromCache(phIDToDownload);

                if (string.IsNullOrEmpty(localPath) && !string.IsNullOrEmpty(path))
                {
                    // The caller's path is the fallback. Reload and replace-by-revision pass the
                    // current file's path, so the download lands in its folder.
                    localPath = path;
                }

                // A file already cached keeps its folder. Otherwise the download goes to a new
                // GUID folder.
                var downDir = string.IsNullOrEmpty(localPath) ? Path.Combine(_iec.VisualizeFilesCacheDirectory, Guid.NewGuid().ToString()) : Path.GetDirectoryName(localPath);

                // Dependent files from every checkout share one folder under the cache root.
                var dependentFilesDownloadDir = Path.Combine(_iec.VisualizeFilesCacheDirectory, "DependentFiles");
                if (!Directory.Exists(dependentFilesDownloadDir))
                {
                    Directory.CreateDirectory(dependentFilesDownloadDir);
                }

                var fileInfoForCheckout = _iec.CheckoutExpand(phIDToDownload, downDir, dependentFilesDownloadDir);
                var isMiscItem = false;
                var isFileObsolete = false;

                // The list is copied, so the main file can be appended without changing the
                // connector's list.
                var allFiles = new List<string>(fileInfoForCheckout.DependentFilePaths);
                // The main file path may be empty when only dependents are part of the checkout;
                // the loop below skips empty entries.
                allFiles.Add(fileInfoForCheckout.FileDownloadedUrl);

                foreach (var item in allFiles)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        var name = Path.GetFileName(item);
                        var dir = Path.GetDirectoryName(item);
                        // Files under the shared DependentFiles folder are queried with
                        // installFromContent false. All others use true.
                        var installFromContent = !dir.ToUpper().Contains("\\DependentFiles".ToUpper());
                        var fileInfo = _iec.GetFileInfo(name, dir, installFromContent, true);
                        // With |=, one locally changed file marks the whole checkout.
                        isMiscItem |= fileInfo.IsModifiedLocally;
                        isFileObsolete |= fileInfo.IsObsoleteFromServer;
                    }
                }

                if (isFileObsolete)
                {
                    // A Cancel ends the job before anything is downloaded.
                    if (Dispatcher.Invoke(() => _notifications.Show(PowerByResource.IEC_Checkout_AlreadyFileObsoleteFromServer, NotificationButtons.OkCancel, NotificationTypes.GenericQuestion)) == NotificationResult.Cancel)
                    {
                        return;
                    }
                }
                else if (isMiscItem || _mySessionController.IsModified)
                {
                    // The locally-modified question is asked only when a main file is part of the
                    // download.
                    if (!string.IsNullOrEmpty(fileInfoForCheckout.FileDownloadedUrl))
                    {
                        if (Dispatcher.Invoke(() => _notifications.Show(PowerByResource.IEC_Checkout_AlreadyFileLocallyModified, NotificationButtons.OkCancel, NotificationTypes.GenericQuestion)) == NotificationResult.Cancel)
                        {
                            return;
                        }
                    }
                }

                // Abortion is a no-op, so the download cannot be cancelled from the progress UI.
                ProgressJob job = new ProgressJob { AbortionDelegate = delegate { }, Category = ProgressCategories.Unspecified };

                // Disposing at the end of the using ends the progress job once the download
                // finishes or throws.
                using (IProgressState progress = _progressManager.CreateJob(job))
                {
                    var fileName = Path.GetFileNameWithoutExtension(fileInfoForCheckout.FileDownloadedUrl);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        // A dependents-only checkout has no main file, so the progress text uses
                        // the first dependent file's name.
                        fileName = Path.GetFileNameWithoutExtension(fileInfoForCheckout.DependentFilePaths.First());
                    }

                    progress.SetIsIndeterminate(true);

                    // One task with the downloading text. The bar is indeterminate, so no step
                    // count is reported.
                    using (progress.CreateTask(1, string.Format(CommonResource.C_Downloading, fileName)))
                    {
                        if (!string.IsNullOrEmpty(fileInfoForCheckout.FilePhID))
                        {
                            if (!Directory.Exists(downDir))
                            {
                                Directory.CreateDirectory(downDir);
                            }
                            // The result replaces the empty placeholder created at the start of
                            // this step.
                            downloadInfo = _iec.CheckoutDownload(fileInfoForCheckout);
                            if (string.IsNullOrEmpty(localPath))
                            {
                                // Only downloads that were not already cached are registered in
                                // the cache.
                                _iec.AddFileToCache(downloadInfo.FileDownloadedUrl, downloadInfo.FilePhID);
                            }
                        }
                        else
                        {
                            if (fileInfoForCheckout.DependentFilePaths.Any())
                            {
                                downloadInfo = _iec.CheckoutDownload(fileInfoForCheckout);
                            }
                            else
                            {
                                // A result with neither a main file nor dependents counts as a
                                // load failure.
                                throw new PowerByException(PowerByResource.PM_Error_While_Loading_Data_Message);
                            }
                        }
                    }
                }
            }, () =>
            {
                // A downloaded project file opens as a document. Otherwise the first dependent CAD
                // file is either reloaded into, or imported into, the current project.
                if (!string.IsNullOrEmpty(downloadInfo.FileDownloadedUrl))
                {
                    // IsPlatformImport marks the open as coming from the server.
                    var dataModelImporterOptions = new DataModelImporterOptions(downloadInfo.FileDownloadedUrl) { IsPlatformImport = true };
                    _documentManager.OpenFile(dataModelImporterOptions);
                }
                else if (downloadInfo.DependentFilePaths != null && downloadInfo.DependentFilePaths.Any())
                {
                    var filePath = downloadInfo.DependentFilePaths[0];
                    if (reloadInSameProject)
                    {
                        // In reload mode the new dependents are added at once, before the reload
                        // starts.
                        _swDependentFiles.AddRange(downloadInfo.DependentFilePaths);
                        // Dependent paths are deduplicated ignoring case, so a repeated reload
                        // does not list a file twice.
                        _swDependentFiles = _swDependentFiles.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                        Monitor.Enter(_lockObject);
                        try
                        {
                            _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, true, true);
                        }
                        finally
                        {
                            Monitor.Exit(_lockObject);
                        }

                        // Subscribed before Reload, so the next job to complete shows the reload
                        // message.
                        _longJobManager.JobComplete += HandleJobComplete;

                        // The reload targets the first main document context found walking up from
                        // the view context, the context itself included.
                        var firstMainDocumentContext = _viewContext.FindAllAncestorsInclusive<IMainDocumentContext>().First();
                        _documentViewModel.GetReloadableData(downloadInfo.DependentFilePaths, true).Reload(firstMainDocumentContext, _documentViewModel);

                        // This handler removes itself, so the message appears once, on the next
                        // completed job.
                        void HandleJobComplete(object sender, EventArgs e)
                        {
                            _longJobManager.JobComplete -= HandleJobComplete;
                            Dispatcher.Invoke(() => _notifications.Show(PowerByResource.PM_ReloadFromServer, NotificationButtons.Ok, NotificationTypes.GenericInformation));
                        }
                    }
                    else
                    {
                        // The dependent list is updated only after a successful import. A failed
                        // import leaves the session unchanged.
                        _dataModelImporter.ImportFinished += OnImportFinished;
                        var dataModelImporterOptions = new DataModelImporterOptions(filePath) { IsPlatformImport = true };

                        // With a view context, the file is imported into the current scene with
                        // its currents and frame manager. Without one, it is opened as a new
                        // document.
                        if (_viewContext != null)
                        {
                            dataModelImporterOptions.ProjectCurrents = _viewContext.Get<IProjectCurrents>();
                            dataModelImporterOptions.SlowFrameManager = _viewContext.Get<ISlowFrameManager>();
                            _dataModelImporter.Import(dataModelImporterOptions);
                        }
                        else
                        {
                            _documentManager.OpenFile(dataModelImporterOptions);
                        }

                        void OnImportFinished(object sender, DataModelImportFinishedEventArgs e)
                        {
                            _dataModelImporter.ImportFinished -= OnImportFinished;
                            if (e.ImportFailed)
                            {
                                return;
                            }

                            _swDependentFiles.AddRange(downloadInfo.DependentFilePaths);
                            _swDependentFiles = _swDependentFiles.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                            Monitor.Enter(_lockObject);
                            try
                            {
                                _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, true, true);
                            }
                            finally
                            {
                                Monitor.Exit(_lockObject);
                            }
                        }
                    }
                }
            }, (Exception e) =>
            {
                // Any exception from the work step ends in this single loading error.
                _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Loading_Data_Message);
            }, () => { });
        }

        /// <summary>
        /// Handler for the session controller's DocumentModified event. It is attached and detached
        /// together with the undo/redo handlers.
        /// </summary>
        private void DocumentModified(object sender, System.EventArgs e)
        {
            // Skipped while the document is not loaded, or when offline.
            if (!_documentViewModel.IsLoaded || !_iec.IsConnected())
            {
                return;
            }

            Monitor.Enter(_lockObject);
            try
            {
                _iec.UpdateSessionStatus(_mySessionController.IsModified);
                _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, false);
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Handles messages from the login page. The connector turns the raw text into an action
        /// name, and the matching branch runs. Some branches instead match fixed JSON fragments in
        /// the raw text with Contains. Branch order matters, because only the first match runs and
        /// text matching nothing is ignored.
        /// </summary>
        public void ProcessMessage(object sender, RelayedMessageEventArgs e)
        {
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<RelayedMessageEventArgs>(ProcessMessage), sender, e);
                return;
            }
            // Parameters[0] is the raw message text. The connector maps it to the short action
            // name tested below.
            var action = e.Parameters[0];

            // A logout URL triggers local logout, but processing still goes on to the checks
            // below.
            if (action.Contains("logout?redirectUrl"))
            {
                // Logout runs on the dispatcher before the connector sees the message.
                Logout();
            }
            var messageAction = _iec.MessageFromCEF(action);
            if (messageAction.Equals("connect"))
            {
                // The connect handshake runs on its own background thread, because it may start
                // the engine client and then wait for its port file.
                new Thread(() =>
                {
                    var portFilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + $@"\AppData\Local\DassaultSystemes\CATTemp\SYLERIXDesktop\decengine.port";

                    // If no port file exists yet, the license controller is asked to start the
                    // engine client. The connect stops only if that start also fails.
                    if (!File.Exists(portFilePath) && !_shellContext.Get<SylerixLicenseController>().StartIEFClient(LicenseProduct.Visualize))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_3DExperience_Connection_Error_Message);
                        });
                        // After the failure the browser is sent back to the connect page.
                        _webClass.LoadConnectPage();
                        return;
                    }

                    // If the wait times out, port stays empty and Int32.Parse throws. The catch
                    // then shows the connection error, and with no login response the browser
                    // falls back to the connect page.
                    var port = "";
                    var timeElapsed = 0;
                    // This waits for the engine to write its port file, checking every 100 ms for
                    // up to PollTime seconds (10 s, about 100 checks). The zero test makes sure of
                    // at least one check.
                    while (timeElapsed == 0 || timeElapsed < TimeSpan.FromSeconds(PollTime * 1.0).TotalMilliseconds)
                    {
                        if (File.Exists(portFilePath))
                        {
                            port = File.ReadAllText(portFilePath);
                            break;
                        }

                        Thread.Sleep(100);
                        timeElapsed += 100;
                    }

                    try
                    {
                        if (_iec is IPowerByConnectorPluginV3 iecV3)
                        {
                            // The same login sequence as the auto-connect thread in the
                            // constructor.
                            _loginResponse = iecV3.Init(Int32.Parse(port), FolderPaths.ProgramDataViz, ServerURL);
                            _currUser = _loginResponse.UserName;
                            _currSelectedCollabSpace = _loginResponse.SelectedCollabSpace;
                        }
                        else
                        {
                            _loginResponse = _iec.Init(Int32.Parse(port), FolderPaths.ProgramDataViz, ServerURL, string.Empty);
                        }
                    }
                    catch (Exception)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_3DExperience_Connection_Error_Message);
                        });
                    }

                    // Without a ticketed URL, the browser falls back to the connect page.
                    if (_loginResponse != null && !string.IsNullOrEmpty(_loginResponse.URLWithTransientTicket))
                    {
                        _webClass.Load(_loginResponse.URLWithTransientTicket);
                    }
                    else
                    {
                        _webClass.LoadConnectPage();
                    }
                })
                {
                    IsBackground = true
                }.Start();
            }
            else if (e.Parameters.Length > 1 && e.Parameters[0].Contains("setObject"))
            {
                // setObject carries its JSON in the second parameter, and objectId is taken from
                // its root object.
                var rootObject = JsonConvert.DeserializeObject<Daldarix.Rendering.ApplicationLayer.Platform.JSON.OpenWithLaunchAppData.Rootobject>(e.Parameters[1]);
                ProcessOpen(rootObject.objectId);
            }
            else if (messageAction.Equals("openNonViz"))
            {
                // The connector extracts the object id from the raw message text.
                var objectId = _iec.GetPhidFrom_open_SetObjectJSONObj(action);
                ProcessOpen(objectId);
            }
            else if (messageAction.Equals("mySessionPending"))
            {
                // The connector supplies the init script, which runs in the same login page.
                var scriptToExecute = new[] { _iec.GetInitMySessionScript() };
                _webClass.ExecuteScript(this, new RelayedMessageEventArgs(scriptToExecute));
            }
            else if (messageAction.Equals("pageReady"))
            {
                // Mirrors the session start-up in ProjectInitialized, but under the lock and
                // without the connected check.
                Monitor.Enter(_lockObject);
                try
                {
                    if (!string.IsNullOrEmpty(_projectDocument.Filename))
                    {
                        _changes.ReferenceRemoved += ChangesReferenceRemoved;

                        var fileName = Path.GetFileName(_projectDocument.Filename);
                        var directory = Path.GetDirectoryName(_projectDocument.Filename);
                        var fileInfo = _iec.GetFileInfo(fileName, directory, true, true);
                        if (fileInfo != null && fileInfo.ExistsOnServer && !_timer.Enabled)
                        {
                            if (!_swDependentFiles.Any())
                            {
                                _swDependentFiles = GetDependentFilesFromServer(fileName, directory);
                            }
                            _mySessionController.SendContentToMySession(_projectDocument.Filename, _swDependentFiles);
                            AttachUndoRedoHandlers();
                            _timer.Start();
                        }
                        else
                        {
                            _mySessionController.SendContentToMySession(_projectDocument.Filename, _swDependentFiles);
                        }
                    }
                    else if (_viewContext != null)
                    {
                        // A loaded but unsaved project lists only its dependents.
                        _mySessionController.SendContentToMySession(string.Empty, _swDependentFiles);
                    }
                    else
                    {
                        // This releases the launch-time wait job in
                        // ProcessVisualizeDataLoadOnLaunch.
                        _waitForVisualizeDataToLoadOnLaunch = false;
                    }
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
            else if (messageAction.Equals("save"))
            {
                // Save is handled only while an object is selected in the session panel.
                if (!string.IsNullOrEmpty(_selectedObjectInMySession))
                {
                    string disabledReason;
                    // A document that forbids saving shows its own reason instead.
                    if (!_mainWindowViewModel.CurrentDocument.GetIsSavingAllowed(out disabledReason))
                    {
                        _notifications.Show(disabledReason, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                        return;
                    }

                    // The connector reports the local path of the object selected in the panel.
                    var path = _iec.SelectedObjectPath();
                    ProcessSave(path);
                }
            }
            else if (messageAction.Equals("reserve"))
            {
                var path = _iec.SelectedObjectPath();
                ProcessReserve(path);
            }
            else if (messageAction.Equals("unreserve"))
            {
                var path = _iec.SelectedObjectPath();
                ProcessUnreserve(path, true);
            }
            else if (messageAction.Equals("reload"))
            {
                // Reload downloads the server copy of the selected object and reloads it in place.
                // The lock is taken here and released by the completion or error callback.
                var path = _iec.SelectedObjectPath();

                var fileName = !string.IsNullOrEmpty(path) ? Path.GetFileName(path) : string.Empty;
                var dir = !string.IsNullOrEmpty(path) ? Path.GetDirectoryName(path) : string.Empty;

                Monitor.Enter(_lockObject);

                var showSaveDialog = false;
                _longJobManager.RunLongJob(() =>
                {
                    if (CheckForFileNotExistsAndShowDB(fileName, dir))
                    {
                        showSaveDialog = true;
                    }
                    else
                    {
                        // The browser is disabled only when the reload will go ahead.
                        Dispatcher.Invoke(() => _browser.IsEnabled = false);
                    }
                }, () =>
                {
                    if (showSaveDialog)
                    {
                        _notifications.Show(PowerByResource.PM_RequestSave_Warn, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                        Monitor.Exit(_lockObject);
                        // The browser was not disabled on this path, so only the lock is released.
                        return;
                    }

                    // The reload replaces document content, so the unsaved-changes prompt is
                    // turned off for it.
                    _mainWindowViewModel.CurrentDocument.ShowSaveWarningDialog = false;

                    // Paths under the cache are queried with installFromContent true, the same
                    // rule that CheckForFileNotExistsAndShowDB uses.
                    var installFromContent = dir.ToUpper().Contains(_iec.VisualizeFilesCacheDirectory.ToUpper());
                    var fileInfoReload = _iec.GetFileInfo(fileName, dir, installFromContent, false);
                    if (fileInfoReload == null || string.IsNullOrEmpty(fileInfoReload.Oid))
                    {
                        _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Loading_Data_Message);
                        Monitor.Exit(_lockObject);
                        _browser.IsEnabled = true;
                        return;
                    }

                    // reloadInSameProject true makes ProcessCheckout reload the dependents in
                    // place instead of importing them.
                    ProcessCheckout(fileInfoReload.Oid, path, true);

                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;

                }, (Exception exception) =>
                {
                    _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Loading_Data_Message);
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                });
            }
            else if (messageAction.StartsWith("ctx::"))
            {
                // The connector validates and applies the new context. On false, nothing is stored
                // and the panel is not refreshed.
                Monitor.Enter(_lockObject);
                try
                {
                    if (_iec.ChangeSettings(messageAction, string.Empty))
                    {
                        // The accepted context string is kept as the current collab space for
                        // later saves and uploads.
                        _currSelectedCollabSpace = messageAction;
                        _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, false);
                    }
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
            else if (action.Contains("\"operation\":\"replaceByRevision\",\"operationVersion\":\"1.0\""))
            {
                // Lets the user pick another revision of the selected object in a revision
                // browser, and checks that revision out in place of the current one.
                Monitor.Enter(_lockObject);
                try
                {
                    var path = _iec.SelectedObjectPath();

                    var fileName = !string.IsNullOrEmpty(path) ? Path.GetFileName(path) : string.Empty;
                    var dir = !string.IsNullOrEmpty(path) ? Path.GetDirectoryName(path) : string.Empty;

                    Monitor.Enter(_lockObject);

                    var showSaveDialog = false;
                    _longJobManager.RunLongJob(() =>
                    {
                        if (CheckForFileNotExistsAndShowDB(fileName, dir))
                        {
                            showSaveDialog = true;
                        }
                        else
                        {
                            Dispatcher.Invoke(() => _browser.IsEnabled = false);
                        }
                    }, () =>
                    {
                        if (showSaveDialog)
                        {
                            _notifications.Show(PowerByResource.PM_RequestSave_Warn, NotificationButtons.Ok, NotificationTypes.GenericWarning);
                            Monitor.Exit(_lockObject);
                            return;
                        }

                        var installFromContent = dir.ToUpper().Contains(_iec.VisualizeFilesCacheDirectory.ToUpper());
                        var fileInfoReload = _iec.GetFileInfo(fileName, dir, installFromContent, false);
                        if (fileInfoReload == null || string.IsNullOrEmpty(fileInfoReload.Oid))
                        {
                            _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Loading_Data_Message);
                            Monitor.Exit(_lockObject);
                            _browser.IsEnabled = true;
                            return;
                        }

                        // The name without its extension is shown in the revision list.
                        var name = Path.GetFileNameWithoutExtension(fileName);
                        // An empty result means the revision dialog was cancelled or closed
                        // without a choice.
                        var revision = ShowRevisionBrowser(fileInfoReload.Oid, name, fileInfoReload.Revision);
                        if (!string.IsNullOrEmpty(revision))
                        {
                            // The old revision's path is dropped before the chosen revision is
                            // checked out in its place.
                            _swDependentFiles.Remove(path);
                            // The chosen revision is checked out into the old file's folder unless
                            // that revision is already cached.
                            ProcessCheckout(revision, path, true);
                            _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, false, true);
                            Monitor.Exit(_lockObject);
                            _browser.IsEnabled = true;
                            return;
                        }

                        Monitor.Exit(_lockObject);
                        _browser.IsEnabled = true;

                    }, (Exception exception) =>
                    {
                        _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Loading_Data_Message);
                        Monitor.Exit(_lockObject);
                        _browser.IsEnabled = true;
                    });
                }
                catch (PowerByException)
                {
                    _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Loading_Data_Message);
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                    _browser.IsEnabled = true;
                }
            }
            else if (action.Contains("{\"From\":\"Lifecycle\",\"Refresh\":{\"created\":[{\"physicalid"))
            {
                // A lifecycle refresh reporting a created object is handled like a finished save:
                // modifications are reset, and the panel is rebuilt with true as the third
                // argument.
                Monitor.Enter(_lockObject);
                try
                {
                    _mySessionController.ResetModifications();
                    _iec.UpdateSessionStatus(false);
                    _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, true);
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
            else if (messageAction.Equals("maturity"))
            {
                Monitor.Enter(_lockObject);
                try
                {
                    // A maturity change rebuilds the session panel with true as the third
                    // argument.
                    _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, true);
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
            else if (!(action.Contains("\"operation\":\"replaceContent\",\"operationVersion\":\"1.0\"")) && !(action.Contains("\"operation\":\"showProperties\",\"operationVersion\":\"1.0\"")))
            {
                // Messages for replaceContent and showProperties are excluded by the test above.
                // Of the rest, only options and select do anything.
                if (action.Contains("{\"operation\":\"options\",\"operationVersion\":\"1.0\",\"content\":{}}"))
                {
                    // The options operation opens the cache settings dialog.
                    ShowCacheWindow();
                }
                else if (action.Contains("\"operation\":\"select\",\"operationVersion\":\"1.0\""))
                {
                    var projectCurrents = _viewContext?.Get<IProjectCurrents>();
                    var componentsToBeSelected = new List<IBaseDataModel>();

                    // SetSelection returns a path, and only its file name is kept. The same value
                    // also decides whether the save message is acted on.
                    _selectedObjectInMySession = Path.GetFileName(_iec.SetSelection(action));
                    if (!string.IsNullOrEmpty(_selectedObjectInMySession) && projectCurrents != null)
                    {
                        foreach (var comp in projectCurrents.CurrentModelSet.Models)
                        {
                            // Session objects are matched to models by file name only, ignoring
                            // case and folder.
                            if (_selectedObjectInMySession.ToLowerInvariant().Equals(Path.GetFileName(comp.ImportFilePath.ToLowerInvariant())))
                            {
                                componentsToBeSelected.Add(comp);
                            }
                        }
                        // The matching models replace the viewport selection, so an empty match
                        // list clears it.
                        _viewContext.Get<IProjectSelection>().SetSelectedComponents(componentsToBeSelected);
                    }
                    else
                    {
                        // A selection that does not resolve clears the viewport selection.
                        _viewContext?.Get<IProjectSelection>().SetSelectedComponents(new List<IBaseDataModel>());
                    }
                }
            }
        }

        /// <summary>
        /// Opens a server object by id under the lock. The setObject and openNonViz messages and
        /// the launch-time wait job use it.
        /// </summary>
        public void ProcessOpen(string phID)
        {
            Monitor.Enter(_lockObject);
            try
            {
                ProcessCheckout(phID, String.Empty, false);
            }
            catch (PowerByException)
            {
                // Only PowerByException is caught here. Other exceptions reach the caller after
                // finally has released the lock.
                _notifications.ShowException(ExceptionNotificationTypes.GeneralError, PowerByResource.PM_Error_While_Loading_Data_Message);
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Uploads a rendered image and links it to the current project on the server as a
        /// reference document. It reads the project id under the lock, then makes three blocking
        /// web calls. A PUT gets a check-in ticket, a multipart POST sends the file to the ticket
        /// URL, and a POST creates the linked document with the returned receipt. A failed check at
        /// any step throws PowerByException to the caller.
        /// </summary>
        public void UploadOutputImageToPlatform(string filePathToUpload)
        {
            var objectId = String.Empty;
            Monitor.Enter(_lockObject);
            var importFileName = Path.GetFileName(_projectDocument.Filename);
            var importDirectory = Path.GetDirectoryName(_projectDocument.Filename);
            var fileInfo = _iec.GetFileInfo(importFileName, importDirectory, true, true);
            // A project that exists only on disk is skipped without an error.
            if (fileInfo != null && !fileInfo.ExistsOnServer)
            {
                Monitor.Exit(_lockObject);
                return;
            }
            // objectId is the project's server id. The image is linked to it as a reference
            // document.
            objectId = fileInfo.Oid;
            Monitor.Exit(_lockObject);

            // The login details are read after the lock has been released.
            var spaceUrl = _loginResponse.SpaceURL;
            var tenant = _loginResponse.Tenant;
            var currConnectedSpace = _currSelectedCollabSpace;

            // 1. To get ticket. First WS call to server. PUT call.
            var url1 = spaceUrl + $@"/resources/v1/modeler/documents/files/CheckinTicket?tenant={tenant}&e6w-lang=en&e6w-timezone=-330&xrequestedwith=xmlhttprequest";

            // Task.Run followed by Wait makes the request synchronous on this thread.
            var ticketResponseTask = Task.Run(() => PlatformWSCalls.SendRequest(url1, HttpMethod.Put, "application/json", null));
            ticketResponseTask.Wait();

            var ticketResponse = JsonConvert.DeserializeObject<Daldarix.Rendering.ApplicationLayer.Platform.CheckinTicketJSONData.Rootobject>(ticketResponseTask.Result);
            if (ticketResponse == null || !ticketResponse.success)
            {
                throw new PowerByException("WS call error - problem with PUT call");
            }

            // 2. Form Post.
            var dataElement = ticketResponse.data[0].dataelements;

            // Read the file to upload.
            FileStream fileStream;
            try
            {
                fileStream = new FileStream(filePathToUpload, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                throw new PowerByException("Exception in reading file");
            }

            // The whole image is read into memory for the multipart body.
            var fileContents = new byte[fileStream.Length];
            fileStream.Read(fileContents, 0, fileContents.Length);
            fileStream.Close();

            // Create the form data for post.
            var postParameters = new Dictionary<string, object>();
            var fileToUploadName = Path.GetFileName(filePathToUpload);
            var fileToUploadExtension = Path.GetExtension(fileToUploadName);
            // The ticket goes in under the parameter name the server returned, so this form field
            // name is not fixed.
            postParameters.Add(dataElement.ticketparamname, dataElement.ticket);

            // Guess the content type of a file.
            var contentType = GetContentTypeForUpload(fileToUploadExtension);
            // file_0 is the form field that carries the image bytes.
            postParameters.Add("file_0", new PlatformWSCalls.FileParameter(fileContents, fileToUploadName, contentType));

            var userAgent = "VisualizeUser";

            var receiptTask = Task.Run(() => PlatformWSCalls.MultipartFormDataPost(dataElement.ticketURL, userAgent, postParameters, null));
            receiptTask.Wait();

            var receipt = receiptTask.Result;

            // The receipt identifies the uploaded file in the final link request.
            if (string.IsNullOrEmpty(receipt))
            {
                throw new PowerByException("WS call error - Receipt is empty");
            }

            // 3. Third WS call to server. POST call.
            var url3 = spaceUrl + $@"/resources/v1/modeler/documents/?tenant={tenant}&e6w-lang=en&e6w-timezone=-330&xrequestedwith=xmlhttprequest";

            // The request follows the server's JSON shape: one data item, whose related data holds
            // one file entry.
            var checkinWithRelatedLinkJSONObj = new Daldarix.Rendering.ApplicationLayer.Platform.CheckinWithRefLink.Rootobject();
            checkinWithRelatedLinkJSONObj.csrf = new Daldarix.Rendering.ApplicationLayer.Platform.CheckinWithRefLink.Csrf();
            // The CSRF name and value from the ticket response are passed on with the final POST.
            checkinWithRelatedLinkJSONObj.csrf.name = ticketResponse.csrf.name;
            checkinWithRelatedLinkJSONObj.csrf.value = ticketResponse.csrf.value;
            checkinWithRelatedLinkJSONObj.data = new Daldarix.Rendering.ApplicationLayer.Platform.CheckinWithRefLink.Datum[1];
            checkinWithRelatedLinkJSONObj.data[0] = new Daldarix.Rendering.ApplicationLayer.Platform.CheckinWithRefLink.Datum();
            checkinWithRelatedLinkJSONObj.data[0].dataelements = new Daldarix.Rendering.ApplicationLayer.Platform.CheckinWithRefLink.Dataelements();
            checkinWithRelatedLinkJSONObj.data[0].dataelements.parentDirection = "from";
            // parentId is the project's server id, and the relationship name ties the new document
            // to it.
            checkinWithRelatedLinkJSONObj.data[0].dataelements.parentId = objectId;
            checkinWithRelatedLinkJSONObj.data[0].dataelements.parentRelName = "Reference Document";
            checkinWithRelatedLinkJSONObj.data[0].dataelements.title = Path.GetFileName(filePathToUpload);
            // tempId is a fresh GUID for this one request.
            checkinWithRelatedLinkJSONObj.data[0].tempId = Guid.NewGuid().ToString();
            checkinWithRelatedLinkJSONObj.data[0].relateddata = new Daldarix.Rendering.ApplicationLayer.Platform.CheckinWithRefLink.Relateddata();
            checkinWithRelatedLinkJSONObj.data[0].relateddata.files = new Daldarix.Rendering.ApplicationLayer.Platform.CheckinWithRefLink.File[1];
            checkinWithRelatedLinkJSONObj.data[0].relateddata.files[0] = new Daldarix.Rendering.ApplicationLayer.Platform.CheckinWithRefLink.File();
            checkinWithRelatedLinkJSONObj.data[0].relateddata.files[0].dataelements = new Daldarix.Rendering.ApplicationLayer.Platform.CheckinWithRefLink.Dataelements1();
            checkinWithRelatedLinkJSONObj.data[0].relateddata.files[0].dataelements.title = Path.GetFileName(filePathToUpload);
            // The receipt from the form post ties this document to the uploaded bytes.
            checkinWithRelatedLinkJSONObj.data[0].relateddata.files[0].dataelements.receipt = receipt;

            var json = JsonConvert.SerializeObject(checkinWithRelatedLinkJSONObj);
            // The security context must carry the "ctx::" prefix. It is added when the stored
            // collab space lacks it.
            var updatedCurrConnectedSpace = !currConnectedSpace.StartsWith("ctx::") ? "ctx::" + currConnectedSpace : currConnectedSpace;
            // For example, a stored "a.b.c" is sent as "ctx::a.b.c" in the query string.
            url3 = url3 + "&SecurityContext=" + updatedCurrConnectedSpace;

            // The JSON body is encoded as ASCII, so non-ASCII characters in file names become '?'.
            var content = Encoding.ASCII.GetBytes(json);
            var referenceLinkTask = Task.Run(() => PlatformWSCalls.SendRequest(url3, HttpMethod.Post, "application/json", content));
            referenceLinkTask.Wait();

            var referenceLinkResponse = JsonConvert.DeserializeObject<Daldarix.Rendering.ApplicationLayer.Platform.WSCalls.CheckinLinkWithRefLinkResponse.Rootobject>(referenceLinkTask.Result);

            if (referenceLinkResponse == null || !referenceLinkResponse.success)
            {
                throw new PowerByException("WS call error - problem with reference link");
            }
        }

        /// <summary>
        /// This returns true when there is no file name, or when the file exists only locally and
        /// is not obsolete. Callers use it to ask for a save first.
        /// </summary>
        private bool CheckForFileNotExistsAndShowDB(string fileName, string dir)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                var installFromContent = dir.ToUpper().Contains(_iec.VisualizeFilesCacheDirectory.ToUpper());
                var fileInfoForPrompt = _iec.GetFileInfo(fileName, dir, installFromContent, true);

                // A null info falls through to false, so a file the connector knows nothing about
                // is not treated as missing.
                if (fileInfoForPrompt != null && !fileInfoForPrompt.IsObsoleteFromServer && !fileInfoForPrompt.ExistsOnServer)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports whether the open project has a server copy. It returns false when the project is
        /// unsaved, the connector is offline or no info comes back.
        /// </summary>
        public bool CheckFileExistsInServer()
        {
            if (string.IsNullOrEmpty(_projectDocument.Filename) || !_iec.IsConnected())
            {
                return false;
            }

            var fileInfo = _iec.GetFileInfo(Path.GetFileName(_projectDocument.Filename), Path.GetDirectoryName(_projectDocument.Filename), true, false);
            if (fileInfo != null && fileInfo.ExistsOnServer)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A project with no info gives an empty list. Otherwise expand and download run
        /// synchronously on the calling thread, which for ProjectInitialized and pageReady is the
        /// dispatcher.
        /// </summary>
        private List<string> GetDependentFilesFromServer(string fileName, string dir)
        {
            var fileInfo = _iec.GetFileInfo(fileName, dir, true, false);
            if (fileInfo != null)
            {
                var dependentFilesDownloadDir = Path.Combine(_iec.VisualizeFilesCacheDirectory, "DependentFiles");

                // Expand and download are both run to get the local paths of the dependent CAD
                // files. The returned list is what goes into _swDependentFiles.
                var eInfo = _iec.CheckoutExpand(fileInfo.Oid, dir, dependentFilesDownloadDir);
                var cInfo = _iec.CheckoutDownload(eInfo);
                return cInfo.DependentFilePaths;
            }
            return new List<string>();
        }

        private bool IsMaturityStateWritable(string state)
        {
            // This returns true for "obsolete" or "released", ignoring case. ProcessReserve
            // refuses to reserve when it is true.
            return state.ToLower().Equals("obsolete") || state.ToLower().Equals("released");
        }

        /// <summary>
        /// Keeps the dependent list in step with the scene. When a removed data reference's import
        /// file is no longer used by any model, that file leaves the list and the panel is
        /// refreshed.
        /// </summary>
        private void ChangesReferenceRemoved(object sender, ReferenceRemovedEventArgs e)
        {
            if (!e.IsDataReference)
            {
                return;
            }

            if (!Dispatcher.CheckAccess())
            {
                // Re-posted to the dispatcher with the original arguments.
                Dispatcher.BeginInvoke((EventHandler<ReferenceRemovedEventArgs>)ChangesReferenceRemoved, new[] { sender, e });
                return;
            }

            Monitor.Enter(_lockObject);
            try
            {
                // Only model instances carry an import path. Other referents give null and are
                // ignored.
                var importFilePath = (e.Referent as IModelInstanceDataModel)?.ImportFilePath;
                if (!string.IsNullOrEmpty(importFilePath)
                    && _swDependentFiles.Contains(importFilePath))
                {
                    var projectCurrents = _viewContext.Get<IProjectCurrents>();
                    // A dependent file is dropped only when no model in the current set still uses
                    // that import path.
                    if ((projectCurrents != null)
                        && (projectCurrents.CurrentModelSet != null)
                        && !(projectCurrents.CurrentModelSet.Models.Where(x => x.ImportFilePath == importFilePath).Any()))
                    {
                        _swDependentFiles.Remove(importFilePath);
                        _mySessionController.UpdateMySession(_projectDocument.Filename, _swDependentFiles, false);
                    }
                }
            }
            catch (PowerByException)
            {
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Shows the cache options dialog seeded with the saved limit. It also offers a command
        /// that empties the cache folder after a yes/no prompt.
        /// </summary>
        public void ShowCacheWindow()
        {
            _optionsViewModel.MaximumCacheStorage = _userSettings.MaximumCacheStorage;

            var cacheOptionsWindow = new CacheOptionsWindow
            {
                DataContext = _optionsViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Owner = Application.Current.MainWindow,
                Width = _optionsViewModel.ProductSettings.License.Is3DxWorks ? 400 : 600,
                CommandBindings = { new CommandBinding(MainCommands.ResetCacheData, (sender, e) =>
                {
                    // Marking the command handled stops it from routing further.
                    e.Handled = true;
                    if (_notifications.Show(PowerByResource.Delete_Cache_Warn, NotificationButtons.YesNo, NotificationTypes.GenericWarning) == NotificationResult.Yes)
                    {
                        try
                        {
                            // The same deletion as on window close, but failures are reported to
                            // the user here.
                            var cacheFiles = Directory.GetFiles(_optionsViewModel.DefaultCachePath);
                            foreach (var cacheFile in cacheFiles)
                            {
                                File.Delete(cacheFile);
                            }

                            var cacheFolders = Directory.GetDirectories(_optionsViewModel.DefaultCachePath);
                            foreach (var cacheFolder in cacheFolders)
                            {
                                Directory.Delete(cacheFolder, true);
                            }
                        }
                        catch (Exception)
                        {
                            _notifications.Show(PowerByResource.Delete_Cache_Error, NotificationButtons.Ok, NotificationTypes.GenericError);
                        }
                        finally
                        {
                            // Usage figures are refreshed whether or not deletion succeeded.
                            _optionsViewModel.RaisePropertyChanged("CacheStorageUsedPercentage");
                            _optionsViewModel.RaisePropertyChanged("CurrentCacheStorage");
                        }
                    }
                }) }

            };

            if (cacheOptionsWindow.ShowDialog() == true)
            {
                // The new limit is kept only when the dialog is confirmed.
                _userSettings.MaximumCacheStorage = _optionsViewModel.MaximumCacheStorage;
            }
        }

        /// <summary>
        /// Rewrites the platform panel's entry in the saved dock layout XML, so the layout file
        /// records its size, position and state. It removes the old entry and builds a fresh
        /// DockableContent. Depending on the panel's current state, that entry goes into a docked
        /// pane, a floating window or the hidden list.
        /// </summary>
        private void SavePlatformLayout(System.Windows.Point point)
        {
            var mainWindow = _mainWindowController.Window;
            var docLayoutFilePath = Path.Combine(_userApplicationDataFolders.ProductFolder, "InterfaceLayout.xml");

            // With no saved layout file, nothing is written.
            if (!File.Exists(docLayoutFilePath))
            {
                return;
            }

            var xd = new XmlDocument();
            xd.Load(docLayoutFilePath);
            var dockableContentList = xd.GetElementsByTagName("DockableContent");

            // Any existing platformPanel entry is removed together with its pane, or its floating
            // window, before a fresh entry reflecting the current state is written.
            foreach (XmlNode item in dockableContentList)
            {
                // Each branch breaks right after its removal, so the live node list is not walked
                // again after it changes.
                if (item.Attributes["Name"].Value.Equals("platformPanel"))
                {
                    var dockablePaneNode = item.ParentNode;
                    if (dockablePaneNode.Name.Equals("DockablePane"))
                    {
                        var floatingWindowNode = dockablePaneNode.ParentNode;
                        if (floatingWindowNode.Name.Equals("FloatingWindow"))
                        {
                            // A panel inside a floating window removes the whole FloatingWindow
                            // node, not just its pane.
                            floatingWindowNode.ParentNode.RemoveChild(dockablePaneNode.ParentNode);
                            break;
                        }
                        floatingWindowNode.RemoveChild(dockablePaneNode);
                        break;
                    }
                    // A DockableContent that is not inside a DockablePane is removed on its own.
                    item.ParentNode.RemoveChild(item);
                    break;
                }
            }

            var dockableContentNode = xd.CreateElement("DockableContent");
            dockableContentNode.SetAttribute("State", "Docked");
            dockableContentNode.SetAttribute("Anchor", "Left");
            dockableContentNode.SetAttribute("Height", _platformSize.Height.ToString());
            dockableContentNode.SetAttribute("Width", _platformSize.Width.ToString());
            dockableContentNode.SetAttribute("ChildIndex", "0");
            dockableContentNode.SetAttribute("AutoHide", "false");
            dockableContentNode.SetAttribute("Name", "platformPanel");
            // FloatingWindowSize is written in every state, not only when floating.
            dockableContentNode.SetAttribute("FloatingWindowSize", new StringConverter().ConvertToInvariantString(mainWindow.PlatformPanel.FloatingWindowSize));

            if (mainWindow.PlatformPanel.State == DockableContentState.Docked)
            {
                var dockablePaneNode = xd.CreateElement("DockablePane");
                dockablePaneNode.SetAttribute("Anchor", "Left");
                dockablePaneNode.SetAttribute("EffectiveSize", new SizeConverter().ConvertToInvariantString(_platformSize));
                dockablePaneNode.SetAttribute("ResizeHeight", "*");
                // The docked pane width is the panel width plus 2. For example, a 300 wide panel
                // gives 302.
                dockablePaneNode.SetAttribute("ResizeWidth", (_platformSize.Width + 2).ToString());
                dockablePaneNode.AppendChild(dockableContentNode);

                // The first DocumentPanePlaceHolder element is used as the anchor.
                var rootBodyNode = xd.GetElementsByTagName("DocumentPanePlaceHolder");
                // The docked pane is inserted just before the document placeholder, which places
                // it on the left.
                rootBodyNode[0].ParentNode.InsertBefore(dockablePaneNode, rootBodyNode[0]);
            }
            else if (mainWindow.PlatformPanel.State == DockableContentState.FloatingWindow)
            {
                var floatWindowNode = xd.CreateElement("FloatingWindow");
                floatWindowNode.SetAttribute("Height", mainWindow.PlatformPanel.FloatingWindowSize.Height.ToString());
                floatWindowNode.SetAttribute("Width", mainWindow.PlatformPanel.FloatingWindowSize.Width.ToString());
                // The floating position comes from the docking controller at close time.
                floatWindowNode.SetAttribute("Left", point.X.ToString());
                floatWindowNode.SetAttribute("Top", point.Y.ToString());
                floatWindowNode.SetAttribute("IsDockableWindow", "true");

                var dockablePaneNode = xd.CreateElement("DockablePane");
                dockablePaneNode.SetAttribute("Anchor", "Left");
                dockablePaneNode.SetAttribute("EffectiveSize", new SizeConverter().ConvertToInvariantString(mainWindow.PlatformPanel.FloatingWindowSize));
                dockablePaneNode.SetAttribute("ResizeHeight", "*");
                dockablePaneNode.SetAttribute("ResizeWidth", "*");
                dockablePaneNode.AppendChild(dockableContentNode);

                floatWindowNode.AppendChild(dockablePaneNode);
                // The floating window is appended under the first Windows element.
                xd.GetElementsByTagName("Windows")[0].AppendChild(floatWindowNode);
            }
            else if (mainWindow.PlatformPanel.State == DockableContentState.Hidden)
            {
                // A hidden panel keeps only its content entry, with no pane around it.
                xd.GetElementsByTagName("Hidden")[0].AppendChild(dockableContentNode);
            }

            xd.Save(docLayoutFilePath);
        }

        private void AttachUndoRedoHandlers()
        {
            // Attach and detach must stay paired. Attaching twice would double each undo/redo
            // notification.
            _mySessionController.DocumentModified += DocumentModified;
            _undoRedoManager.CommandDone += _mySessionController.CommandDone;
            _undoRedoManager.CommandUndone += _mySessionController.CommandUndone;
        }

        /// <summary>
        /// Undoes exactly the three subscriptions made by AttachUndoRedoHandlers.
        /// </summary>
        private void DetachUndoRedoHandlers()
        {
            _mySessionController.DocumentModified -= DocumentModified;
            _undoRedoManager.CommandDone -= _mySessionController.CommandDone;
            _undoRedoManager.CommandUndone -= _mySessionController.CommandUndone;
        }

        /// <summary>
        /// Opens a modal browser on the lifecycle page, lists the object with its name and
        /// revision, and returns the id the user picks, or an empty string. The page-load handler
        /// rewrites the address to the selector widget. The relay handler fills the list and
        /// captures the choice before closing the window.
        /// </summary>
        private string ShowRevisionBrowser(string phID, string name, string revision)
        {
            var selectedPhID = string.Empty;
            WindowBase revWnd = null;
            ChromiumWebBrowser revBrowser = null;
            // The page address is built from the login response's space address.
            var revisionBrowserURL = _loginResponse.SpaceURL + "/webapps/ENOBaseLifeCycleWintop/ENOBaseLifeCycleWintop.html?enoviatenant=OnPremise";
            var revisionBrowser = new BoundObject(revisionBrowserURL, _productSettings.ExeName);
            revisionBrowser.RelayMessage += handleMessage;

            revBrowser = (ChromiumWebBrowser)revisionBrowser.Browser;
            revBrowser.FrameLoadEnd += revBrowser_FrameLoadEnd;

            revBrowser.Margin = new Thickness(5, 0, 5, 15);

            revWnd = new WindowBase
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Owner = Application.Current.MainWindow,
                ShowMaximizeButton = false,
                ShowMinimizeButton = false,
                Title = PowerByResource.ReplaceByRevision,
                Height = 500,
                Width = 600
            };

            revWnd.Content = revBrowser;
            // ShowDialog blocks until handleMessage or the user closes the window.
            revWnd.ShowDialog();
            revisionBrowser.RelayMessage -= handleMessage;
            // The bound browser object is disposed once the dialog has closed.
            revisionBrowser.Dispose();
            revisionBrowser = null;
            return selectedPhID;

            void handleMessage(object sender, RelayedMessageEventArgs e)
            {
                // Relay messages arrive off the UI thread, and selectedPhID is read after
                // ShowDialog returns.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke((System.EventHandler<RelayedMessageEventArgs>)handleMessage, new[] { sender, e });
                    return;
                }
                var action = e.Parameters[0];
                if (action.Equals("notifText=pageLoaded"))
                {
                    // InitMap and addItem run in one script call, InitMap first.
                    var initScript = "InitMap('" + _loginResponse.SpaceURL + "');";
                    var escapedName = name?.Replace("\\", "\\\\").Replace("'", "\\'");
                    // The name is escaped for a single-quoted JavaScript string. phID and revision
                    // are inserted as they are.
                    var addItemScript = "addItem('" + phID + "', 'component " + escapedName + " " + revision + "');";
                    revisionBrowser.Browser.ExecuteScriptAsync(initScript + addItemScript);
                }
                else if (action.Contains("onCtxMenuClick={\"action\":\"OK\",\"objectIds\":["))
                {
                    var startIndex = action.IndexOf("[");
                    var index = action.IndexOf("]");
                    // This takes the id between the quotes inside the first [...]. For example,
                    // with '[' at 10 and ']' at 16, it starts at 12 and takes 16-2-12+1 = 3
                    // characters, 12 to 14.
                    selectedPhID = action.Substring(startIndex + 2, index - 2 - (startIndex + 2) + 1);
                    // Closing the window ends ShowDialog, and the method then returns
                    // selectedPhID.
                    revWnd.Close();
                }
                else if (action.Contains("onCtxMenuClick={\"action\":\"Cancel\",\"objectIds\":["))
                {
                    revWnd.Close();
                }
            }

            void revBrowser_FrameLoadEnd(object s, EventArgs args)
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke((System.EventHandler)revBrowser_FrameLoadEnd, new[] { s, args });
                    return;
                }
                // The handler is removed first because Load below raises FrameLoadEnd again.
                revBrowser.FrameLoadEnd -= revBrowser_FrameLoadEnd;
                // Slashes in the widget query are written as "#47;".
                var hash = "?widget=DS/LifecycleWebInWinSelectorWidget/LifecycleWebInWinSelectorWidget".Replace("/", "#47;");
                // The server address is added as another '?'-separated option, with its slashes
                // rewritten the same way.
                var serverURL = "?serverurl=" + _loginResponse.SpaceURL;
                // The options ask for single selection of any revision, with OK and Cancel sent
                // back as commands that handleMessage recognises.
                var widgetOptions = "?widgetoption_OnOkFireCommand=OK?widgetoption_OnCancelFireCommand=Cancel?widgetoption_ActiveObjectSelectable=false?widgetoption_SelectAnyRevison=true?widgetoption_Multiselect=false";
                var revisionBrowserAddress = revBrowser.Address + hash + serverURL.Replace("/", "#47;") + widgetOptions;
                // Loading the new address fires the page-load event again, and the handler was
                // detached above before that can happen.
                revBrowser.Load(revisionBrowserAddress);
            }
        }

        /// <summary>
        /// Opens a modal search page in the dashboard. The user filters by type and picks one
        /// object, which is checked out when the window is confirmed. importMode only changes the
        /// window's title and its IsForImport flag.
        /// </summary>
        public void LaunchSearchApp(bool importMode)
        {
            string phID = null;
            SearchAppWindow appWnd = null;
            // The dashboard address comes from the login response.
            var appBrowserURL = _loginResponse.DashboardURL + "/?addinmode=solidworks&lockedapp=true&activeLargeView/#app:X3DSEAR_AP";
            var appBrowser = new BoundObject(appBrowserURL, _productSettings.ExeName);
            appBrowser.RelayMessage += handleMessage;
            var browser = (ChromiumWebBrowser)appBrowser.Browser;
            appWnd = new SearchAppWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Owner = Application.Current.MainWindow,
                ShowMaximizeButton = false,
                ShowMinimizeButton = false,
                IsForImport = importMode,
                Title = importMode ? PowerByResource.PM_Import : PowerByResource.PM_Open
            };
            // Open stays disabled until the page reports a selection that has an object id.
            appWnd.OpenButton.IsEnabled = false;
            appWnd.MainGrid.Children.Add(browser);
            // All three type buttons share one handler, which rebuilds the search filter from the
            // current check states.
            appWnd.VizButton.Click += OnVizButtonClick;
            appWnd.SldPrtButton.Click += OnVizButtonClick;
            appWnd.SldAsmButton.Click += OnVizButtonClick;
            if (appWnd.ShowDialog() == true)
            {
                // phID holds the last object id reported by the search page's selection message.
                ProcessCheckout(phID, String.Empty, false);
            }

            var searchWindow = appWnd as SearchAppWindow;
            if (searchWindow != null)
            {
                searchWindow.VizButton.Click -= OnVizButtonClick;
                searchWindow.SldPrtButton.Click -= OnVizButtonClick;
                searchWindow.SldAsmButton.Click -= OnVizButtonClick;
            }

            // Unsubscribed and disposed after the dialog, whether or not it was confirmed.
            appBrowser.RelayMessage -= handleMessage;
            appBrowser.Dispose();

            void handleMessage(object sender, RelayedMessageEventArgs e)
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke((System.EventHandler<RelayedMessageEventArgs>)handleMessage, new[] { sender, e });
                    return;
                }

                var action = e.Parameters[0];
                if (action.Contains("search_ready"))
                {
                    // On search_ready two messages go to the page from the same filter object:
                    // RegisterContext first, then InContextSearch.
                    var searchFilter = new SearchFilter()
                    {
                        Event = "RegisterContext"
                    };

                    var json = JsonConvert.SerializeObject(searchFilter);
                    appBrowser.ExecuteScript(this, new RelayedMessageEventArgs(new[] { json }));

                    searchFilter.Event = "InContextSearch";
                    json = JsonConvert.SerializeObject(searchFilter);
                    appBrowser.ExecuteScript(this, new RelayedMessageEventArgs(new[] { json }));
                }
                else if (action.Contains("selection"))
                {
                    if (action.Contains("objectId"))
                    {
                        // This skips "objectId" (8 characters) plus the 3 characters '":"' to
                        // reach the value. For example, 'objectId":"X1"' starts at X1.
                        var phIDStart = action.IndexOf("objectId") + 11;
                        // The id ends at the next double quote after its start.
                        var phIDIndex = action.Substring(phIDStart).IndexOf("\"") + phIDStart;
                        phID = action.Substring(phIDStart, phIDIndex - phIDStart);
                        appWnd.OpenButton.IsEnabled = true;
                    }
                    else
                    {
                        // A selection without an object id disables Open again, but phID keeps its
                        // last value.
                        appWnd.OpenButton.IsEnabled = false;
                    }
                }
            }

            void OnVizButtonClick(object sender, RoutedEventArgs e)
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke((RoutedEventHandler)OnVizButtonClick, new[] { sender, e });
                    return;
                }

                var searchAppWindow = (SearchAppWindow)appWnd;
                var searchFilter = new SearchFilter();
                // The tenant comes from the login response.
                searchFilter.Content.Tenant = _loginResponse.Tenant;
                // Part and assembly filters combine into one precondition. The Visualize filter is
                // OR-ed on, or stands alone when no CAD type is checked.
                if (searchAppWindow.SldprtChecked && searchAppWindow.SldasmChecked)
                {
                    searchFilter.Content.PreCond = "((ds6w_58_cadmaster:SOLIDWORKS) AND (flattenedtaxonomies:types/VPMReference) AND ([ds6w:kind]:XCADExtension))";
                }
                else if (searchAppWindow.SldasmChecked)
                {
                    searchFilter.Content.PreCond = "((ds6w_58_cadmaster:SOLIDWORKS) AND (flattenedtaxonomies:types/VPMReference) AND ([ds6w:kind]:XCADExtension AND NOT [ds6w:kind]:3DPart))";
                }
                else if (searchAppWindow.SldprtChecked)
                {
                    searchFilter.Content.PreCond = "((ds6w_58_cadmaster:SOLIDWORKS) AND (flattenedtaxonomies:types/VPMReference) AND ([ds6w:kind]:3DPart))";
                }

                // With none of the three boxes checked, PreCond keeps whatever a new SearchFilter
                // holds.
                if (searchAppWindow.VizChecked)
                {
                    if (searchAppWindow.SldprtChecked || searchAppWindow.SldasmChecked)
                    {
                        searchFilter.Content.PreCond += " OR ((ds6w_58_cadmaster:VISUALIZE) AND (flattenedtaxonomies:types/XCADNonPSBaseRepReference))";
                    }
                    else
                    {
                        searchFilter.Content.PreCond = "(ds6w_58_cadmaster:VISUALIZE) AND (flattenedtaxonomies:types/XCADNonPSBaseRepReference)";
                    }
                }
                // Only the Content part is serialised and handed to the page.
                var json = JsonConvert.SerializeObject(searchFilter.Content);
                var script = "require(['DS/SNInfraUX/SearchCom'], function(SearchCom) {";
                // A random socket id for the search channel, taken as the hex digits after the
                // first.
                script += "var socket_id = Math.floor((1 + Math.random()) * 0x10000).toString(16).substring(1);";
                script += "var searchcom_socket = SearchCom.createSocket({socket_id: socket_id,widgetId: socket_id});";
                script += "searchcom_socket.dispatchEvent('UpdateInContextSearch'," + json + ");";
                script += "})";
                // The script runs asynchronously in the main frame of the search browser.
                browser.GetMainFrame().ExecuteJavaScriptAsync(script);
            }
        }

        /// <summary>
        /// Click handler for the save dialog's bookmark button. It shows a modal folder browser. On
        /// Apply, it adds the chosen folder id to _selectedBookmarkIDs and the folder label to the
        /// button text and tooltip.
        /// </summary>
        private void LaunchBookmarkApp(object sender, RoutedEventArgs e)
        {
            string selectedFolderID = null;
            string selectedBookmark = null;
            BookmarkEditorWindow bEditWnd = null;
            var appBrowserURL = _loginResponse.DashboardURL + "/?addinmode=solidworks&lockedapp=true&activeLargeView/#app:ENOFOL3_AP";
            var appBrowser = new BoundObject(appBrowserURL, _productSettings.ExeName);
            appBrowser.RelayMessage += handleMessage;

            bEditWnd = new BookmarkEditorWindow
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            bEditWnd.ApplyButton.IsEnabled = false;
            bEditWnd.MainGrid.Children.Add((ChromiumWebBrowser)appBrowser.Browser);
            if (bEditWnd.ShowDialog() == true)
            {
                // A folder already in the list is not added again, and the button text stays
                // unchanged.
                if (!_selectedBookmarkIDs.Contains(selectedFolderID))
                {
                    _selectedBookmarkIDs.Add(selectedFolderID);

                    // sender is the bookmark button, and its DataContext is the save view model
                    // set in ProcessSave.
                    var btn = (System.Windows.Controls.Button)sender;
                    var viewModel = (PlatformSaveViewModel)btn.DataContext;
                    if (viewModel.BookmarkButtonText.Equals(PowerByResource.PM_Add_Bookmark_Button))
                    {
                        // The first folder replaces the placeholder label, and later ones are
                        // appended after a comma. For example, "A" then "B" gives "A, B".
                        viewModel.BookmarkButtonText = selectedBookmark;
                    }
                    else
                    {
                        viewModel.BookmarkButtonText = viewModel.BookmarkButtonText + ", " + selectedBookmark;
                    }
                    btn.ToolTip = viewModel.BookmarkButtonText.Equals(PowerByResource.PM_Add_Bookmark_Button) ? PowerByResource.PM_Add_Bookmark_Tooltip : viewModel.BookmarkButtonText;
                }
            }
            appBrowser.RelayMessage -= handleMessage;
            appBrowser.Dispose();

            void handleMessage(object o, RelayedMessageEventArgs args)
            {
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.BeginInvoke((System.EventHandler<RelayedMessageEventArgs>)handleMessage, new[] { o, args });
                    return;
                }

                var action = args.Parameters[0];
                // Both keys must appear in the message before any parsing starts.
                if (action.Contains("FolderID") && action.Contains("FolderLabel"))
                {
                    int from = action.IndexOf("FolderLabel");
                    // This skips "FolderLabel" (11 characters) plus '":"' (3 characters). The
                    // character at +13 is the opening quote, which confirms a string value.
                    string temp = action.Substring(from + 14);
                    int to = temp.IndexOf("\"");
                    // The label runs up to the next double quote. For example,
                    // "FolderLabel":"Docs", yields Docs.
                    selectedBookmark = temp.Substring(0, to);

                    from = action.IndexOf("FolderID");
                    // This skips "FolderID" (8) plus '":"' (3). The check at +10 likewise requires
                    // a quoted value.
                    temp = action.Substring(from + 11);
                    to = temp.IndexOf("\"");
                    selectedFolderID = temp.Substring(0, to);

                    // Apply is enabled only when both values are quoted strings.
                    if (action[action.IndexOf("FolderLabel") + 13].Equals('"'))
                    {
                        if (action[action.IndexOf("FolderID") + 10].Equals('"'))
                        {
                            bEditWnd.ApplyButton.IsEnabled = true;
                            return;
                        }
                    }

                    bEditWnd.ApplyButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Raised by the publish page handler when a community is chosen, with "0" as published and
        /// an empty title and description.
        /// </summary>
        public delegate void PublishEvent(string communityID, string published, string title, string description, Dictionary<string, KeyValuePair<string, int>> publishStatusData, string filePathToUpload);

        /// <summary>
        /// Receives whether every tracked upload has finished, together with the current status
        /// map.
        /// </summary>
        public delegate void ResponseStatusEvent(bool processedAllPublishItems, Dictionary<string, KeyValuePair<string, int>> publishStatusData);

        /// <summary>
        /// Shows a modal publishing page. When the page reports a chosen community, publishEvent is
        /// raised with the file path. Each later response updates publishStatusData, and the window
        /// closes on cancel or when no upload is still pending.
        /// </summary>
        public void Show3DSwymBrowser(PublishEvent publishEvent, ResponseStatusEvent responseStatusEvent, string filePathToUpload)
        {
            var publishStatusData = new Dictionary<string, KeyValuePair<string, int>>();
            // The page address comes from the login response.
            var browserUrl = _loginResponse.SwymURL + "/?page=sharefromcatiadev";
            var swymBoundObject = new BoundObject(browserUrl, _productSettings.ExeName);
            // Kept in a field because UploadImageTo3DSwym later runs script in this same browser.
            _swymBrowser = (ChromiumWebBrowser)swymBoundObject.Browser;
            swymBoundObject.RelayMessage += handleMessage;

            _swymWindow = new WindowBase
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Owner = Application.Current.MainWindow,
                Title = RenderingOptionsResource.ROVM_Publish_to_3DSwym_Title,
                Content = _swymBrowser,
                Width = 580,
                Height = 501,
                ResizeMode = ResizeMode.NoResize,
                Background = Brushes.White
            };

            // The injection script is attached before ShowDialog blocks, so it runs when the page
            // finishes loading.
            _swymBrowser.LoadingStateChanged += swymBrowserLoadingStateChanged;
            _swymWindow.ShowDialog();

            void handleMessage(object sender, RelayedMessageEventArgs e)
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke((System.EventHandler<RelayedMessageEventArgs>)handleMessage, new[] { sender, e });
                    return;
                }

                var action = e.Parameters[0];

                if (action.Contains("community_id"))
                {
                    // A community selection message is parsed for its community_id.
                    var uploadingMessage = JsonConvert.DeserializeObject<Daldarix.Rendering.ApplicationLayer.Platform.WSCalls.SwymPublishUIResponseJSONData.PublishResponseJSONData.Rootobject>(action);
                    publishEvent?.Invoke(uploadingMessage.community_id, "0", string.Empty, string.Empty, publishStatusData, filePathToUpload);
                }
                else
                {
                    if (action == "CancelShare")
                    {
                        // Cancel unsubscribes, disposes the browser and closes the window without
                        // raising responseStatusEvent.
                        swymBoundObject.RelayMessage -= handleMessage;
                        _swymBrowser.Dispose();
                        _swymWindow.Close();
                        return;
                    }

                    // Any other message is parsed as a publish response with containerId and
                    // success.
                    var response = JsonConvert.DeserializeObject<Daldarix.Rendering.ApplicationLayer.Platform.WSCalls.SwymPublishUIResponseJSONData.SwymPublishResponseJSONData.Rootobject>(action);

                    // Status values are -1 while uploading, 1 when created and 0 when failed. The
                    // entry whose community id matches the response's container id is updated.
                    foreach (var publishStatusItem in publishStatusData)
                    {
                        var publishingValue = publishStatusItem.Value;
                        // The dictionary is keyed by file path, and the value's Key holds the
                        // community id, which is matched against containerId. Only the first match
                        // is updated.
                        if (publishingValue.Key == response.containerId)
                        {
                            publishStatusData[publishStatusItem.Key] = new KeyValuePair<string, int>(publishingValue.Key, response.success ? 1 : 0);
                            break;
                        }
                    }

                    if (!response.success)
                    {
                        Log.Error("Post to 3DSwm failed due to Errorcannotloadyourmedia or Errormissingparameters or Errorcannotsaveyourcontent.");
                    }

                    // The window closes once no entry is still at -1.
                    var isUploading = publishStatusData.Values.ToList().Exists(x => x.Value == -1);

                    if (!isUploading)
                    {
                        swymBoundObject.RelayMessage -= handleMessage;
                        _swymBrowser.Dispose();
                        _swymWindow.Close();
                    }

                    // For example, with two uploads at -1 and a success for one, the other stays
                    // -1, so isUploading is true and the caller receives false.
                    responseStatusEvent?.Invoke(!isUploading, publishStatusData);
                }
            }

            void swymBrowserLoadingStateChanged(object sender, LoadingStateChangedEventArgs args)
            {
                // The script runs after each load that finishes.
                if (!args.IsLoading)
                {
                    // This script polls every 100 ms until the publish view exists. It then
                    // switches the view to event mode and forwards upload, creation and cancel
                    // events back through pelbetec.sendString.
                    const string script = "(function(){\n" +
                                                "var\u00A0pollForPublishView\u00A0=\u00A0setInterval(function\u00A0()\u00A0{\n" +
                                                "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0if (publishView && publishView._mode!=\'jsevent\') {\n" +
                                                "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0    clearInterval(pollForPublishView);\n" +
                                                "            publishView._mode\u00A0=\u00A0\'jsevent\';\n" +
                                                "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0    publishView.addEvent(\'StartUpload\',\u00A0function\u00A0(dataToUpload)\u00A0{\n" +
                                                "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0    pelbetec.sendString(dataToUpload)\n" +
                                                "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0    });\n" +
                                                "            publishView.addEvent(\'ContentCreated\',\u00A0function\u00A0(dataToUpload)\u00A0{\n" +
                                                "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0    pelbetec.sendString(dataToUpload)\n" +
                                                "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0    });\n" +
                                                "            publishView.addEvent(\'CancelShare\',\u00A0function\u00A0(dataToUpload)\u00A0{\n" +
                                                "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0    pelbetec.sendString(\'CancelShare\')\n" +
                                                "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0    });\n" +
                                                "        }\n" +
                                                "},\u00A0100);\u00A0            \n" +
                                                "                })()";

                    // Runs asynchronously in the main frame and returns before the publish view
                    // appears.
                    _swymBrowser.GetMainFrame().ExecuteJavaScriptAsync(script);
                }
            }
        }

        /// <summary>
        /// Uploads an image to the chosen community. It fetches a CSRF token, then posts the file
        /// with a title and description when present. It records the upload as pending in
        /// publishStatusData and asks the open publish page to create content from the new media
        /// id.
        /// </summary>
        public void UploadImageTo3DSwym(string communityID, string published, string title, string description, string filePathToUpload, Dictionary<string, KeyValuePair<string, int>> publishStatusData)
        {
            var tokenCallPath = "/api/index/tk";
            var uploadCallPath = "/api/media/add";

            var url = _loginResponse.SwymURL + tokenCallPath;

            // A blocking GET for the token, using the same synchronous pattern as the other web
            // calls.
            var getTokenTask = Task.Run(() => PlatformWSCalls.SendRequest(url, HttpMethod.Get, "application/json", null));
            getTokenTask.Wait();
            var swymGetTokenResponse = getTokenTask.Result;
            var swymGetTokenResponseJSONObj = JsonConvert.DeserializeObject<Daldarix.Rendering.ApplicationLayer.Platform.WSCalls.SwymPublishUIResponseJSONData.GetTokenResponseJSONData.Rootobject>(swymGetTokenResponse);
            // The server token is sent back as the CSRF header on the media upload.
            var csrfToken = swymGetTokenResponseJSONObj.result.ServerToken;

            url = _loginResponse.SwymURL + uploadCallPath;

            var fileStream = new FileStream(filePathToUpload, FileMode.Open, FileAccess.Read);
            var fileContents = new byte[fileStream.Length];
            fileStream.Read(fileContents, 0, fileContents.Length);
            fileStream.Close();

            var postParameters = new Dictionary<string, object>();
            postParameters.Add("community_id", communityID);
            postParameters.Add("published", published);
            // is_illustration is sent as "1" with every upload.
            postParameters.Add("is_illustration", "1");
            // An empty title or description is left out of the form.
            if (!string.IsNullOrEmpty(title))
            {
                postParameters.Add("title", title);
            }

            if (!string.IsNullOrEmpty(description))
            {
                postParameters.Add("description", description);
            }

            var fileToUploadName = Path.GetFileName(filePathToUpload);
            var fileExtension = Path.GetExtension(fileToUploadName);
            var contentType = GetContentTypeForUpload(fileExtension);
            postParameters.Add("userFile", new PlatformWSCalls.FileParameter(fileContents, fileToUploadName, contentType));

            var userAgent = "VisualizeUser";

            // The token travels as a request header, not as a form field.
            var headers = new Dictionary<string, string> { { "X-DS-SWYM-CSRFTOKEN", csrfToken } };

            var swymPostResponse = Task.Run(() => PlatformWSCalls.MultipartFormDataPost(url, userAgent, postParameters, headers));
            swymPostResponse.Wait();
            swymGetTokenResponse = swymPostResponse.Result;
            // An empty post response leaves publishStatusData unchanged and throws nothing.
            if (!string.IsNullOrEmpty(swymGetTokenResponse))
            {
                var swymPostResponseJSONObj = JsonConvert.DeserializeObject<Daldarix.Rendering.ApplicationLayer.Platform.WSCalls.SwymPublishUIResponseJSONData.SwymPostResponseJSONData.Rootobject>(swymGetTokenResponse);
                if (swymPostResponseJSONObj.success)
                {
                    // The entry is marked -1 (uploading) until the browser reports ContentCreated
                    // for this community.
                    publishStatusData[filePathToUpload] = new KeyValuePair<string, int>(swymPostResponseJSONObj.result.community_id, -1);

                    var idMedia = swymPostResponseJSONObj.result.mediaUploaded.id_media;
                    // The media id is passed to the page's createContent function. The page's
                    // ContentCreated event then reports back through the relay handler in
                    // Show3DSwymBrowser.
                    var script = string.Format("createContent(\'{0}\');", idMedia);

                    _swymBrowser.GetMainFrame().ExecuteJavaScriptAsync(script);
                }
                else
                {
                    throw new PowerByException("3DSwym POST API call failed");
                }
            }
        }

        /// <summary>
        /// Maps an image extension to the MIME type used for the multipart file part.
        /// </summary>
        private string GetContentTypeForUpload(string fileExtension)
        {
            var contentType = string.Empty;
            // Extensions are matched case-sensitively, so ".JPG" falls to octet-stream.
            switch (fileExtension)
            {
                case ".jpg":
                    contentType = "image/jpeg";
                    break;
                case ".png":
                    contentType = "image/png";
                    break;
                case ".tif":
                    contentType = "image/tiff";
                    break;
                case ".bmp":
                    contentType = "image/bmp";
                    break;
                case ".svg":
                    contentType = "image/svg+xml";
                    break;
                case ".gif":
                    contentType = "image/gif";
                    break;
                default:
                    contentType = "application/octet-stream";
                    break;
            }

            return contentType;
        }

        /// <summary>
        /// Reloads only those dependent CAD files that were written more recently than the project
        /// file.
        /// </summary>
        private void UpdateDependentFilesByTimeStamp()
        {
            // Builds reload data for every dependent. The filter below keeps a subset of it.
            var reloadedData = _documentViewModel.GetReloadableData(_swDependentFiles, true);

            var filesToReload = new Daldarix.Rendering.ApplicationLayer.ViewModels.DocumentViewModel.ReloadableData();
            var projFile = new System.IO.FileInfo(_projectDocument.Filename);
            foreach (var file in reloadedData.ImportFiles)
            {
                // Only dependents whose last write is at least 1 second newer than the project
                // file are reloaded. For example, a project saved at 10:00:00 reloads a part
                // written at 10:00:01.
                if (new System.IO.FileInfo(file.Filename).LastWriteTime.Subtract(projFile.LastWriteTime).TotalSeconds >= 1)
                {
                    filesToReload.ImportFiles.Add(file);
                }
            }

            if (filesToReload.ImportFiles.Any())
            {
                // The same context lookup as the reload-from-server path.
                var firstMainDocumentContext = _viewContext.FindAllAncestorsInclusive<IMainDocumentContext>().First();
                filesToReload.Reload(firstMainDocumentContext, _documentViewModel);
            }
        }

        public ProjectDragDropHandler ViewportProjectDragDropHandler
        {
            get
            {
                return _viewportProjectDragDropHandler;
            }
            set
            {
                // The old handler is unsubscribed so each drag-drop source drives TryToOpenFile
                // only once. The new value must not be null.
                if (_viewportProjectDragDropHandler != null)
                {
                    _viewportProjectDragDropHandler.DropFile -= TryToOpenFile;
                }
                _viewportProjectDragDropHandler = value;
                _viewportProjectDragDropHandler.DropFile += TryToOpenFile;
            }
        }

        /// <summary>
        /// The same subscription swap as the viewport property, for files dropped on the welcome
        /// view.
        /// </summary>
        public ProjectDragDropHandler WelcomeViewProjectDragDropHandler
        {
            get
            {
                return _welcomeViewProjectDragDropHandler;
            }
            set
            {
                if (_welcomeViewProjectDragDropHandler != null)
                {
                    _welcomeViewProjectDragDropHandler.DropFile -= TryToOpenFile;
                }
                _welcomeViewProjectDragDropHandler = value;
                _welcomeViewProjectDragDropHandler.DropFile += TryToOpenFile;
            }
        }
    }
}
