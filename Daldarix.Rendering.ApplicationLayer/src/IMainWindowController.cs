/*
 * Controls the application's main window. It exposes the window, its native handle, a cursor
 * adorner and the welcome view's drag-and-drop manager. It provides operations for document tabs,
 * viewports, opening files and images, system info, and changing the render device or engine. It
 * extends the current-viewport context provider and gives access to the main document controller.
 */
using AvalonDock;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.Adorners;
using Daldarix.Rendering.ApplicationLayer.DragDrop;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI.Main;
using System;
using System.Reflection;
using System.Windows;

namespace Daldarix.Rendering.ApplicationLayer
{
    [Obfuscation(Exclude = true)]
    public interface IMainWindowController : ICurrentViewportContextProvider
    {
        MainWindow Window { get; }
        IntPtr WindowHandle { get; }

        CursorAdorner CursorAdorner { get; }
        MainWindowDragDropManager WelcomeViewDragDropManager { get; }

        IContext FindVisibleViewportViewContext();

        void Start();

        void OpenImageViewer(string filename);

        /// <summary>
        /// Returns the created tab, so callers can hold it, for example to test it later with
        /// IsTabOpen or to set it as CurrentDocumentTab.
        /// </summary>
        DocumentContent AddDocumentContent(UIElement element, string title, string contentType,
            bool bringToFront);

        DocumentContent CurrentDocumentTab { get; set; }

        bool IsTabOpen(DocumentContent documentContent);

        void SetDocumentPaneHeaderEnabled(bool enabled);

        void ActivateAllDocumentTabs();

        void DisableAllOtherDocumentTabs(ManagedContent activeContent);

        bool CloseAllViewports();

        void ProcessFileOpenFromPlatformPipe(string phID);

        void OpenFileFromNamedPipe(string filePath, bool showImportSettingsDialog, Uri customImportSettingsXml);

        void ChangeDeviceConfiguration(IRenderDeviceConfiguration deviceConfiguration);

        void ChangeRenderEngine();

        /// <summary>
        /// Callers that omit the argument pass false.
        /// </summary>
        void InitializeRendererApiManager(bool initializing = false);

        void ShowSystemInfo();
        IMainDocumentController DocumentController { get; }
        DocumentContent ShowRenderOutputView();
    }
}
