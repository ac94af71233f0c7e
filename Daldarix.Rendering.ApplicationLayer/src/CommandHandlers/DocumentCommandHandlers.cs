/*
 * Routes the main window's document-level commands (new, open, save, close, reimport, cleanup) and
 * its help, tutorial, tip, mail and sample links to handlers that work through the document
 * manager, file dialogs, notifications and the main window's view model. The constructor registers
 * every handler once as a command binding, and the licence setting decides whether Open and Save
 * go to the connected platform or to local files. Any action that replaces the current project
 * first asks through ProjectUnloadIsCanceled whether the loaded project may be unloaded, and then
 * closes all viewports when the answer is Close. The CanExecute handlers read the view model's
 * loading and viewport state, so commands stay disabled while a document loads or a viewport
 * initializes.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Forms;
using AvalonDock;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.AppFramework;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.LocalizationResources.WhatsNewResources;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.UI;
using Daldarix.UI.Commands;
using Daldarix.UI.Helpers;
using Daldarix.UI.ProjectCleaner;
using System.Linq;
using PathSettings = Daldarix.Common.Base.PathSettings;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
	/// <summary>
	/// Holds one set of command bindings in the commandBindings collection from
	/// CommandHandlersBase, and is built once with all of its collaborators passed in.
	/// </summary>
	class DocumentCommandHandlers : CommandHandlersBase
	{
        #region MemberVariables

        private readonly IDocumentManager documentManager;
        private readonly IFileDialogManager fileDialogManager;
        private readonly IMainDocumentController mainDocumentController;
        private readonly IMainWindowController mainWindowController;
        /// <summary>
        /// Concrete view model whose LoadingDocument, CurrentViewport and CurrentDocument values
        /// drive most CanExecute results and give Execute handlers the current document.
        /// </summary>
        private readonly MainWindowViewModel mainWindowViewModel;
        private readonly INotifications notifications;
        private readonly IUndoRedoDataProvider undoRedoDataProvider;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly Common.DataModel.Manage.IUndoRedoChanger undoRedoChanger;
        private readonly IComposerProductSettings productSettings;
        private readonly IContext context;
        private readonly IUserSettings userSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores every dependency before any binding is added, because the licence check reads
        /// productSettings. Each command is bound at most once per branch, so a command has one
        /// handler pair here.
        /// </summary>
        public DocumentCommandHandlers(
            IDocumentManager documentManager,
            IFileDialogManager fileDialogManager,
            IMainDocumentController mainDocumentController,
            IMainWindowController mainWindowController,
            MainWindowViewModel mainWindowViewModel,
            INotifications notifications,
            IUndoRedoDataProvider undoRedoDataProvider,
            Common.DataModel.Manage.IUndoRedoChanger undoRedoChanger,
            IComposerProductSettings productSettings,
            IContext context,
            IUserSettings userSettings,
            IAnimationDataProvider animationDataProvider)
        {
            this.documentManager = documentManager;
            this.context = context;
            this.userSettings = userSettings;
            this.productSettings = productSettings;
            this.undoRedoChanger = undoRedoChanger;
            this.undoRedoDataProvider = undoRedoDataProvider;
            this.notifications = notifications;
            this.mainWindowViewModel = mainWindowViewModel;
            this.mainWindowController = mainWindowController;
            this.mainDocumentController = mainDocumentController;
            this.fileDialogManager = fileDialogManager;
            this.animationDataProvider = animationDataProvider;

            commandBindings.Add(new CommandBinding(ApplicationCommands.New, ExecuteNewDocument, CanExecuteNewDocument));
            commandBindings.Add(new CommandBinding(MainCommands.OpenProject, ExecuteOpenProject));
            commandBindings.Add(new CommandBinding(MainCommands.OpenRecentDocument, ExecuteOpenRecentDocument, CanExecuteOpenRecentDocument));
            commandBindings.Add(new CommandBinding(MainCommands.DownloadSampleDocument, ExecuteDownloadSampleDocument, CanDownloadSampleDocument));
            commandBindings.Add(new CommandBinding(MainCommands.OpenSampleDocument, ExecuteOpenSampleDocument));
            commandBindings.Add(new CommandBinding(MainCommands.OpenShareEmail, ExecuteOpenShareEmail));
            commandBindings.Add(new CommandBinding(MainCommands.OpenBetaEmail, ExecuteOpenBetaEmail));
            commandBindings.Add(new CommandBinding(MainCommands.NextTipOfTheDay, ExecuteNextTipOfTheDay));
            commandBindings.Add(new CommandBinding(MainCommands.PreviousTipOfTheDay, ExecutePreviousTipOfTheDay));
            commandBindings.Add(new CommandBinding(MainCommands.RemoveRecentDocument, ExecuteRemoveRecentDocument));
            
            // With this licence flag, Open and Save are bound to the platform handlers, and the
            // local open dialog moves to OpenDefaultOverride. Save with options uses the platform
            // Save As flow.
            if (productSettings.License.Is3DxWorks)
            {
                commandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecuteOpenFromPlatform,
                    CanExecuteOpenFromPlatform));
                commandBindings.Add(new CommandBinding(MainCommands.OpenDefaultOverride, ExecuteOpenDocument, CanExecuteOpenDocument));
                commandBindings.Add(new CommandBinding(ApplicationCommands.Save, ExecuteQuickPlatformSave, CanExecutePlatformSave));
                commandBindings.Add(new CommandBinding(MainCommands.SaveWithOptions, ExecutePlatformSaveAs, CanExecutePlatformSave));
            }
            else
            {
                commandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecuteOpenDocument, CanExecuteOpenDocument));
                commandBindings.Add(new CommandBinding(ApplicationCommands.Save, ExecuteSaveDocument, CanExecuteSaveDocument));
            }
            // These bindings are shared by both licence branches. So local Save As stays on
            // ApplicationCommands.SaveAs even when plain Save goes to the platform.
            commandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, ExecuteSaveDocumentAs, CanExecuteSaveDocumentAs));
            commandBindings.Add(new CommandBinding(ApplicationCommands.Close, ExecuteClose, CanExecuteClose));
            commandBindings.Add(new CommandBinding(MainCommands.RemoveUnreferencedItems, ExecuteRemoveUnreferencedItems, CanExecuteRemoveUnreferencedItems));
            commandBindings.Add(new CommandBinding(MainCommands.ShowReleaseNotes, ExecuteShowReleaseNotes));
            commandBindings.Add(new CommandBinding(MainCommands.ShowWhatsNew, ExecuteShowWhatsNew));
            commandBindings.Add(new CommandBinding(MainCommands.ShowWhatsNewPdf, ExecuteShowWhatsNewPdf));
            commandBindings.Add(new CommandBinding(MainCommands.ReimportExisting, ExecuteReimportExisting, CanExecuteReimportExisting));
            commandBindings.Add(new CommandBinding(MainCommands.ViewTutorial, ExecuteViewTutorial));
            commandBindings.Add(new CommandBinding(MainCommands.NextTutorial, ExecuteNextTutorial));
            commandBindings.Add(new CommandBinding(MainCommands.PreviousTutorial, ExecutePreviousTutorial));
            commandBindings.Add(new CommandBinding(MainCommands.OpenTutorialOverview, ExecuteOpenTutorialOverview));
            commandBindings.Add(new CommandBinding(MainCommands.ReimportSpecificModel, ExecuteReimportSpecificModel, CanExecuteReimportSpecificModel));
        }

        /// <summary>
        /// Opens the online what's-new page in the default handler. The help language comes from
        /// the current UI culture and is inserted with the release year into the address.
        /// </summary>
        private void ExecuteShowWhatsNew(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(string.Format("http://help.solidworks.com/Help.aspx?V={0}&L={1}&P=6&F=c_wn_visualize.htm",
                ProductVersionUtil.SolidworksReleaseYear,
                LanguageSupportInfo.GetLanguageNameForHelp(CultureInfo.CurrentUICulture)));
        }

        /// <summary>
        /// Writes the embedded PDF resource to the program data folder and opens it with the
        /// default viewer. If writing or launching fails, it falls back to the online page.
        /// </summary>
        private void ExecuteShowWhatsNewPdf(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var path = Path.Combine(PathSettings.FolderPaths.ProgramDataViz, "whatsnew.pdf");
                // File.Create overwrites any earlier copy, so each run writes the resource as it
                // is now. The using block disposes the stream even though Close is also called.
                using (var stream = File.Create(path))
                {
                    byte[] bytes = WhatsNewResource.Whats_New_Book;
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                }
                Process.Start(path);
            }
            catch
            {
                // Every exception from writing or launching lands here, and the same event
                // arguments are handed on to the online page handler.
                ExecuteShowWhatsNew(sender, e);
            }
        }

        /// <summary>
        /// Opens the current tutorial's address with a lang query value for the current UI culture.
        /// Which tutorial is current depends on the view model's previous and next calls.
        /// </summary>
        private void ExecuteViewTutorial(object sender, ExecutedRoutedEventArgs e)
        {
            string language = LanguageSupportInfo.GetLanguageNameForTutorials(CultureInfo.CurrentUICulture);
            Process.Start(mainWindowViewModel.Tutorial.Url + "?lang=" + language);
        }

        private void ExecutePreviousTutorial(object sender, ExecutedRoutedEventArgs e)
        {
            mainWindowViewModel.PreviousTutorial();
        }

        private void ExecuteNextTutorial(object sender, ExecutedRoutedEventArgs e)
        {
            mainWindowViewModel.NextTutorial();
        }

        private void ExecuteOpenTutorialOverview(object sender, ExecutedRoutedEventArgs e)
        {
            string language = LanguageSupportInfo.GetLanguageNameForTutorials(CultureInfo.CurrentUICulture);
            // Uses the same tutorial language mapping as ExecuteViewTutorial, but opens a fixed
            // overview address instead of the current tutorial.
            Process.Start("http://my.solidworks.com/training/path/61/solidworks-visualize?lang=" + language);
        }

        private void ExecuteOpenBetaEmail(object sender, ExecutedRoutedEventArgs e)
        {
            // Builds a mailto link with recipient, subject and body all taken from localized
            // resources. The system's default mail handler opens it.
            Process.Start(string.Format("mailto:{0}?subject={1}&body={2}",
                MainResource.WV_Share_Beta_Content_Email,
                MainResource.WV_Share_Beta_Content_Subject,
                MainResource.WV_New_Share_Beta_Content_Body));
        }

        private void ExecuteNextTipOfTheDay(object sender, ExecutedRoutedEventArgs e)
        {
            mainWindowViewModel.NextTipOfTheDay();
        }

        private void ExecutePreviousTipOfTheDay(object sender, ExecutedRoutedEventArgs e)
        {
            mainWindowViewModel.PreviousTipOfTheDay();
        }

        private void ExecuteOpenShareEmail(object sender, ExecutedRoutedEventArgs e)
        {
            // Same as the beta mail but with no recipient, so the user picks one in the mail
            // client.
            Process.Start(string.Format("mailto:?subject={0}&body={1}",
                MainResource.WV_Share_Subject,
                MainResource.WV_New_Share_Body_New));
        }

        /// <summary>
        /// Opens a sample or listed project with the importer path, after the usual unload and
        /// viewport-closing checks.
        /// </summary>
        private void ExecuteOpenSampleDocument(object sender, ExecutedRoutedEventArgs e)
        {
            // No null check is made; the parameter is expected to always be this view model.
            var viewModel = e.Parameter as SamplesAndRecentDocumentsViewModel;

            string filePathOfProjectToOpen;

            // The folder path is used as it is when it already ends in a project package
            // extension. Otherwise the entry's Name is appended as the file inside that folder.
            if (DaldarixFileOperations.ContainsDaldarixProjectPackageFileExtension(viewModel.PathToFolder))
            {
                filePathOfProjectToOpen = viewModel.PathToFolder;
            }
            else
            {
                filePathOfProjectToOpen = Path.Combine(viewModel.PathToFolder, viewModel.Name);
            }
            
            // The path is worked out before the user is asked to unload the current project, so
            // the prompt appears only once the target is known.
            DocumentClosingOptions result = ProjectUnloadIsCanceled();

            if (result == DocumentClosingOptions.Cancel)
            {
                return;
            }

            // Only a Close answer closes viewports. Any other non-Cancel option goes on to open
            // the file with the viewports still in place.
            if (result == DocumentClosingOptions.Close)
            {
                if (!mainWindowController.CloseAllViewports())  // if there are Viewports that can not be closed -> cancel everything
                {
                    return;
                }
            }

            DataModelImporterOptions dataModelImporterOptions = new DataModelImporterOptions(filePathOfProjectToOpen);

            documentManager.OpenFile(dataModelImporterOptions);
        }

        /// <summary>
        /// Always enabled. The Execute handler ignores any parameter that is not a
        /// SamplesAndRecentDocumentsViewModel.
        /// </summary>
        private void CanDownloadSampleDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExecuteDownloadSampleDocument(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = e.Parameter as SamplesAndRecentDocumentsViewModel;
            if (viewModel != null)
            {
                viewModel.DownloadSample();
            }
        }

        /// <summary>
        /// Calls into the current document with no null check. CanExecuteReimportSpecificModel
        /// enables this command only while a current document exists.
        /// </summary>
        void ExecuteReimportSpecificModel(object sender, ExecutedRoutedEventArgs e)
        {
            mainWindowViewModel.CurrentDocument.ReimportSpecificModel();
            e.Handled = true;
        }

        void CanExecuteReimportSpecificModel(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mainWindowViewModel.CurrentDocument != null)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        void ExecuteReimportExisting(object sender, ExecutedRoutedEventArgs e)
        {
            mainWindowViewModel.CurrentDocument.ReimportAllSourceFiles();
            e.Handled = true;
        }

        /// <summary>
        /// Enabled only when a document is open, its model list is not null, and at least one
        /// model's import file can be located. An empty list therefore disables reimport.
        /// </summary>
        void CanExecuteReimportExisting(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mainWindowViewModel.CurrentDocument != null &&
                mainWindowViewModel.CurrentDocument.AllModels != null 
                && mainWindowViewModel.CurrentDocument.AllModels.Any(x=>x.ImportFileLocatable))
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

		/// <summary>
		/// Check if current Project can be unloaded
		/// </summary>
		/// <returns>The closing option chosen for the current project</returns>
		private DocumentClosingOptions ProjectUnloadIsCanceled()
        {
            // With no project loaded there is nothing to unload, so Close is returned and callers
            // go on to close viewports. Otherwise the document manager decides through its closing
            // prompt, owned by the main window, and writes the choice into args.
            if (mainDocumentController.ProjectIsLoaded)
            {
                DocumentClosingEventArgs args = new DocumentClosingEventArgs();
                documentManager.Closing(args, mainWindowController.Window);
                return args.ClosingOptions;
            }
            return DocumentClosingOptions.Close;
        }

        /// <summary>
        /// A null CurrentViewport counts as ready. Only an initializing viewport or a document that
        /// is still loading blocks the command.
        /// </summary>
        private void CanExecuteNewDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !mainWindowViewModel.LoadingDocument &&
                           (mainWindowViewModel.CurrentViewport == null || !mainWindowViewModel.CurrentViewport.IsInitializing);
        }

        /// <summary>
        /// Handled is set only after a new project is created. Cancelling, or a viewport that
        /// refuses to close, leaves the event unhandled.
        /// </summary>
        private void ExecuteNewDocument(object sender, ExecutedRoutedEventArgs e)
        {
            var result = ProjectUnloadIsCanceled();
            if (result == DocumentClosingOptions.Cancel)
            {
                return;
            }

            if (result == DocumentClosingOptions.Close)
            {
                if (!mainWindowController.CloseAllViewports())  // if there are Viewports that can not be closed -> cancel everything
                {
                    return;
                }
            }

            documentManager.NewProject();
            e.Handled = true;
        }

        private void CanExecuteOpenDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !mainWindowViewModel.LoadingDocument &&
                           (mainWindowViewModel.CurrentViewport == null || !mainWindowViewModel.CurrentViewport.IsInitializing);
        }

        private void ExecuteOpenDocument(object sender, ExecutedRoutedEventArgs e)
        {
            // When the command carries a list of paths, the first entry decides whether the
            // request is consumed without opening anything.
            var selectedFiles = e.Parameter as List<String>;
            if (selectedFiles != null)
            {
                var lastFile = selectedFiles[0];
                // An empty list makes the index throw before any check. A null list skips this
                // block and goes straight to the open dialog.
                var extension = Path.GetExtension(lastFile);
                if (extension != null)
                {
                    // An .hdr or .exr image, or a material package, is consumed here outside
                    // palette mode when a BackgroundViewModel is registered in the context.
                    // Comparison is case-insensitive, so ".EXR" matches too.
                    if ((extension.ToLowerInvariant().Equals(".hdr") || extension.ToLowerInvariant().Equals(".exr") ||
                         DaldarixFileOperations.ContainsDaldarixMaterialPackageFileExtension(lastFile)) &&
                        !context.Get<EasyModeViewModel>().IsPaletteMode &&
                        context.Get<BackgroundViewModel>() != null)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }

            // Only a Cancel answer stops here. Unlike the other open paths, viewports are not
            // closed before the file dialog is shown.
            if (ProjectUnloadIsCanceled() == DocumentClosingOptions.Cancel)
            {
                return;
            }
            var openFileDialog = fileDialogManager.OpenProjectFileDialog;

            // The dialog is owned by the Win32 wrapper of the main window. Any result other than
            // OK leaves settings unchanged and opens nothing.
            if (openFileDialog.ShowDialog(fileDialogManager.Win32Window) == DialogResult.OK)
            {
                // The chained assignment both remembers the chosen folder for this dialog's next
                // use and stores it in user settings. The filter index is stored as well.
                openFileDialog.InitialDirectory = userSettings.LastOpenedProjectPath = Path.GetDirectoryName(openFileDialog.FileName);

                userSettings.LastOpenedProjectFilterIndex = openFileDialog.FilterIndex;

                documentManager.OpenFile(new DataModelImporterOptions(openFileDialog.FileName));
            }

            // Marked handled whether or not a file was picked, so the command is not routed
            // further after the dialog closes.
            e.Handled = true;
        }
        
        /// <summary>
        /// Marks the event handled first, so a null or empty project path is consumed silently as
        /// well.
        /// </summary>
        private void ExecuteOpenProject(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            string projectFile = e.Parameter as string;
            
            if (string.IsNullOrEmpty(projectFile))
            {
                return;
            }

            HandleOpenProject(projectFile);
        }

        /// <summary>
        /// Applies the same unload and viewport-closing sequence as the other open paths, then
        /// opens the path as a project rather than through the file importer.
        /// </summary>
        private void HandleOpenProject(string projectFile)
        {
            DocumentClosingOptions result = ProjectUnloadIsCanceled();

            if (result == DocumentClosingOptions.Cancel)
            {
                return;
            }

            if (result == DocumentClosingOptions.Close)
            {
                if (!mainWindowController.CloseAllViewports())  // if there are Viewports that can not be closed -> cancel everything
                {
                    return;
                }
            }
            
            documentManager.OpenProject(projectFile);
        }

        /// <summary>
        /// Uses the same readiness rule as New and Open: no document loading and no initializing
        /// viewport.
        /// </summary>
        private void CanExecuteOpenRecentDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !mainWindowViewModel.LoadingDocument &&
                           (mainWindowViewModel.CurrentViewport == null || !mainWindowViewModel.CurrentViewport.IsInitializing);
        }

        /// <summary>
        /// Any parameter that is not a SamplesAndRecentDocumentsViewModel is ignored, and no unload
        /// prompt is shown.
        /// </summary>
        private void ExecuteOpenRecentDocument(object sender, ExecutedRoutedEventArgs e)
        {
            SamplesAndRecentDocumentsViewModel viewModel = e.Parameter as SamplesAndRecentDocumentsViewModel;
            if (viewModel != null)
            {
                DocumentClosingOptions result = ProjectUnloadIsCanceled();

                if (result == DocumentClosingOptions.Cancel)
                {
                    return;
                }

                if (result == DocumentClosingOptions.Close)
                {
                    if (!mainWindowController.CloseAllViewports())  // if there are Viewports that can not be closed -> cancel everything
                    {
                        return;
                    }
                }

                // Entries flagged IsSolidworksProject are opened through the file importer with
                // their stored path. All others are opened directly as projects.
                if (viewModel.IsSolidworksProject)
                {
                    documentManager.OpenFile(new DataModelImporterOptions(viewModel.PathToFolder));
                    return;
                }
                
                documentManager.OpenProject(viewModel.PathToFolder);
            }
        }

        /// <summary>
        /// Removes only the entry from the view model's recent list. The project files themselves
        /// are left untouched.
        /// </summary>
        private void ExecuteRemoveRecentDocument(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = e.Parameter as SamplesAndRecentDocumentsViewModel;

            if (viewModel != null)
            {
                mainWindowViewModel.RecentDocuments.Remove(viewModel);
            }
        }
      
        /// <summary>
        /// The null-conditional call combined with == true treats a missing PlatformManager
        /// instance the same as a disconnected one, so the command stays disabled.
        /// </summary>
        private void CanExecuteOpenFromPlatform(object sender, CanExecuteRoutedEventArgs e)
        {
              e.CanExecute =  !mainWindowViewModel.LoadingDocument &&
                           (mainWindowViewModel.CurrentViewport == null ||
                            !mainWindowViewModel.CurrentViewport.IsInitializing) && 
                            PlatformManager.GetInstance()?.IsConnected() == true;
        }

        /// <summary>
        /// Does nothing when no PlatformManager instance exists. The false argument is passed
        /// through to LaunchSearchApp unchanged.
        /// </summary>
        private void ExecuteOpenFromPlatform(object sender, ExecutedRoutedEventArgs e)
        {
            PlatformManager.GetInstance()?.LaunchSearchApp(false);
        }

        /// <summary>
        /// Needs a loaded project and a connected platform, and there must be no document loading.
        /// </summary>
        private void CanExecutePlatformSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !mainWindowViewModel.LoadingDocument &&
                mainDocumentController.ProjectIsLoaded && PlatformManager.GetInstance()?.IsConnected() == true;
        }

        /// <summary>
        /// Shows the document's own refusal message when saving is not allowed. Otherwise it passes
        /// the project path, or an empty string if there is none, with true to ProcessSave.
        /// </summary>
        private void ExecuteQuickPlatformSave(object sender, ExecutedRoutedEventArgs e)
        {
            string message;
            if (!mainWindowViewModel.CurrentDocument.GetIsSavingAllowed(out message))
            {
                notifications.Show(message, NotificationButtons.OK, NotificationTypes.GenericWarning);
                return;
            }
            PlatformManager.GetInstance().ProcessSave(mainWindowViewModel.CurrentDocument.ProjectFilePath ?? "", true);
        }

        /// <summary>
        /// Same checks as the quick save, but passes false to ProcessSave for the Save As variant.
        /// </summary>
        private void ExecutePlatformSaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            string message;
            if (!mainWindowViewModel.CurrentDocument.GetIsSavingAllowed(out message))
            {
                notifications.Show(message, NotificationButtons.OK, NotificationTypes.GenericWarning);
                return;
            }
            PlatformManager.GetInstance().ProcessSave(mainWindowViewModel.CurrentDocument.ProjectFilePath ?? "", false);
        }
        
        /// <summary>
        /// Local save also depends on the product feature flag, so it can stay disabled even when a
        /// project is loaded.
        /// </summary>
        private void CanExecuteSaveDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !mainWindowViewModel.LoadingDocument &&
                mainDocumentController.ProjectIsLoaded && productSettings.FeatureSettings.SupportsProjectSave;
        }

        private void ExecuteSaveDocument(object sender, ExecutedRoutedEventArgs e)
        {
            string message;
            if (!mainWindowViewModel.CurrentDocument.GetIsSavingAllowed(out message))
            {
                notifications.Show(message, NotificationButtons.OK, NotificationTypes.GenericWarning);
                return;
            }

            // For a project from an old-format file, the user is asked first. OK turns the save
            // into Save As, and Cancel, or any other result, saves nothing.
            if (documentManager.IsOldBIFFile)
            {
                var userResult = notifications.Show(ApplicationLayerResource.DCH_bif_file_extension_is_not_longer_supported,
                    NotificationButtons.OKCancel, NotificationTypes.GenericQuestion);
                switch (userResult)
                {
                    case NotificationResult.Cancel:
                        break;
                    case NotificationResult.OK:
                        documentManager.SaveProjectAs(false);
                        break;
                }
            }
            else
            {
                documentManager.SaveProject(false);
            }
        }


        /// <summary>
        /// Uses the same conditions as local Save, so Save As is enabled exactly when Save would be
        /// in the non-platform branch.
        /// </summary>
        private void CanExecuteSaveDocumentAs(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !mainWindowViewModel.LoadingDocument &&
                           mainDocumentController.ProjectIsLoaded && productSettings.FeatureSettings.SupportsProjectSave;
        }

        private void ExecuteSaveDocumentAs(object sender, ExecutedRoutedEventArgs e)
        {
            string message;
            if (!mainWindowViewModel.CurrentDocument.GetIsSavingAllowed(out message))
            {
                notifications.Show(message, NotificationButtons.OK, NotificationTypes.GenericWarning);
                return;
            }
            documentManager.SaveProjectAs(false);
        }

        /// <summary>
        /// Looks at the item selected in the docking manager's main document pane. Anything that is
        /// not a DocumentContent, or no selection, disables Close.
        /// </summary>
        private void CanExecuteClose(object sender, CanExecuteRoutedEventArgs e)
        {
            var dc = mainWindowController.Window.DockingManager.MainDocumentPane.SelectedItem as DocumentContent;
            e.CanExecute = dc != null && dc.IsCloseable;
        }

        /// <summary>
        /// Repeats the CanExecute test, so a direct invocation on a non-closable or missing
        /// selection returns without effect.
        /// </summary>
        private void ExecuteClose(object sender, ExecutedRoutedEventArgs e)
        {
            var dc = mainWindowController.Window.DockingManager.MainDocumentPane.SelectedItem as DocumentContent;
            if (dc == null || !dc.IsCloseable)
            {
                return;
            }
            dc.Close();
        }

        /// <summary>
        /// Enabled under the same condition as Close: a closable document selected in the main
        /// document pane.
        /// </summary>
        private void CanExecuteRemoveUnreferencedItems(object sender, CanExecuteRoutedEventArgs e)
        {
            var dc = mainWindowController.Window.DockingManager.MainDocumentPane.SelectedItem as DocumentContent;
            e.CanExecute = dc != null && dc.IsCloseable;
        }

        /// <summary>
        /// Opens the cleanup dialog modally, centred over the main window. Its view model gets the
        /// undo/redo provider and changer, the document view model, the animation provider, the
        /// document manager and notifications.
        /// </summary>
        private void ExecuteRemoveUnreferencedItems(object sender, ExecutedRoutedEventArgs e)
        {
            ProjectCleanerDialog cleaner = new ProjectCleanerDialog
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = mainWindowController.Window,
                DataContext = new ProjectCleanerViewModel(undoRedoDataProvider, mainDocumentController.DocumentViewModel,
                    undoRedoChanger, animationDataProvider, documentManager, notifications),
            };
            cleaner.ShowDialog();
        }

        /// <summary>
        /// Opens the fixed release-notes address with the system's default handler.
        /// </summary>
        private void ExecuteShowReleaseNotes(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start("http://www.solidworks.com/sw/support/Administration_guides/ServicePacks.html");
        }
        #endregion
    }
}
