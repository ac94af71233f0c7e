/*
 * Links the open project file to a document vault through the EPDM COM interop and mirrors the
 * file's vault status into PDMVaultViewModel. CheckPDMInstalled must run first: it confirms the
 * COM server is registered and creates the vault object. Only then does it show the PDM menu and
 * subscribe to project initialization and shutdown. PdmVaultFileCheck resolves a file to its
 * vault, logs in, polls for the file and its folder, may offer a check-out, and ends in
 * UpdateVault, which fills in version, history, lock and workflow data. AFile and
 * PpoRetParentFolder carry the current file and folder between these calls, and undo/redo
 * modification events drive a one-time warning about editing a file that is not checked out.
 */
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using EPDM.Interop.epdm;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Practices.ObjectBuilder;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.DataModel.Manage;
using Daldarix.LocalizationResources.PDMResources;
using Daldarix.LocalizationResources.CommonResources;
using System.Collections.ObjectModel;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Rendering.ApplicationLayer
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class PDMVaultController : IBuilderAware
    {
        #region Data Members
        private readonly IMainWindowController mainWindowController;
        private readonly IProjectDocument projectDocument;
        private readonly PDMVaultViewModel pdmVaultViewModel;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly INotifications notifications;
        private readonly IContext context;

        /// <summary>
        /// Set once the editing warning has been queued, so it shows only once per project;
        /// PdmShutdown clears it.
        /// </summary>
        private bool _projectModified;
        /// <summary>
        /// Holds the don't-show-again answer from the warning. PdmShutdown leaves it unchanged, so
        /// it carries across projects for this controller.
        /// </summary>
        private bool _doNotShowAgain;

        private static readonly ILog Log = LogManager.GetLogger();
        private EdmVault5 _vault5;
        /// <summary>
        /// The current vault file; PpoRetParentFolder is its folder. Both are set together by the
        /// lookups and cleared together on each failure path in PdmVaultFileCheck.
        /// </summary>
        public IEdmFile14 AFile;
        public IEdmFolder5 PpoRetParentFolder;
        public string SearchToolPath = string.Empty;
        #endregion

        #region Construction
        public PDMVaultController(IContext context, IMainWindowController mainWindowController, IProjectDocument projectDocument, PDMVaultViewModel pdmVaultViewModel, IUndoRedoManager undoRedoManager, INotifications notifications)
        {
            this.context = context;
            this.mainWindowController = mainWindowController;
            this.projectDocument = projectDocument;
            this.pdmVaultViewModel = pdmVaultViewModel;
            this.undoRedoManager = undoRedoManager;
            this.notifications = notifications;
        }
        #endregion

        #region Properties

        #region OS Specific Loaders

        /// <summary>
        /// The class key is looked up under HKEY_CLASSES_ROOT in the default view first, then under
        /// the 32-bit node.
        /// </summary>
        private const string Registry64x = "CLSID\\{AE784C6C-0155-11D3-B24B-0000F879F93B}";
        private const string Registry32x = "Wow6432Node\\CLSID\\{AE784C6C-0155-11D3-B24B-0000F879F93B}";

        /// <summary>
        /// The same COM object as _vault5, seen through IEdmVault7. It is null until
        /// CheckPDMInstalled succeeds.
        /// </summary>
        public IEdmVault7 Vault7 => _vault5;

        /// <summary>
        /// While true, the check-out prompt is skipped and UpdateVault keeps VersionChangedTo.
        /// PostProjectInitialization resets it.
        /// </summary>
        public bool ReOpenedInternally { get; set; }

        /// <summary>
        /// Returns true as soon as either class key exists, even if InprocServer32 or its value is
        /// missing. As a side effect, it sets SearchToolPath when Search.exe sits in the registered
        /// server's directory, and otherwise leaves SearchToolPath unchanged.
        /// </summary>
        public bool IsPDMCOMdllRegistered()
        {
            using var classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default);
            var editPlusKey = classesRoot.OpenSubKey(Registry64x) ?? classesRoot.OpenSubKey(Registry32x);

            if (editPlusKey != null)
            {
                var editPlusValues = editPlusKey.OpenSubKey("InprocServer32");
                if (editPlusValues != null)
                {
                    var s = editPlusValues.GetValue(null).ToString();
                    if (!String.IsNullOrEmpty(s))
                    {
                        string comPath = Path.GetDirectoryName(s);
                        if (!String.IsNullOrEmpty(comPath))
                        {
                            var searchPath = Path.Combine(comPath, "Search.exe");
                            if (File.Exists(searchPath))
                            {
                                SearchToolPath = searchPath;
                            }
                        }
                    }
                    editPlusValues.Dispose();
                }
                editPlusKey.Dispose();
                return true;
            }

            return false;
        }

        #endregion

        // We need to listen to Project State Changes to handle all files availability and states.
        public void CheckPDMInstalled()
        {
            // If registration is missing or the COM object cannot be created, this returns with
            // _vault5 null, IsPDMMenuVisible untouched and no project handlers attached.
            if (!IsPDMCOMdllRegistered())
                return;
            try
            {
                _vault5 = new EdmVault5Class();
            }
            catch (Exception e)
            {
                Log.Error(e);
                return;
            }

            pdmVaultViewModel.IsPDMMenuVisible = true;
            projectDocument.Initialized    += projectDocument_Initialized;
            projectDocument.ShuttingDown   += projectDocument_ShuttingDown;
        }
        #endregion

        #region Commands

        #region IBuilderAware Interface Methods

        public void OnBuiltUp(String id)
        {
           
        }

        #endregion

        #region IBuilderAware Interface Methods
        public void OnTearingDown()
        {
            // Uses the same condition as the subscription in CheckPDMInstalled, which sets
            // IsPDMMenuVisible just before attaching the handlers.
            if (pdmVaultViewModel.IsPDMMenuVisible)
            {
                projectDocument.Initialized  -= projectDocument_Initialized;
                projectDocument.ShuttingDown -= projectDocument_ShuttingDown;
            }
            
        }
        #endregion

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Make any inits once the project is loaded.
        /// </summary>
        public void PostProjectInitialization()
        {
            if (!pdmVaultViewModel.IsPDMMenuVisible)
            {
                return;
            }
            ReOpenedInternally = false;
            // The warning is wired only when a file check found the file in a vault. PdmShutdown
            // removes it, and removing a handler that was never added does nothing.
            if (pdmVaultViewModel.AllowPdmVaultUtility)
                undoRedoManager.IsModifiedChanged += IsProjectModified;
        }

        /// <summary>
        /// Returns the view model to its no-file state and clears _projectModified, so the next
        /// project can warn again.
        /// </summary>
        public void PdmShutdown()
        {
            undoRedoManager.IsModifiedChanged -= IsProjectModified;
            _projectModified = false;
            pdmVaultViewModel.TotalVersions = 0;
            pdmVaultViewModel.History = new ReadOnlyCollection<PDMVaultViewModel.VersionInformation>(new List<PDMVaultViewModel.VersionInformation>());
            pdmVaultViewModel.AllowPdmVaultUtility = false;
        }

        /// <summary>
        /// An async void method: callers get no task to await, and the view model updates only
        /// after polling ends. Each failure path clears the same fields and calls UpdateVault with
        /// an empty string to reset the display.
        /// </summary>
        public async void PdmVaultFileCheck(string file)
        {
            if (!pdmVaultViewModel.IsPDMMenuVisible)
            {
                return;
            }
            string vaultName = null;
            try
            {
                if (!string.IsNullOrEmpty(file))
                {
                    // An empty result or an exception here marks the file as outside any vault.
                    vaultName = Vault7.GetVaultNameFromPath(file);
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message);
            }

            if (String.IsNullOrEmpty(vaultName))
            {
                AFile = null;
                PpoRetParentFolder = null;
                pdmVaultViewModel.AllowPdmVaultUtility = false;
                pdmVaultViewModel.fileName = string.Empty;
                pdmVaultViewModel.VaultName = string.Empty;
                UpdateVault(string.Empty);
                return;
            }

            pdmVaultViewModel.VaultName = vaultName;

            try
            {
                if (!_vault5.IsLoggedIn)
                {
                    // A failed login is only logged; the IsLoggedIn check below decides whether to
                    // go on.
                    _vault5.LoginAuto(vaultName, mainWindowController.WindowHandle.ToInt32());
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message);
            }

            if (!_vault5.IsLoggedIn)
            {
                // Just return if we can't login.
                AFile = null;
                PpoRetParentFolder = null;
                pdmVaultViewModel.AllowPdmVaultUtility = false;
                pdmVaultViewModel.fileName = string.Empty;
                pdmVaultViewModel.VaultName = string.Empty;
                UpdateVault(string.Empty);
                return;
            }
            
            (AFile, PpoRetParentFolder) = await GetFileFromPathAsync(file);
            
            // Lookup timed out. Vault state is cleared and no prompt is shown.
            if (AFile == null || PpoRetParentFolder == null)
            {
                // A partial result, such as a file without its folder, is discarded the same way
                // as a full miss.
                Log.Error($"_vault5:{vaultName} file:{file} not found");
                AFile = null;
                PpoRetParentFolder = null;
                pdmVaultViewModel.AllowPdmVaultUtility = false;
                pdmVaultViewModel.fileName = string.Empty;
                pdmVaultViewModel.VaultName = string.Empty;
                UpdateVault(string.Empty);
                return;
            }
            
            FinalizePdmVaultFileCheck(file);
        }
        
        /// <summary>
        /// Polls every delay milliseconds until both file and folder are found or the timeout
        /// passes; the defaults give about 120 tries over 60 seconds. The elapsed check runs before
        /// each try, so at least one lookup happens. On timeout, the last pair is returned as is.
        /// </summary>
        private async Task<Tuple<IEdmFile14, IEdmFolder5>> GetFileFromPathAsync(string path, int delay=500, int timeout=60000)
        {
            var sw = new Stopwatch();
            sw.Start();

            IEdmFile14 file = null;
            IEdmFolder5 folder = null;
            
            while (true)
            {
                if (sw.ElapsedMilliseconds > timeout)
                    // take the last file even if we didn't find the folder, better than null
                    break;
                (file, folder) = GetFileFromPath(path);
                if (file != null && folder != null)
                    break;
                await Task.Delay(delay);
            }
            
            return Tuple.Create(file, folder);
        }
        
        /// <summary>
        /// Exceptions are swallowed and yield nulls, which the polling loop treats as "not found
        /// yet". A null Vault7 also yields two nulls.
        /// </summary>
        private Tuple<IEdmFile14, IEdmFolder5> GetFileFromPath(string path)
        {
            IEdmFile14 file = null;
            IEdmFolder5 folder = null;
            try
            {
                if (Vault7 is not null)
                {
                    file = (IEdmFile14)Vault7.GetFileFromPath(path, out folder);
                }
            }
            catch (Exception)
            {
            }

            return Tuple.Create(file, folder);
        }

        /// <summary>
        /// Enables the vault utility first, so IsProjectModified can warn about edits as soon as
        /// this returns.
        /// </summary>
        private void FinalizePdmVaultFileCheck(string file)
        {
            pdmVaultViewModel.AllowPdmVaultUtility = true;
            pdmVaultViewModel.fileName = AFile.Name;

            if (!AFile.IsLocked && !ReOpenedInternally)
            {
                try
                {
                    var displayText = string.Format(PdmVaultResource.Uncheckout_File_Open_Notification,
                        pdmVaultViewModel.fileName);
                    var options = new NotificationOptions(false)
                    {
                        YesText = PdmVaultResource.Check_Out,
                        NoText  = CommonResource.C_Cancel
                    };
                    var results = notifications.Show(displayText, NotificationButtons.YesNo,
                        NotificationTypes.AssetQuestion, options);
                    if (results.NotificationResult == NotificationResult.Yes)
                    {
                        // Locks the file using the parent folder's ID and the main window handle.
                        // If this fails, the error is logged and the refresh below still runs.
                        AFile.LockFile(PpoRetParentFolder.ID, mainWindowController.WindowHandle.ToInt32(), 0);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    Log.Error("failed to checkout");
                }
            }

            UpdateVault(file);
        }

        /// <summary>
        /// An empty path resets the view model to its defaults: not checked out, versions at -1,
        /// and no history, workflow state or transitions. Otherwise it refreshes AFile through
        /// SyncCurrentFile, then reads lock, version, history and workflow data from it.
        /// </summary>
        public void UpdateVault(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                pdmVaultViewModel.IsCheckOut = false;
                pdmVaultViewModel.CurrentVersion = -1;
                pdmVaultViewModel.VersionChangedTo = -1;
                pdmVaultViewModel.TotalVersions = 0;
                pdmVaultViewModel.History = new ReadOnlyCollection<PDMVaultViewModel.VersionInformation>(new List<PDMVaultViewModel.VersionInformation>());
                pdmVaultViewModel.WorkFlowState = null;
                pdmVaultViewModel.UpdateStates(new List<string>());
                return;
            }

            SyncCurrentFile(file);
            pdmVaultViewModel.IsCheckOut = AFile.IsLocked;
            // This is the local copy's version. TotalVersions below comes from
            // AFile.CurrentVersion instead.
            pdmVaultViewModel.CurrentVersion = AFile.GetLocalVersionNo(AFile.GetLocalPath(Vault7.RootFolderID));

            if (!ReOpenedInternally)
            {
                pdmVaultViewModel.VersionChangedTo = pdmVaultViewModel.CurrentVersion;
            }

            pdmVaultViewModel.TotalVersions = AFile.CurrentVersion;
            pdmVaultViewModel.History = new ReadOnlyCollection<PDMVaultViewModel.VersionInformation>(GetVersionHistory());

            IEdmState5 currentState = AFile.CurrentState;

            pdmVaultViewModel.WorkFlowState = currentState.Name;

            var pos = currentState.GetFirstTransitionPosition(true);

            if (pos.IsNull)
                Log.Info("No next possible transition states.");

            var values = new List<string>();
            while (!pos.IsNull)
            {
                // GetNextTransition advances pos, and the loop ends once pos becomes null.
                var transition = (IEdmTransition10)currentState.GetNextTransition(pos);

                values.Add(transition.Name);
            }

            pdmVaultViewModel.UpdateStates(values);
        }

        /// <summary>
        /// These attributes let the AccessViolationException catch below receive that exception
        /// from the COM login on runtimes that honor them.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public void SyncCurrentFile(string file)
        {
            IEdmUserMgr5 userMgr = (IEdmUserMgr5)_vault5;
            IEdmUser5 loginUser = null;
            loginUser = userMgr.GetLoggedInUser();
            pdmVaultViewModel.CurrentLoggedInUser = loginUser?.Name;
            // On a login or lookup failure this returns early and AFile keeps its previous value,
            // which UpdateVault goes on to read.
            if (Vault7 is not null)
            {
                if (!Vault7.IsLoggedIn)
                {
                    try
                    {
                        Vault7.LoginAuto(pdmVaultViewModel.VaultName, mainWindowController.WindowHandle.ToInt32());
                    }
                    catch (AccessViolationException ex)
                    {
                        Console.WriteLine(ex);
                        return;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        return;
                    }
                }

                try
                {
                    AFile = (IEdmFile14)Vault7.GetFileFromPath(file, out PpoRetParentFolder);
                }
                catch (Exception exc)
                {
                    Log.Error(exc.Message);
                    return;
                }

                // The check-out user and computer are blank when the file is not locked.
                pdmVaultViewModel.CheckOutBy = AFile.IsLocked ? AFile.LockedByUser?.Name : string.Empty;
                pdmVaultViewModel.CheckedOutIn = AFile.IsLocked ? AFile.LockedOnComputer : string.Empty;
            }
        }

        #endregion

        #region Private Methods
        private void projectDocument_ShuttingDown(object sender, EventArgs e)
        {
            PdmShutdown();
        }

        /// <summary>
        /// Refreshes the vault display for the project's file, but only after a file check has
        /// enabled the utility.
        /// </summary>
        private void projectDocument_Initialized(object sender, EventArgs e)
        {
            if (pdmVaultViewModel.AllowPdmVaultUtility)
                UpdateVault(projectDocument.Filename);
        }

        private void IsProjectModified(object sender, UndoRedoModifiedEventArgs e)
        {
            // Warns once per project when it first becomes modified while its vault file is not
            // checked out, unless the user has opted out.
            if (e.NewValue && pdmVaultViewModel.AllowPdmVaultUtility && !pdmVaultViewModel.IsCheckOut && !_projectModified && !_doNotShowAgain)
            {
                ShowModificationWarningAsync();
                _projectModified = true;
            }
        }

        private void ShowModificationWarningAsync()
        {
            // The warning is queued on the dispatcher without waiting, so _doNotShowAgain changes
            // only after the user dismisses it.
            Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                var results = notifications.Show(String.Format(PdmVaultResource.UnCheckout_File_Editing_Notification,
                        pdmVaultViewModel.fileName),
                    NotificationButtons.Ok, NotificationTypes.GenericWarning,
                    new NotificationOptions(true));
                _doNotShowAgain = results.DontShowAgain;
            }));
        }

        /// <summary>
        /// Inserting each version at index 0 returns the versions in the reverse of the
        /// enumerator's order. A null enumerator gives an empty list.
        /// </summary>
        private List<PDMVaultViewModel.VersionInformation> GetVersionHistory()
        {
            var rtnList = new List<PDMVaultViewModel.VersionInformation>();
            var versionEnumerator = (IEdmEnumeratorVersion5)AFile;

            if (versionEnumerator is null)
            {
                return rtnList;
            }

            IEdmPos5 pos = versionEnumerator.GetFirstVersionPosition();

            while (!pos.IsNull)
            {
                var version = (IEdmVersion7)versionEnumerator.GetNextVersion(pos);

                // An empty comment is replaced by bracketed resource text: the Created text for
                // version 1, and the No_Comment text for any later version.
                rtnList.Insert(0, new PDMVaultViewModel.VersionInformation
                {
                    VersionNo = version.VersionNo,
                    UserName = version.User.Name,
                    VersionDate =  (DateTime)version.VersionDate,
                    Comment = String.IsNullOrEmpty(version.Comment)
                        ? "<" + (version.VersionNo == 1 ? PdmVaultResource.Created : PdmVaultResource.No_Comment) +
                          ">"
                        : version.Comment
                });
            }
            return rtnList;
        }
        #endregion

        #endregion

    }
}
