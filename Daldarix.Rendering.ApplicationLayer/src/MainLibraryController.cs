/*
 * Connects a library view model to its control by building one tab per local library, and per web
 * library the first time the web view is chosen, and by navigating the current library whenever it
 * or the local/web toggle changes. The constructor registers the two property handlers, and
 * SetView must run before any tabs exist. Each local tab's file browser gets an Open command
 * binding chosen by library type. That binding forwards the opened paths to an application
 * command, either as one path only or as each path in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI.Commands;
using Daldarix.UI.FilesAndFolders;
using Daldarix.UI.Main;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Mediates between MainLibraryViewModel, which holds the library lists, tab lists, current
    /// library and browse toggle, and the WPF tabs and file browser controls it builds for them.
    /// </summary>
    internal class MainLibraryController
    {
        private readonly MainLibraryViewModel viewModel;
        /// <summary>
        /// Keeps the observer that runs the two handlers registered in the constructor when the
        /// matching view model properties report a change.
        /// </summary>
        private readonly PropertyObserver<MainLibraryViewModel> viewModelObserver;
        private MainLibraryControl mainLibraryControl;

        public MainLibraryController(MainLibraryViewModel viewModel)
        {
            this.viewModel = viewModel;
            viewModelObserver = new PropertyObserver<MainLibraryViewModel>(viewModel);

            // Changing CurrentLibrary causes navigation inside the new library, and flipping
            // BrowseLocalLibrary swaps between the local and web library sets.
            viewModelObserver.RegisterHandler(x => x.CurrentLibrary, x => HandleCurrentLibraryChanged());
            viewModelObserver.RegisterHandler(x => x.BrowseLocalLibrary, x => HandleBrowseLocalLibraryChanged());
        }

        public void SetView(MainLibraryControl view)
        {
            // A null view is ignored, so no tabs are built and no initial library is chosen.
            if (view == null)
            {
                return;
            }

            view.DataContext = viewModel;
            mainLibraryControl = view;

            // Tabs are built before the current library is picked, so the tab list already holds
            // every library present at this point.
            SetupTabs();

            // The Appearances library becomes the starting library when one exists; otherwise
            // CurrentLibrary is left as it was.
            var materialLibrary = viewModel.Libraries.FirstOrDefault(x => x.LibraryType == LibraryType.Appearances);

            if (materialLibrary != null)
            {
                viewModel.CurrentLibrary = materialLibrary;
                var metalPaint = Path.Combine(materialLibrary.CurrentFolder, "Metallic Paint");

                // Directory.GetFiles lists only files directly inside the folder, so a "Metallic
                // Paint" folder holding only subfolders counts as empty and becomes the initial
                // folder.
                if (Directory.Exists(metalPaint) && Directory.GetFiles(metalPaint).Length == 0)
                {
                    materialLibrary.SetInitialFolder(metalPaint);
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Marks the Open as handled and passes the project path to OpenProject, but only when
        /// exactly one path was opened.
        /// </summary>
        private void ExecuteProjectLibraryOpen(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            ExecuteOpenSingleLibrary(e.Parameter, e.Source as IInputElement, MainCommands.OpenProject);
        }

        private void ExecuteModelLibraryOpen(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // The parameter goes to Import unchanged, whether it is a single path or a list of
            // paths.
            ModelCommands.Import.Execute(e.Parameter, e.Source as IInputElement);
        }

        private void ExecuteMaterialLibraryOpen(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            ExecuteOpenSingleLibrary(e.Parameter, e.Source as IInputElement, MaterialCommands.Load);
        }

        private void ExecuteCameraLibraryOpen(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            ExecuteOpenSingleLibrary(e.Parameter, e.Source as IInputElement, CameraCommands.Load);
        }

        private void ExecuteEnvironmentLibraryOpen(object sender, ExecutedRoutedEventArgs e)
        {
            // Environments, plates and textures load every opened path, one command execution per
            // path.
            ExecuteOpenAllLibraries(e.Parameter, e.Source as IInputElement, EnvironmentCommands.Load);
            e.Handled = true;
        }

        private void ExecutePlateLibraryOpen(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteOpenAllLibraries(e.Parameter, e.Source as IInputElement, BackplateCommands.Load);
            e.Handled = true;
        }

        private void ExecuteTextureLibraryOpen(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteOpenAllLibraries(e.Parameter, e.Source as IInputElement, MaterialCommands.LoadTexture);
            e.Handled = true;
        }

        private void ExecuteImageLibraryOpen(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Image opening passes the parameter through unchanged, like model import.
            MainCommands.OpenImage.Execute(e.Parameter, e.Source as IInputElement);
        }
        #endregion Event Handlers

        /// <summary>
        /// A string is not an IEnumerable&lt;string&gt;, so a single path string takes the else
        /// branch and goes straight to the command.
        /// </summary>
        private static void ExecuteOpenSingleLibrary(object param, IInputElement element,
                                                     RoutedCommand command)
        {
            if (param is IEnumerable<string>)
            {
                var paths = (IEnumerable<string>)param;

                // A list of zero or several paths does nothing; for example, selecting two
                // projects and opening them opens neither.
                if (paths.Count() != 1)
                {
                    return;
                }

                command.Execute(paths.First(), element);
            }
            else
            {
                command.Execute(param, element);
            }
        }

        /// <summary>
        /// Executes the command once per path in a list, or once for a lone string; any other
        /// parameter, including null, runs nothing.
        /// </summary>
        private static void ExecuteOpenAllLibraries(object libraryParam, IInputElement element,
                                                    RoutedCommand command)
        {
            if (libraryParam is IEnumerable<string>)
            {
                foreach (var path in (IEnumerable<string>)libraryParam)
                {
                    command.Execute(path, element);
                }
            }
            else if (libraryParam is string)
            {
                command.Execute(libraryParam, element);
            }
        }

        /// <summary>
        /// Handles the browse library toggle changed
        /// </summary>
        private void HandleBrowseLocalLibraryChanged()
        {
            // The library type to keep is that of the current library, else that of the first
            // library, else Appearances when there are no libraries.
            LibraryType currentLibraryType;

            if (viewModel.CurrentLibrary != null)
            {
                currentLibraryType = viewModel.CurrentLibrary.LibraryType;
            }
            else
            {
                currentLibraryType = viewModel.Libraries.Count > 0
                                         ? viewModel.Libraries.First().LibraryType
                                         : LibraryType.Appearances;
            }

            ILibraryBrowserViewModel newLibrary;
            string token;

            if (viewModel.BrowseLocalLibrary)
            {
                // Prefers the library of the same type in the newly chosen set, and falls back to
                // the first library of that set.
                newLibrary = viewModel.Libraries.FirstOrDefault(x => x.LibraryType == currentLibraryType)
                             ?? viewModel.Libraries.FirstOrDefault();

                // Local libraries navigate to the full path of their first root folder; First
                // throws if the library has no root folders.
                token = newLibrary != null ? newLibrary.RootFolders.First().FullPath : string.Empty;
            }
            else
            {
                // Web tabs are created only the first time the web view is chosen, which also
                // subscribes to later web library additions.
                if (viewModel.WebLibraryTabs == null || viewModel.WebLibraryTabs.Count == 0)
                {
                    SetupWebTabs();
                }

                newLibrary = viewModel.WebLibraries.FirstOrDefault(x => x.LibraryType == currentLibraryType)
                             ?? viewModel.WebLibraries.FirstOrDefault();

                // Web libraries navigate by the type name as a token, for example "Textures" for
                // LibraryType.Textures.
                token = newLibrary != null ? newLibrary.LibraryType.ToString() : string.Empty;
            }

            if (newLibrary != null)
            {
                viewModel.CurrentLibrary = newLibrary;
                // The explicit NavigateTo makes the chosen library show the token computed above:
                // the root folder for local libraries, the type name for web ones.
                viewModel.CurrentLibrary.NavigateTo(token);
            }
        }

        /// <summary>
        /// Handles the current library changed.
        /// </summary>
        private void HandleCurrentLibraryChanged()
        {
            // Expects CurrentLibrary to be non-null; a null value makes every branch below throw.
            if (!viewModel.BrowseLocalLibrary)
            {
                viewModel.CurrentLibrary.NavigateTo(viewModel.CurrentLibrary.LibraryType.ToString());
            }
            else
            {
                if (viewModel.CurrentLibrary.Recents.Count > 0)
                {
                    // Goes back to the most recent entry, which is the last one in Recents; with
                    // three entries that is index 2.
                    viewModel.CurrentLibrary.NavigateTo(viewModel.CurrentLibrary.Recents[viewModel.CurrentLibrary.Recents.Count - 1]);
                }
                else
                {
                    viewModel.CurrentLibrary.NavigateTo(viewModel.CurrentLibrary.RootFolders.ElementAt(0).FullPath);
                }
            }
        }

        /// <summary>
        /// Creates the tab.
        /// </summary>
        private TabItem CreateTab(WebLibraryViewModel fileViewModel)
        {
            var fileBrowserControl = new WebFileBrowserControl();
            // Downloads from a web tab go through the shared WebLibraryCommands.DownloadWebFiles
            // command.
            fileBrowserControl.DownloadCommand = WebLibraryCommands.DownloadWebFiles;

            // The binding has no source, so it resolves against the DataContext inherited from the
            // TabItem, which is the web library view model.
            fileBrowserControl.SetBinding(WebFileBrowserControl.CurrentFolderProperty,
                                          new Binding("SelectedFolder"));

            return new TabItem()
                       {
                           Header = fileViewModel.Title,
                           Content = fileBrowserControl,
                           DataContext = fileViewModel
                       };
        }

        /// <summary>
        /// Creates the tab.
        /// </summary>
        private TabItem CreateTab(FileLibraryViewModel fileViewModel)
        {
            var fileBrowserControl = new FileBrowserControl();

            // Keeps the browser's current folder in step with the library view model's
            // CurrentFolder through the tab's DataContext.
            fileBrowserControl.SetBinding(FileBrowserControl.CurrentFolderProperty,
                                          new Binding("CurrentFolder"));

            var result = new TabItem()
                             {
                                 Header = fileViewModel.Title,
                                 Content = fileBrowserControl,
                                 DataContext = fileViewModel
                             };

            // The Open binding sits on the browser control, so an Open raised inside this tab
            // reaches the handler for its library type. Library types not listed here get no
            // binding.
            if (fileViewModel.LibraryType == LibraryType.Projects)
            {
                fileBrowserControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecuteProjectLibraryOpen));
            }
            else if (fileViewModel.LibraryType == LibraryType.Models)
            {
                fileBrowserControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecuteModelLibraryOpen));
            }
            else if (fileViewModel.LibraryType == LibraryType.Appearances)
            {
                fileBrowserControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecuteMaterialLibraryOpen));
            }
            else if (fileViewModel.LibraryType == LibraryType.Cameras)
            {
                fileBrowserControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecuteCameraLibraryOpen));
            }
            else if (fileViewModel.LibraryType == LibraryType.Environments)
            {
                fileBrowserControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecuteEnvironmentLibraryOpen));
            }
            else if (fileViewModel.LibraryType == LibraryType.Plates)
            {
                fileBrowserControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecutePlateLibraryOpen));
            }
            else if (fileViewModel.LibraryType == LibraryType.Textures)
            {
                fileBrowserControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecuteTextureLibraryOpen));
            }
            else if (fileViewModel.LibraryType == LibraryType.Images)
            {
                fileBrowserControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecuteImageLibraryOpen));
            }

            return result;
        }

        /// <summary>
        /// Setup local library tabs.
        /// </summary>
        private void SetupTabs()
        {
            // Create tabs
            foreach (var library in viewModel.Libraries)
            {
                var fileTab = CreateTab(library);

                // Tabs are appended in the same order as viewModel.Libraries.
                viewModel.LibraryTabs.Add(fileTab);
            }

            // Subscribing after the loop means libraries that already exist are not given a second
            // tab, and later additions get one each through LibrariesCollectionChanged.
            viewModel.Libraries.CollectionChanged += LibrariesCollectionChanged;
        }

        /// <summary>
        /// Setup web library tabs.
        /// </summary>
        private void SetupWebTabs()
        {
            // Create tabs
            foreach (var library in viewModel.WebLibraries)
            {
                var fileTab = CreateTab(library);

                viewModel.WebLibraryTabs.Add(fileTab);
            }

            // Later additions to WebLibraries get a tab each through
            // WebLibrariesCollectionChanged.
            viewModel.WebLibraries.CollectionChanged += WebLibrariesCollectionChanged;
        }

        /// <summary>
        /// Handles events when Items is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void LibrariesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var oldItems = e.OldItems;
            var newItems = e.NewItems;

            // Only added items are acted on, each appended as a new tab in arrival order; OldItems
            // is read but not used.
            if (newItems != null)
            {
                foreach (var newItem in newItems)
                {
                    viewModel.LibraryTabs.Add(CreateTab(newItem as FileLibraryViewModel));
                }
            }
        }

        /// <summary>
        /// Handles events when Items is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void WebLibrariesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var oldItems = e.OldItems;
            var newItems = e.NewItems;

            // Same pattern as the local handler: each added web library becomes a tab appended to
            // WebLibraryTabs.
            if (newItems != null)
            {
                foreach (var newItem in newItems)
                {
                    viewModel.WebLibraryTabs.Add(CreateTab(newItem as WebLibraryViewModel));
                }
            }
        }
    }
}
