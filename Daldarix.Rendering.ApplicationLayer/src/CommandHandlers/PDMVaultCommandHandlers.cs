/*
 * Connects routed UI commands for a vault-managed project file to handlers that drive the EPDM
 * interop utilities for the open document. Each CanExecute handler enables its command from three
 * things: the document filename, the view model's vault name and check-out state, and whether the
 * controller holds a file. Execute handlers resolve the file from projectDocument.Filename through
 * the controller's Vault7 and let the vault utility show its own dialog. When there are unsaved
 * edits, they first ask whether to keep the vault version or save the project as a copy. After
 * files are fetched, the undo manager is marked unmodified and ReOpenedInternally is set. The
 * project is reopened from its local vault path only once all viewports close.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.PDMResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI.Commands;
using Daldarix.UI.PDMVault;
using EPDM.Interop.epdm;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{

	public class PDMVaultCommandHandlers : CommandHandlersBase
	{
		private readonly IMainWindowController mainWindowController;
		private readonly PDMVaultViewModel pdmVaultViewModel;
		private readonly IProjectDocument projectDocument;
		private readonly INotifications notifications;
		private readonly IDocumentManager DocumentManager;
		private readonly IUndoRedoManager undoRedoManager;
		/// <summary>
		/// Supplies the vault connection (Vault7), the synced file (AFile), its parent folder, the
		/// search tool path and the ReOpenedInternally flag that the fetch handlers set before
		/// reopening.
		/// </summary>
		private readonly PDMVaultController pdmVaultController;
        
        /// <summary>
        /// Shared static logger; only the batch check-out, unlock and change-state handlers write
        /// exception text to it, while the other handlers only print to the console.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// Stores the injected services and registers one CommandBinding per vault command in the
        /// inherited commandBindings collection, pairing each Execute handler with its CanExecute
        /// rule.
        /// </summary>
        public PDMVaultCommandHandlers(IMainWindowController mainWindowController, PDMVaultViewModel pdmVaultViewModel, IProjectDocument projectDocument, 
										INotifications notifications, IDocumentManager DocumentManager, IUndoRedoManager undoRedoManager, PDMVaultController pdmVaultController)
		{
			this.mainWindowController = mainWindowController;
			this.pdmVaultViewModel = pdmVaultViewModel;
			this.projectDocument = projectDocument;
			this.notifications = notifications;
			this.DocumentManager = DocumentManager;
			this.undoRedoManager = undoRedoManager;
			this.pdmVaultController = pdmVaultController;
				
            commandBindings.Add(new CommandBinding(PDMVaultCommands.CheckOut, ExecuteCheckOut, CanExecuteCheckOut));
			commandBindings.Add(new CommandBinding(PDMVaultCommands.CheckIn, ExecuteCheckIn, CanExecuteCheckIn));
            // Undo check-out reuses CanExecuteCheckIn, so it is enabled under the same rule as
            // check-in: a filename, a controller file and a checked-out document.
            commandBindings.Add(new CommandBinding(PDMVaultCommands.UndoCheckOut, ExecuteUndoCheckOut, CanExecuteCheckIn));
			commandBindings.Add(new CommandBinding(PDMVaultCommands.GetLatestVersion, ExecuteGetLatestVersion, CanExecuteGetLatestVersion));
			commandBindings.Add(new CommandBinding(PDMVaultCommands.GetVersion, ExecuteGetVersion, CanExecuteGetVersion));
			commandBindings.Add(new CommandBinding(PDMVaultCommands.ChangeState, ExecuteChangeState, CanExecuteChangeState));
			commandBindings.Add(new CommandBinding(PDMVaultCommands.PdmSearch, ExecutePdmSearch, CanExecutePdmSearch));
			commandBindings.Add(new CommandBinding(PDMVaultCommands.PdmFileExplorer, ExecuteFileExplorer, CanExecuteFileExplorer));
			commandBindings.Add(new CommandBinding(PDMVaultCommands.PdmShowDataCard, ExecutePdmShowDataCard, CanExecutePdmShowDataCard));
		}

        /// <summary>
        /// Shows the data card as a modal window only when AddInfo accepts the vault name and
        /// filename; a false result shows nothing.
        /// </summary>
        private void ExecutePdmShowDataCard(object sender, ExecutedRoutedEventArgs e)
        {
            DataCardView dc = new DataCardView();
            if (dc.AddInfo(pdmVaultViewModel.VaultName, projectDocument.Filename))
            {
                ((Window)dc).ShowDialog();
            }
        }

        private void CanExecutePdmShowDataCard(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(projectDocument.Filename) && !string.IsNullOrEmpty(pdmVaultViewModel.VaultName) && ( pdmVaultController.AFile != null );
        }
        
        private void ExecuteFileExplorer(object sender, ExecutedRoutedEventArgs e)
        {
            if (projectDocument.Filename != null)
            {
                // Quotes are removed before the path is wrapped in quotes, so a path such as C:\a
                // b\p.x becomes /select, "C:\a b\p.x" and Explorer opens the containing folder
                // with the file highlighted.
                string argument = "/select, \"" + projectDocument.Filename.Replace("\"", string.Empty) + "\"";
                System.Diagnostics.Process.Start("explorer.exe", argument);
            }
        }

        private void CanExecuteFileExplorer(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(projectDocument.Filename);
        }
		
		/// <summary>
		/// Changing state needs at least one available transition and a document that is not
		/// checked out, and the vault utility must be allowed.
		/// </summary>
		private void CanExecuteChangeState(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = pdmVaultViewModel.Transitions.Count > 0 && !pdmVaultViewModel.IsCheckOut && pdmVaultViewModel.AllowPdmVaultUtility;
        }

		private void ExecutePdmSearch(object sender, ExecutedRoutedEventArgs e)
        {
	        // With a vault name, the search runs through the vault's own search utility; without
	        // one, it falls back to launching the configured external search tool.
	        if (!string.IsNullOrEmpty(pdmVaultViewModel.VaultName))
	        {
		        // If the session is not logged in, it logs in automatically with the main window
		        // as parent; a login exception goes to the console and the search is abandoned.
		        if (!pdmVaultController.Vault7.IsLoggedIn)
		        {
			        try
			        {
                        pdmVaultController.Vault7.LoginAuto(pdmVaultViewModel.VaultName, mainWindowController.WindowHandle.ToInt32());
			        }
			        catch (Exception ex)
			        {
				        Console.WriteLine(ex);
				        return;
			        }
		        }

		        IEdmSearch7 search = (IEdmSearch7)pdmVaultController.Vault7.CreateUtility(EdmUtility.EdmUtil_Search);
		        // The null-conditional call skips the launch when CreateUtility returns no search
		        // utility.
		        search?.LaunchApp(mainWindowController.WindowHandle.ToInt32(), "0");
	        }
	        else
	        {
		        if (!string.IsNullOrEmpty(pdmVaultController.SearchToolPath))
			        System.Diagnostics.Process.Start(pdmVaultController.SearchToolPath);
	        }
        }

        private void CanExecutePdmSearch(object sender, CanExecuteRoutedEventArgs e)
        {
			// Enabled when either branch of ExecutePdmSearch has something to run, a vault name or
			// a search tool path.
			e.CanExecute = !string.IsNullOrEmpty(pdmVaultController.SearchToolPath) || !string.IsNullOrEmpty(pdmVaultViewModel.VaultName);
        }
		
		[SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		private void ExecuteUndoCheckOut(object sender, ExecutedRoutedEventArgs e)
		{
			// The base flags are 6, and a modified document adds 16, giving 22; the value is
			// passed through HandleBatchUnlock to the unlock tree.
			int flags = 6;
			if (undoRedoManager.IsModified)
				flags = flags + 16;
			HandleBatchUnlock(flags);
		}
		
		public void CanExecuteCheckOut(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !pdmVaultViewModel.IsCheckOut && pdmVaultViewModel.AllowPdmVaultUtility;
        }
		
		/// <summary>
		/// These attributes let this method's catch block also receive corrupted-state exceptions
		/// on .NET Framework, such as access violations raised through the COM interop layer.
		/// </summary>
		[SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public void ExecuteCheckOut(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// Brings the controller up to date with the current filename before the vault
				// lookup and the later use of AFile and PpoRetParentFolder.
				this.pdmVaultController.SyncCurrentFile(projectDocument.Filename);

				// To batch check out we need the IEdmFileCopy and Ids.
				IEdmFile5 file; IEdmFolder5 folder;
				// Both the file ID and the folder ID are needed for the selection item, so if
				// either lookup fails the handler stops without a message.
				if (!GetFileFromPath(out file, out folder)) return;

				// Allocate the IEdmBatchGet
				var batchGet = (IEdmBatchGet) this.pdmVaultController.Vault7.CreateUtility(EdmUtility.EdmUtil_BatchGet);
				if (batchGet == null) return;

				// Add all selected items to batchget.
				var selItems = new EdmSelItem[] {new EdmSelItem {mlDocID = file.ID, mlProjID = folder.ID}};
				batchGet.AddSelection((EdmVault5)this.pdmVaultController.Vault7, ref selItems);

				// Build tree, get modal for options if nessasary.
				batchGet.CreateTree(GetWindowHandle(), 2);
				if (batchGet.ShowDlg(GetWindowHandle()))
				{
					// This question comes before GetFiles overwrites the local copy. Yes discards
					// the edits, No first saves the project as a copy, and Cancel aborts with
					// nothing fetched.
					if (undoRedoManager.IsModified)
					{
						var notifyOptions = new NotificationOptions(false) {YesText = PdmVaultResource.Use_Version_from_Vault, NoText = PdmVaultResource.Save_File_as_Copy };
						var notifyQuestion = string.Format(PdmVaultResource.Version_change_Modification_Question_Notification, pdmVaultViewModel.CurrentVersion, file.Name, file.CurrentVersion);
						var dlgResult = notifications.Show(notifyQuestion, NotificationButtons.YesNoCancel, NotificationTypes.GenericQuestion, notifyOptions);
						if (dlgResult.NotificationResult == NotificationResult.Cancel)
							return;
						if (dlgResult.NotificationResult == NotificationResult.No) //Save as Copy
							DocumentManager.SaveProjectAs(true);
					}
					batchGet.GetFiles(GetWindowHandle());
                    // Cleared because the local edits have now been either replaced or saved
                    // elsewhere.
                    undoRedoManager.IsModified = false;
					pdmVaultController.ReOpenedInternally = true; //tell the system that we are reopening internally, we already know the filestate
					// The file is reloaded only if every viewport closes; otherwise the fetched
					// file stays on disk and the open document is left as it was.
					if (mainWindowController.CloseAllViewports())
					{
                        // The reload path comes from the controller's AFile and PpoRetParentFolder
                        // rather than from the file and folder looked up above.
                        DocumentManager.OpenFile(new DataModelImporterOptions(pdmVaultController.AFile.GetLocalPath(pdmVaultController.PpoRetParentFolder.ID)));
                        pdmVaultViewModel.VersionChangedTo = pdmVaultViewModel.CurrentVersion;
				    }
				}
			}
			catch (Exception exception)
			{
				// Any failure, including COM errors from the vault, is printed and logged at info
				// level and is not rethrown to the command system.
				Console.WriteLine(exception);
				Log.Info(exception.Message + exception.InnerException);
			}
		}
		
		private void CanExecuteCheckIn(object sender, CanExecuteRoutedEventArgs e)
		{
			// Check-in, and undo check-out through the shared rule, require a filename, a
			// controller file and a document that is checked out.
			e.CanExecute = !string.IsNullOrEmpty(projectDocument.Filename) && ( pdmVaultController.AFile != null ) && pdmVaultViewModel.IsCheckOut;
		}

		[SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		private void ExecuteCheckIn(object sender, ExecutedRoutedEventArgs e)
		{
			// Check-in passes 2049 with no extra flag for edits, because HandleBatchUnlock saves a
			// modified project before building the tree.
			int flags = 2049;
			HandleBatchUnlock(flags);
		}
		
		private void CanExecuteGetLatestVersion(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !string.IsNullOrEmpty(pdmVaultViewModel.VaultName) && 
                           !string.IsNullOrEmpty(projectDocument.Filename) && 
			               (pdmVaultController.AFile != null);
		}

		private void CanExecuteGetVersion(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !string.IsNullOrEmpty(pdmVaultViewModel.VaultName) && 
			               !string.IsNullOrEmpty(projectDocument.Filename) && 
			               (pdmVaultController.AFile != null);
		}

		/// <summary>
		/// Fetches the vault's current version over the local file and reopens it, asking first
		/// when edits or a lock would be affected.
		/// </summary>
		private void ExecuteGetLatestVersion(object sender, ExecutedRoutedEventArgs e)
		{
			if (!pdmVaultController.Vault7.IsLoggedIn)
			{
				try
				{
					pdmVaultController.Vault7.LoginAuto(pdmVaultViewModel.VaultName, mainWindowController.WindowHandle.ToInt32());
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return;
				}
			}

			IEdmFile14 file = null;
			IEdmFolder5 ppoRetParentFolder;
			file = (IEdmFile14)pdmVaultController.Vault7.GetFileFromPath(projectDocument.Filename, out ppoRetParentFolder);
            IEdmEnumeratorVersion5 versionEnum = (IEdmEnumeratorVersion5) file;
            IEdmVersion5 version = null;
			// The version fetched is the file's CurrentVersion in the vault; for example, with the
			// vault at version 5 and the document at 3, version 5 is retrieved.
			version = versionEnum.GetVersion(file.CurrentVersion);

            string notifyQuestion = string.Empty;
            // Unsaved edits on a document with a known version trigger the keep, copy or cancel
            // question. Otherwise, only a locked file asks for confirmation to replace it.
            if (undoRedoManager.IsModified && pdmVaultViewModel.CurrentVersion>0)
            {
                var notifyOptions = new NotificationOptions(false) {YesText = PdmVaultResource.Use_Version_from_Vault, NoText = PdmVaultResource.Save_File_as_Copy };
                notifyQuestion = string.Format(PdmVaultResource.Version_change_Modification_Question_Notification, pdmVaultViewModel.CurrentVersion, file.Name, file.CurrentVersion);
                var dlgResult = notifications.Show(notifyQuestion, NotificationButtons.YesNoCancel, NotificationTypes.GenericQuestion, notifyOptions);
                if (dlgResult.NotificationResult == NotificationResult.Cancel)
                    return;

                if (dlgResult.NotificationResult == NotificationResult.No) //Save as Copy
                {
					DocumentManager.SaveProjectAs(true);
				}
			}
			else
			{
				if (file.IsLocked)
				{ 
					var notifyOptions = new NotificationOptions(false) {YesText = PdmVaultResource.Replace_File, NoText = CommonResource.C_Cancel };
					notifyQuestion = string.Format(PdmVaultResource.Version_change_Oncheckedout_Question_Notification, pdmVaultViewModel.CurrentVersion, pdmVaultController.AFile.Name);
					var dlgResult = notifications.Show(notifyQuestion, NotificationButtons.YesNo, NotificationTypes.GenericQuestion, notifyOptions);

					if (dlgResult.NotificationResult == NotificationResult.No || dlgResult.NotificationResult == NotificationResult.Cancel)
						return;
				}
			}

			try
			{
                object folderId = ppoRetParentFolder.ID;
                // The folder ID is passed by ref as an object, and the third argument is 0 for a
                // locked file and 1 otherwise.
                version.GetFileCopy(mainWindowController.WindowHandle.ToInt32(), ref folderId, file.IsLocked ? 0 : 1, "");
                undoRedoManager.IsModified = false;
				pdmVaultController.ReOpenedInternally = true; //tell the system that we are reopening internally, we already know the filestate
				if (mainWindowController.CloseAllViewports())
				{
                    DocumentManager.OpenFile(new DataModelImporterOptions(file.GetLocalPath(ppoRetParentFolder.ID)));
				}
            }
			catch (Exception exception)
			{
				// Errors while fetching or reopening are only printed to the console, not logged.
				Console.WriteLine(exception);
			}
		}

		/// <summary>
		/// Fetches the version number passed as the command parameter into the local file and
		/// reopens it, using the same prompts as GetLatestVersion.
		/// </summary>
		private void ExecuteGetVersion(object sender, ExecutedRoutedEventArgs e)
		{
			// A missing or non-int parameter becomes 0, which the check below rejects after login
			// and lookup have already run.
			var result = (e.Parameter as int?).GetValueOrDefault();
			if (!pdmVaultController.Vault7.IsLoggedIn)
			{
				try
				{
					pdmVaultController.Vault7.LoginAuto(pdmVaultViewModel.VaultName, mainWindowController.WindowHandle.ToInt32());
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return;
				}
			}

			IEdmFile14 file = null;
			IEdmFolder5 ppoRetParentFolder;
			file = (IEdmFile14)pdmVaultController.Vault7.GetFileFromPath(projectDocument.Filename, out ppoRetParentFolder);
			IEdmEnumeratorVersion5 versionEnum = (IEdmEnumeratorVersion5) file;
			IEdmVersion5 version = null;
			// Only version numbers of 1 or more are fetched; 0 or a negative value returns before
			// any prompt appears.
			if (result<1) return;
		 	version = versionEnum.GetVersion(result);

            string notifyQuestion = string.Empty;
            if (undoRedoManager.IsModified && pdmVaultViewModel.CurrentVersion>0)
            {
				var notifyOptions = new NotificationOptions(false) {YesText = PdmVaultResource.Use_Version_from_Vault, NoText = PdmVaultResource.Save_File_as_Copy };
                notifyQuestion = string.Format(PdmVaultResource.Version_change_Modification_Question_Notification, pdmVaultViewModel.CurrentVersion, file.Name, file.CurrentVersion);
				var dlgResult = notifications.Show(notifyQuestion, NotificationButtons.YesNoCancel, NotificationTypes.GenericQuestion, notifyOptions);
				if (dlgResult.NotificationResult == NotificationResult.Cancel)
					return;

                if (dlgResult.NotificationResult == NotificationResult.No) //Save as Copy
                {
	                DocumentManager.SaveProjectAs(true);
                }
			}
			else
			{
				if (file.IsLocked)
				{ 
					var notifyOptions = new NotificationOptions(false) {YesText = PdmVaultResource.Replace_File, NoText = CommonResource.C_Cancel };
					notifyQuestion = string.Format(PdmVaultResource.Version_change_Oncheckedout_Question_Notification, pdmVaultViewModel.CurrentVersion, pdmVaultController.AFile.Name);
					var dlgResult = notifications.Show(notifyQuestion, NotificationButtons.YesNo, NotificationTypes.GenericQuestion, notifyOptions);

					if (dlgResult.NotificationResult == NotificationResult.No || dlgResult.NotificationResult == NotificationResult.Cancel)
						return;
				}
			}

			try
			{
                object folderId = ppoRetParentFolder.ID;
                version.GetFileCopy(mainWindowController.WindowHandle.ToInt32(), ref folderId, file.IsLocked ? 0 : 1, "");
                // Records the requested number, for example 3 when version 3 was chosen, before
                // the reload; GetLatestVersion does not set this field.
                pdmVaultViewModel.VersionChangedTo = result;
                undoRedoManager.IsModified = false;
                pdmVaultController.ReOpenedInternally = true; //tell the system that we are reopening internally, we already know the filestate
                if (mainWindowController.CloseAllViewports())
                {
                    DocumentManager.OpenFile(new DataModelImporterOptions(file.GetLocalPath(ppoRetParentFolder.ID)));
                }
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception);
			}
		}
		
		/// <summary>
		/// Looks up the vault file and parent folder for the document path and returns true only
		/// when both are found.
		/// </summary>
		private bool GetFileFromPath(out IEdmFile5 file, out IEdmFolder5 folder)
    	{	
            file = this.pdmVaultController.Vault7.GetFileFromPath(projectDocument.Filename, out folder);
            return file != null && folder != null;
        }

        /// <summary>
        /// The vault API takes the parent window handle as an int, so the pointer is narrowed with
        /// ToInt32.
        /// </summary>
        private int GetWindowHandle() => mainWindowController.WindowHandle.ToInt32();
		
		/// <summary>
		/// Shared by check-in and undo check-out. The caller's flags go only to CreateTree, while
		/// the sync, selection, save and dialog steps are the same for both.
		/// </summary>
		private void HandleBatchUnlock(int flags)
        {
			try
			{
				this.pdmVaultController.SyncCurrentFile(projectDocument.Filename);
				
				// To batch check out we need the IEdmFileCopy and Ids.
				IEdmFile5 file; IEdmFolder5 folder;
				if (!GetFileFromPath(out file, out folder)) return;

				// Allocate the IEdmBatchUnlock
				var batchUnlock = (IEdmBatchUnlock2) this.pdmVaultController.Vault7.CreateUtility(EdmUtility.EdmUtil_BatchUnlock);
				if (batchUnlock == null) return;

				// Add all selected items to batchget.
				var selItems = new EdmSelItem[] {new EdmSelItem {mlDocID = file.ID, mlProjID = folder.ID}};
				batchUnlock.AddSelection((EdmVault5)this.pdmVaultController.Vault7, ref selItems);
				
				// A modified project is saved before the tree is built, so the unlock works from
				// the saved file; a failed save is swallowed and the unlock still proceeds.
				if (undoRedoManager.IsModified)
				{
					try
					{
						DocumentManager.SaveProject(true);
					}
					catch (Exception)
					{
					}
				}

				// A false CreateTree stops before the dialog; a declined dialog leaves the file
				// locked and skips the vault refresh.
				if (!batchUnlock.CreateTree(GetWindowHandle(), flags)) return;
				if (batchUnlock.ShowDlg(GetWindowHandle()))
				{
					batchUnlock.UnlockFiles(GetWindowHandle());
					// Updates statusbar etc
					pdmVaultController.UpdateVault(projectDocument.Filename);
				}
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception);
				Log.Info(exception.Message + exception.InnerException);
			}
		}
		
		/// <summary>
		/// Moves the file through the transition whose one-based index arrives as the command
		/// parameter; the vault dialog confirms the move before it is applied.
		/// </summary>
		private void ExecuteChangeState(object sender, ExecutedRoutedEventArgs e)
        {
			try
			{
                pdmVaultController.SyncCurrentFile(projectDocument.Filename);

				// get transition number
				var result = (e.Parameter as int?).GetValueOrDefault();
				// A missing or non-int parameter becomes 0 and ends the handler here.
				if (result<1) return;
				
				// To batch check out we need the IEdmFileCopy and Ids.
				IEdmFile5 file; IEdmFolder5 folder;
				if (!GetFileFromPath(out file, out folder)) return;

				IEdmState5 edmState = file.CurrentState;
				// get position at first transition
				IEdmPos5 pos = edmState.GetFirstTransitionPosition(true);
				// With no transitions from the current state there is nothing to apply.
				if (pos.IsNull) return;
				IEdmTransition5 transition = null;

				// iterate through transitions to get the Resultstate 
				while (result > 0) 
				{
					if (pos.IsNull) break;
					result--;
					transition = edmState.GetNextTransition(pos);
				}
				if (transition == null) return;
				
				// Allocate the IEdmBatchChangeState4
				var batchSetState = (IEdmBatchChangeState4) this.pdmVaultController.Vault7.CreateUtility(EdmUtility.EdmUtil_BatchChangeState);
				if (batchSetState == null) return;
				
				// Add the file which needs to change state.
				batchSetState.AddFile(file.ID, folder.ID);
				
				// Set the transition name
				if (!batchSetState.CreateTree(transition.Name)) return;
				
				//Show dialog for more actions and to check if the file can be changed. 
				if (!batchSetState.ShowDlg(GetWindowHandle())) return;

				batchSetState.ChangeState(GetWindowHandle(), null);
					
				// Updates statusbar etc
				pdmVaultController.UpdateVault(projectDocument.Filename);
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception);
				Log.Info(exception.Message + exception.InnerException);
			}
        }

	}
}
