/*
 * Hosts the application's main window and manages the tabs in its AvalonDock document pane. Start
 * must run once before anything else touches Window. It builds the window, attaches the long-lived
 * document command handlers and the bindings below, and subscribes to the project document's
 * Initialized and ShuttingDown events. Those two events drive the viewport lifecycle. Loading a
 * project opens a viewport tab, and its view context's command handlers are attached to the same
 * window. Shutting down closes every viewport, detaching those handlers and disposing each view
 * context. Viewport commands go to the view context of the selected viewport tab, or of the first
 * open viewport, and the renderer methods restart the renderer manager from the user settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using AvalonDock;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.Adorners;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.ApplicationLayer.CommandHandlers;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.DragDrop;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI;
using Daldarix.UI.Commands;
using Daldarix.UI.Configuration;
using Daldarix.UI.Main;
using Daldarix.UI.Options;
using Daldarix.UI.WebBrowsing;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Creates the main window of the document, attaches the command handlers to it and opens a
    /// viewport document for every project the document loads. The document and view contexts
    /// build the handlers; the handlers of a viewport are attached while the viewport is open.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MainWindowController : DispatcherObject, IMainWindowController
    {
        /// <summary>
        /// Content type descriptions for the tabs. The viewport, image viewer and web browser
        /// values also serve as the tab title when no file name or host is known.
        /// </summary>
        private const string ViewportContentType = "Viewport";
        private const string RenderOutputContentType = "RenderOutput";
        private const string ImageViewerContentType = "ImageViewer";
        private const string WebBrowserContentType = "WebBrowser";

        private readonly IMainDocumentContext documentContext;
        private readonly IMainWindowProvider mainWindowProvider;
        /// <summary>
        /// Built once in Start and attached to the window for its whole life; unlike the
        /// per-viewport handlers, nothing here ever detaches them.
        /// </summary>
        private readonly List<CommandHandlersBase> documentCommandHandlers = new List<CommandHandlersBase>();
        /// <summary>
        /// Open viewports in opening order. The first entry is the target of viewport commands
        /// whenever the selected tab is not a viewport.
        /// </summary>
        private readonly List<OpenViewport> viewports = new List<OpenViewport>();
        private MainWindowViewModel mainWindowViewModel;
        private IProjectDocument projectDocument;
        /// <summary>
        /// Created on first use by ShowRenderOutputView and kept after its tab closes, so IsTabOpen
        /// can tell when it must be rebuilt.
        /// </summary>
        private DocumentContent renderOutputDocument;

        public MainWindowController(IMainDocumentContext documentContext, IMainWindowProvider mainWindowProvider)
        {
            this.documentContext = documentContext;
            this.mainWindowProvider = mainWindowProvider;
            // Every construction overwrites the static Instance, so WindowInstance always reads
            // the most recently created controller.
            Instance = this;
        }

        /// <summary>
        /// The controller of the application's main window, once it is built.
        /// </summary>
        public static MainWindowController Instance { get; private set; }

        public static MainWindow WindowInstance
        {
            // Null until a controller exists and its Start has created the window.
            get { return Instance?.Window; }
        }

        public MainWindow Window { get; private set; }

        public IntPtr WindowHandle
        {
            // Before Start this returns IntPtr.Zero. After Start, WindowInteropHelper reports zero
            // until the window has been shown and its native handle created.
            get { return Window == null ? IntPtr.Zero : new WindowInteropHelper(Window).Handle; }
        }

        public CursorAdorner CursorAdorner { get; private set; }

        public MainWindowDragDropManager WelcomeViewDragDropManager { get; private set; }

        public IMainDocumentController DocumentController
        {
            get { return documentContext.MainDocumentController; }
        }

        public EasyModeViewModel EasyModeViewModel
        {
            get { return mainWindowViewModel?.EasyModeViewModel; }
        }

        /// <summary>
        /// Whether the mode toolbar stays shown; it is pinned while easy mode is hidden.
        /// </summary>
        public bool ToolbarPinned
        {
            // Reads false while there is no window, and a Hidden container also counts as not
            // pinned.
            get { return Window != null && Window.ModeControlContainer.Visibility == Visibility.Visible; }
            set
            {
                // Setting the value before Start has no effect.
                if (Window != null)
                {
                    Window.ModeControlContainer.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        public DocumentContent CurrentDocumentTab
        {
            // Null when there is no window or when the selected pane item is not a
            // DocumentContent.
            get { return Window?.DocumentPane.SelectedItem as DocumentContent; }
            set
            {
                // A null value is ignored, so this setter cannot clear the selection.
                if (Window != null && value != null)
                {
                    Window.DocumentPane.SelectedItem = value;
                }
            }
        }

        /// <summary>
        /// Builds the main window, attaches the document's command handlers to it, wires the
        /// document events that open and close viewports and shows the window.
        /// </summary>
        public void Start()
        {
            // Cast to the concrete view model because its viewport, image viewer and web browser
            // collections are used throughout this class.
            mainWindowViewModel = (MainWindowViewModel)documentContext.MainWindowViewModel;
            projectDocument = documentContext.Get<IProjectDocument>();

            Window = new MainWindow { DataContext = mainWindowViewModel };
            // The provider and the error reporter receive the window before any handler is
            // attached.
            mainWindowProvider.MainWindow = Window;
            documentContext.Get<IErrorReporter>().MainWindow = Window;
            // Every CanExecute query inside the window passes through the window's own preview
            // handler first.
            CommandManager.AddPreviewCanExecuteHandler(Window, Window.PreviewCanExecuteHandler);

            // The document-wide handlers stay attached for the life of the window.
            documentCommandHandlers.Add(documentContext.Get<DocumentCommandHandlers>());
            // The view handlers are built by the context with this controller and the concrete
            // document controller as arguments.
            documentCommandHandlers.Add(documentContext.Get<ViewCommandHandlers>(this, (MainDocumentController)DocumentController));
            documentCommandHandlers.Add(documentContext.Get<DeveloperCommandHandlers>());
            documentCommandHandlers.Add(documentContext.Get<WindowsShellCommandHandlers>());
            documentCommandHandlers.Add(documentContext.Get<ThumbnailCommandHandlers>());
            foreach (var handlers in documentCommandHandlers)
            {
                handlers.AttachCommandBindings(Window);
            }

            AddCommandBindings();

            // The document palette gets its controller wired to the view before it is placed in
            // the window.
            var documentControl = new MainDocumentControl { DataContext = documentContext.DocumentViewModel };
            documentContext.Get<MainDocumentViewController>().SetView(documentControl);
            Window.PaletteControl.Content = documentControl;
            documentContext.Get<MainLibraryController>((MainLibraryViewModel)documentContext.MainLibraryViewModel).SetView(Window.LibraryControl);
            new PaletteDockingController(Window).Initialize();

            // The drag and drop manager is bound to the welcome view, which is shown while no
            // project is loaded.
            WelcomeViewDragDropManager = documentContext.Get<MainWindowDragDropManager>();
            WelcomeViewDragDropManager.SetView(Window.WelcomeViewDocument);
            CursorAdorner = new CursorAdorner(Window.MainGrid);
            // The adorner is added only once the window has loaded, because GetAdornerLayer finds
            // no layer before the visual tree exists. The null-conditional skips the add if no
            // layer is found even then.
            Window.Loaded += (sender, args) => AdornerLayer.GetAdornerLayer(Window.MainGrid)?.Add(CursorAdorner);

            documentContext.HotkeyManager.InitializeKeyBindings(Window);

            // These subscriptions drive the viewport lifecycle: Initialized opens the first
            // viewport and ShuttingDown closes them all.
            projectDocument.Initialized += ProjectDocumentInitialized;
            projectDocument.ShuttingDown += ProjectDocumentShuttingDown;
            Window.Closing += WindowClosing;
            // Keeps the view model's selected content in step with the tab selection. It receives
            // null when the selected item is not a DocumentContent.
            Window.DocumentPane.SelectionChanged += (sender, args) => mainWindowViewModel.SelectedDocumentContent = CurrentDocumentTab;

            // Platform integration starts only under the Is3DxWorks license, and the same check
            // gates the platform notification after a project loads.
            if (mainWindowViewModel.ProductSettings.License.Is3DxWorks)
            {
                documentContext.PlatformManager.Initialize();
            }

            // The renderer is started before the window is shown.
            InitializeRendererApiManager(true);

            Application.Current.MainWindow = Window;
            Window.Show();
        }

        #region Command bindings

        /// <summary>
        /// These bindings go on the window directly rather than through a handler class. The
        /// viewport commands look up the current view context each time they run, so they follow
        /// whichever viewport tab is selected. When no viewport is open, the null-conditional makes
        /// their execute side do nothing.
        /// </summary>
        private void AddCommandBindings()
        {
            // The CanExecute side goes through CanExecuteInViewport, which has already ruled out a
            // null CurrentViewContext, so the executor is reached without a second null check.
            Window.CommandBindings.Add(new CommandBinding(MainCommands.Import,
                (sender, e) => CurrentViewContext?.Get<ImportCommandExecutor>().ExecuteImport(sender, e),
                (sender, e) => CanExecuteInViewport(e, executor => CurrentViewContext.Get<ImportCommandExecutor>().CanExecuteImport(sender, executor))));
            Window.CommandBindings.Add(new CommandBinding(MainCommands.Export,
                (sender, e) => CurrentViewContext?.Get<ExportCommandExecutor>().ExecuteExport(sender, e),
                (sender, e) => CanExecuteInViewport(e, executor => CurrentViewContext.Get<ExportCommandExecutor>().CanExecuteExport(sender, executor))));
            // Export Selected passes the data models selected in the document palette at the
            // moment the command runs or is queried.
            Window.CommandBindings.Add(new CommandBinding(MainCommands.ExportSelected,
                (sender, e) => CurrentViewContext?.Get<ExportCommandExecutor>().ExecuteExportSelected(documentContext.DocumentViewModel.SelectedDataModels),
                (sender, e) => CanExecuteInViewport(e, executor => CurrentViewContext.Get<ExportCommandExecutor>().CanExecuteExportSelected(documentContext.DocumentViewModel.SelectedDataModels, executor))));
            // Exit only closes the window. The prompt about unsaved work, and any cancellation,
            // happen in WindowClosing.
            Window.CommandBindings.Add(new CommandBinding(MainCommands.Exit, (sender, e) => Window.Close()));
            // A new viewport can be opened only after ProjectDocumentInitialized has set
            // ProjectIsLoaded.
            Window.CommandBindings.Add(new CommandBinding(MainCommands.OpenViewport,
                (sender, e) => OpenViewportDocument(),
                (sender, e) => e.CanExecute = DocumentController.ProjectIsLoaded));
            // Closes the viewport shown in the selected tab, and is enabled only when that tab
            // belongs to an open viewport.
            Window.CommandBindings.Add(new CommandBinding(MainCommands.CloseViewport,
                (sender, e) => CloseViewport(viewports.FirstOrDefault(viewport => viewport.Document == CurrentDocumentTab)),
                (sender, e) => e.CanExecute = viewports.Any(viewport => viewport.Document == CurrentDocumentTab)));
            Window.CommandBindings.Add(new CommandBinding(MainCommands.ShowOptions,
                (sender, e) => documentContext.Get<OptionsController>(new OptionsWindow()).Start()));
            // A parameter that is not a string becomes null, which opens an empty viewer.
            Window.CommandBindings.Add(new CommandBinding(MainCommands.ShowImageViewer,
                (sender, e) => OpenImageViewer(e.Parameter as string)));
            // Accepts a Uri or a string. A string goes through new Uri, which throws
            // UriFormatException for a relative or malformed address, and any other parameter
            // opens a blank browser.
            Window.CommandBindings.Add(new CommandBinding(MainCommands.OpenWebBrowser,
                (sender, e) => OpenWebBrowser(e.Parameter as Uri ?? (e.Parameter is string address ? new Uri(address) : null))));
            Window.CommandBindings.Add(new CommandBinding(MainCommands.ShowOutputViewer, (sender, e) => ShowRenderOutputView()));
            // Each Show and Toggle command from here on flips one boolean on the window view
            // model.
            Window.CommandBindings.Add(new CommandBinding(MainCommands.ShowLibrary,
                (sender, e) => mainWindowViewModel.LibraryVisible = !mainWindowViewModel.LibraryVisible));
            Window.CommandBindings.Add(new CommandBinding(MainCommands.ShowDocument,
                (sender, e) => mainWindowViewModel.DocumentVisible = !mainWindowViewModel.DocumentVisible));
            Window.CommandBindings.Add(new CommandBinding(MainCommands.ShowTimeline,
                (sender, e) => mainWindowViewModel.TimelineVisible = !mainWindowViewModel.TimelineVisible));
            Window.CommandBindings.Add(new CommandBinding(MainCommands.ToggleFullScreen,
                (sender, e) => mainWindowViewModel.FullScreen = !mainWindowViewModel.FullScreen));
            Window.CommandBindings.Add(new CommandBinding(MainCommands.TogglePresentationMode,
                (sender, e) => mainWindowViewModel.PresentationMode = !mainWindowViewModel.PresentationMode));
            Window.CommandBindings.Add(new CommandBinding(MainCommands.ToggleInterfaceLock,
                (sender, e) => mainWindowViewModel.InterfaceLocked = !mainWindowViewModel.InterfaceLocked));
        }

        /// <summary>
        /// A viewport command can run only while a viewport is open; the handler decides the rest.
        /// </summary>
        private void CanExecuteInViewport(CanExecuteRoutedEventArgs e, Action<CanExecuteRoutedEventArgs> canExecute)
        {
            // Checking here lets the executor lambdas use CurrentViewContext without a null check.
            // Each query runs the lookup in FindVisibleViewportViewContext again.
            if (CurrentViewContext == null)
            {
                e.CanExecute = false;
                return;
            }

            canExecute(e);
        }

        #endregion

        #region Viewports

        private IMainViewContext CurrentViewContext
        {
            // Recomputed on every read. It is null when no viewport is open or when the context is
            // not an IMainViewContext.
            get { return FindVisibleViewportViewContext() as IMainViewContext; }
        }

        /// <summary>
        /// The view context of the selected viewport tab, else of the first open viewport.
        /// </summary>
        public IContext FindVisibleViewportViewContext()
        {
            // Example: with viewports A and B open and the output tab selected, no viewport
            // matches the tab, so A, the first opened, is used. With B's tab selected, B is used.
            var viewport = viewports.FirstOrDefault(v => v.Document == CurrentDocumentTab) ?? viewports.FirstOrDefault();
            return viewport?.ViewContext;
        }

        private void ProjectDocumentInitialized(object sender, EventArgs e)
        {
            // Projects load on a worker thread; the views are built on the window's thread.
            if (!CheckAccess())
            {
                // BeginInvoke queues this same handler on the window's dispatcher and returns at
                // once, so the raising thread does not wait for the viewport to be built.
                Dispatcher.BeginInvoke(new Action(() => ProjectDocumentInitialized(sender, e)));
                return;
            }

            // The viewport is opened first because its view context supplies the animation
            // currents that the document controller needs.
            var viewport = OpenViewportDocument();
            var documentController = (MainDocumentController)DocumentController;
            documentController.PostProjectInitialized(viewport.ViewContext.Get<IAnimationCurrents>(), documentContext.Get<IUserWarnings>());
            // Set only after post-initialization, so the OpenViewport command and WindowClosing
            // treat the project as loaded only once setup has finished.
            documentController.ProjectIsLoaded = true;
            documentContext.AnimationTimelineController.PostProjectInitialized();
            if (mainWindowViewModel.ProductSettings.License.Is3DxWorks)
            {
                documentContext.PlatformManager.ProjectInitialized();
            }

            // Hides the welcome view now that a project is shown.
            mainWindowViewModel.ShowWelcomeWindow = false;
        }

        private void ProjectDocumentShuttingDown(object sender, EventArgs e)
        {
            if (!CheckAccess())
            {
                // Unlike the Initialized path, this uses Invoke, so the raising thread blocks
                // until the project has unloaded and every viewport is closed.
                Dispatcher.Invoke(new Action(() => ProjectDocumentShuttingDown(sender, e)));
                return;
            }

            var documentController = (MainDocumentController)DocumentController;
            // A shutdown without a finished load skips the unloading calls, but viewports are
            // closed either way.
            if (documentController.ProjectIsLoaded)
            {
                documentContext.AnimationTimelineController.ProjectUnloading();
                documentController.ProjectUnloading();
                documentController.ProjectIsLoaded = false;
            }

            // Iterates a copy because CloseViewport removes entries from viewports.
            foreach (var viewport in viewports.ToList())
            {
                CloseViewport(viewport);
            }

            mainWindowViewModel.ShowWelcomeWindow = true;
        }

        /// <summary>
        /// Creates a view context for a new viewport, wires its controller to a viewport control,
        /// attaches the viewport's command handlers to the window and shows it as a document tab.
        /// </summary>
        private OpenViewport OpenViewportDocument()
        {
            // Each viewport gets its own view context from the document context. The context owns
            // the viewport controller and the per-view command handlers, and CloseViewport
            // disposes it.
            var viewContext = (IMainViewContext)documentContext.CreateViewContext();
            var view = new MainViewportControl();
            viewContext.MainViewportController.AssignViewport(view);

            var viewport = new OpenViewport(viewContext, view);
            // Every open viewport adds its own bindings to the same window, and they stay attached
            // until CloseViewport detaches them.
            foreach (var handlers in viewport.CommandHandlers)
            {
                handlers.AttachCommandBindings(Window);
            }

            var viewportViewModel = viewContext.ViewportViewModel;
            mainWindowViewModel.ViewportViewModels.Add(viewportViewModel);
            // The new viewport becomes the current one in the view model.
            mainWindowViewModel.CurrentViewport = viewportViewModel;

            // The title is the project file name without its extension, so a file named Bike with
            // any extension gives the tab title Bike. A project with no file name gets the title
            // Viewport.
            var title = string.IsNullOrEmpty(projectDocument.Filename) ? ViewportContentType : Path.GetFileNameWithoutExtension(projectDocument.Filename);
            // The tab is added and selected before the viewport is registered in viewports.
            viewport.Document = AddDocumentContent(view, title, ViewportContentType, true);
            viewports.Add(viewport);
            return viewport;
        }

        /// <summary>
        /// Takes a viewport out of the window: its handlers are detached, its controller shut down
        /// and its view context disposed.
        /// </summary>
        private void CloseViewport(OpenViewport viewport)
        {
            // Null comes from the CloseViewport command when no open viewport matches the selected
            // tab.
            if (viewport == null)
            {
                return;
            }

            // Removing the entry first means FindVisibleViewportViewContext no longer returns this
            // context while it is torn down.
            viewports.Remove(viewport);
            foreach (var handlers in viewport.CommandHandlers)
            {
                handlers.DetachCommandBindings(Window);
            }

            var viewportViewModel = viewport.ViewContext.ViewportViewModel;
            mainWindowViewModel.ViewportViewModels.Remove(viewportViewModel);
            // If the closed viewport was current, the first remaining one becomes current, or null
            // when none is left.
            if (mainWindowViewModel.CurrentViewport == viewportViewModel)
            {
                mainWindowViewModel.CurrentViewport = mainWindowViewModel.ViewportViewModels.FirstOrDefault();
            }

            // Teardown order: detach the control from the controller, shut the controller down,
            // remove the tab, and dispose the view context last, because the earlier steps still
            // reach its controller.
            viewport.ViewContext.MainViewportController.RemoveViewport(viewport.View);
            viewport.ViewContext.MainViewportController.Shutdown();
            Window.DocumentPane.Items.Remove(viewport.Document);
            viewport.ViewContext.Dispose();
        }

        /// <summary>
        /// Asks every viewport tab to close; a tab whose Closing handler cancels stays open.
        /// Returns false when any stayed open.
        /// </summary>
        public bool CloseAllViewports()
        {
            // Iterates a copy because CloseViewport changes viewports. It stops at the first tab
            // that refuses to close, so viewports before it are already closed and those after it
            // stay open.
            foreach (var viewport in viewports.ToList())
            {
                if (!viewport.Document.Close())
                {
                    return false;
                }

                CloseViewport(viewport);
            }

            return true;
        }

        #endregion

        #region Documents

        public DocumentContent AddDocumentContent(UIElement element, string title, string contentType, bool bringToFront)
        {
            var documentContent = new DocumentContent
            {
                Header = title,
                Content = element,
                ContentTypeDescription = contentType
            };
            // The pane's items are the tabs, and each new tab is appended at the end.
            Window.DocumentPane.Items.Add(documentContent);
            if (bringToFront)
            {
                CurrentDocumentTab = documentContent;
            }

            return documentContent;
        }

        public bool IsTabOpen(DocumentContent documentContent)
        {
            // Null counts as not open, which is how ShowRenderOutputView detects that its tab was
            // never built.
            return documentContent != null && Window.DocumentPane.Items.Contains(documentContent);
        }

        public void SetDocumentPaneHeaderEnabled(bool enabled)
        {
            foreach (var documentContent in Window.DocumentPane.Items.OfType<DocumentContent>())
            {
                // With false, only the selected tab stays enabled; with true, every
                // DocumentContent tab is enabled again.
                documentContent.IsEnabled = enabled || documentContent == CurrentDocumentTab;
            }
        }

        public void ActivateAllDocumentTabs()
        {
            // Covers every ManagedContent item, not only the DocumentContent items that
            // SetDocumentPaneHeaderEnabled handles.
            foreach (var documentContent in Window.DocumentPane.Items.OfType<ManagedContent>())
            {
                documentContent.IsEnabled = true;
            }
        }

        public void DisableAllOtherDocumentTabs(ManagedContent activeContent)
        {
            foreach (var documentContent in Window.DocumentPane.Items.OfType<ManagedContent>())
            {
                // Passing null disables every tab.
                documentContent.IsEnabled = documentContent == activeContent;
            }
        }

        /// <summary>
        /// Shows the render output document, building it on first use, and brings it to front.
        /// </summary>
        public DocumentContent ShowRenderOutputView()
        {
            // The tab is rebuilt when it was never created or has been closed. The output
            // controller's existing view is reused when present; otherwise Initialize creates it.
            if (!IsTabOpen(renderOutputDocument))
            {
                var outputController = documentContext.OutputController;
                UIElement outputView = outputController.OutputV ?? outputController.Initialize();
                renderOutputDocument = AddDocumentContent(outputView, "Output", RenderOutputContentType, true);
            }

            // Selecting the tab again brings an existing tab to the front.
            CurrentDocumentTab = renderOutputDocument;
            return renderOutputDocument;
        }

        /// <summary>
        /// Opens an image in a new image viewer document, listing the other images of its folder.
        /// </summary>
        public void OpenImageViewer(string filename)
        {
            var viewModel = new ImageViewerViewModel();
            var view = new ImageViewerControl();
            // The controller is built by the document context with this view and view model.
            var controller = documentContext.Get<ImageViewerController>(view, viewModel);
            if (!string.IsNullOrEmpty(filename))
            {
                // Without a file name the viewer opens empty and the tab is titled ImageViewer.
                controller.OpenFileAndFolder(filename);
            }

            mainWindowViewModel.ImageViewerViewModels.Add(viewModel);
            mainWindowViewModel.CurrentImageViewerViewModel = viewModel;
            // The title keeps the file's extension, unlike viewport titles.
            var document = AddDocumentContent(view, string.IsNullOrEmpty(filename) ? ImageViewerContentType : Path.GetFileName(filename), ImageViewerContentType, true);
            // Closing the tab removes its view model from the window view model's list.
            document.Closing += (sender, args) => mainWindowViewModel.ImageViewerViewModels.Remove(viewModel);
        }

        /// <summary>
        /// Opens a web browser document, on the address when one is given.
        /// </summary>
        private void OpenWebBrowser(Uri address)
        {
            var viewModel = new WebBrowserViewModel();
            var view = new WebBrowserControl();
            // Unlike the image viewer controller, this controller is created directly rather than
            // through the document context.
            var controller = new WebBrowserController(view, viewModel);
            if (address != null)
            {
                controller.Navigate(address);
            }

            mainWindowViewModel.WebBrowserViewModels.Add(viewModel);
            mainWindowViewModel.CurrentWebBrowserViewModel = viewModel;
            // The title is the host part of the address, or WebBrowser when no address is given.
            var document = AddDocumentContent(view, address?.Host ?? WebBrowserContentType, WebBrowserContentType, true);
            document.Closing += (sender, args) => mainWindowViewModel.WebBrowserViewModels.Remove(viewModel);
        }

        #endregion

        #region Files

        /// <summary>
        /// Opens a document on a platform (PHID) request from a later launch.
        /// </summary>
        public void ProcessFileOpenFromPlatformPipe(string phID)
        {
            // Restores and activates the window before passing phID to the platform manager.
            BringToFront();
            documentContext.PlatformManager.ProcessOpen(phID);
        }

        /// <summary>
        /// Loads a file that a later launch forwarded, as a file given on the command line is.
        /// </summary>
        public void OpenFileFromNamedPipe(string filePath, bool showImportSettingsDialog, Uri customImportSettingsXml)
        {
            BringToFront();
            // The single path is wrapped in an array to reuse the multi-file loader.
            documentContext.Get<StartupFileLoader>().LoadFiles(new[] { filePath }, showImportSettingsDialog, customImportSettingsXml);
        }

        private void BringToFront()
        {
            // Activate alone leaves a minimized window minimized, so its state is restored first.
            if (Window.WindowState == WindowState.Minimized)
            {
                Window.WindowState = WindowState.Normal;
            }

            Window.Activate();
        }

        /// <summary>
        /// Lets the document manager ask about unsaved work; a cancelled answer keeps the window
        /// open.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // With no project loaded there is nothing to save, so the close goes ahead without
            // asking.
            if (!DocumentController.ProjectIsLoaded)
            {
                return;
            }

            var args = new DocumentClosingEventArgs();
            documentContext.DocumentManager.Closing(args, Window);
            // Only a Cancel answer keeps the window open; any other option lets the close
            // continue.
            e.Cancel = args.ClosingOptions == DocumentClosingOptions.Cancel;
        }

        #endregion

        #region Renderer

        /// <summary>
        /// Selects the engine of the user settings in the renderer manager and starts it when it
        /// is not running.
        /// </summary>
        public void InitializeRendererApiManager(bool initializing = false)
        {
            var rendererApiManager = documentContext.Get<IRendererApiManager>();
            var userSettings = documentContext.Get<IUserSettings>();
            // Both flags come from one setting, so at most one is true, and any other engine value
            // leaves both false.
            rendererApiManager.EnableProRender = userSettings.RenderEngine == RenderEngine.ProRender;
            rendererApiManager.EnableStellar = userSettings.RenderEngine == RenderEngine.Stellar;
            // A renderer that is already running is not restarted here, which is why
            // ChangeRenderEngine shuts it down first.
            if (!rendererApiManager.IsInitialized)
            {
                rendererApiManager.InitializeRenderer(false);
            }
        }

        /// <summary>
        /// Takes the engine chosen in the options and restarts the renderer with it.
        /// </summary>
        public void ChangeRenderEngine()
        {
            var userSettings = documentContext.Get<IUserSettings>();
            // The pending engine is committed and saved before the restart because
            // InitializeRendererApiManager reads RenderEngine from the settings.
            userSettings.RenderEngine = userSettings.PendingRenderEngine;
            userSettings.Save();
            documentContext.Get<IRendererApiManager>().ShutdownRenderer();
            InitializeRendererApiManager();
        }

        /// <summary>
        /// Stores the device configuration chosen in the options and restarts the renderer on it.
        /// </summary>
        public void ChangeDeviceConfiguration(IRenderDeviceConfiguration deviceConfiguration)
        {
            var rendererApiManager = documentContext.Get<IRendererApiManager>();
            var userSettings = documentContext.Get<IUserSettings>();
            // The choice is written to the settings and saved first. The renderer is then
            // restarted directly on the given configuration rather than through
            // InitializeRendererApiManager.
            RenderDeviceConfiguration.CopyToUserSettings(deviceConfiguration, userSettings, rendererApiManager.RendererApi);
            userSettings.Save();
            rendererApiManager.ShutdownRenderer();
            rendererApiManager.InitializeRenderer(deviceConfiguration, false, true);
        }

        public void ShowSystemInfo()
        {
            // The system info window is owned by the main window.
            documentContext.Get<SystemInfoWindowController>(new SystemInfoWindow { Owner = Window }).Show();
        }

        #endregion

        /// <summary>
        /// A viewport document: its view context, its control, its tab and the command handlers
        /// its view context builds.
        /// </summary>
        private class OpenViewport
        {
            public OpenViewport(IMainViewContext viewContext, MainViewportControl view)
            {
                ViewContext = viewContext;
                View = view;
                // The handlers are attached in this order when the viewport opens and detached in
                // this order when it closes.
                CommandHandlers = new CommandHandlersBase[]
                {
                    viewContext.DocumentEditCommandHandlers,
                    viewContext.CameraCommandHandlers,
                    viewContext.LightCommandHandlers,
                    viewContext.EnvironmentCommandHandlers,
                    viewContext.OutputCommandHandlers,
                    viewContext.MaterialCommandHandlers,
                    viewContext.DecalCommandHandlers,
                    viewContext.PDMVaultCommandHandlers,
                    viewContext.ModelCommandHandlers,
                    viewContext.ViewportCommandHandlers,
                    viewContext.AnimationCommandHandlers,
                    viewContext.ConfigurationCommandHandlers,
                    viewContext.WebLibraryCommandHandlers,
                    viewContext.TurntablePresentationCommandHandlers,
                    viewContext.PhysicsCommandHandlers
                };
            }

            public IMainViewContext ViewContext { get; }

            public MainViewportControl View { get; }

            /// <summary>
            /// Set after construction, once AddDocumentContent has created the tab.
            /// </summary>
            public DocumentContent Document { get; set; }

            public IEnumerable<CommandHandlersBase> CommandHandlers { get; }
        }
    }
}
