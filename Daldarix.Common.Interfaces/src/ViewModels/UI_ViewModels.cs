using Daldarix.Common.Interfaces.System;
using System.ComponentModel;
using System.Windows.Input;

namespace Daldarix.Common.Interfaces.ViewModels
{

    /// <summary>
    /// This is stored on ISamplesAndRecentDocumentsViewModel.DocumentType to tell platform entries
    /// from normal ones.
    /// </summary>
    public enum DocumentType
    {
        Platform,
        Normal
    }

    /// <summary>
    /// The reason is passed to both PauseAllRenderers and UnpauseAllRenderers. Pair each pause with
    /// an unpause that uses the same reason.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum RendererPausedReason
    {
        NotRaytrace,
        LostFocus,
        User,
        Rendering,
        Importing,
        InlineRendering
    }

    /// <summary>
    /// The main window model raises PropertyChanged, so setters here are expected to notify bound
    /// views.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface IMainWindowViewModel : INotifyPropertyChanged
    {
        IViewportViewModel CurrentViewport { get; }
        IComposerProductSettings ProductSettings { get; }
        IFeatureSettings FeatureSettings { get; }
        bool InterfaceLocked { get; set; }
        bool LibraryVisible { get; set; }
        bool DocumentVisible { get; set; }
        bool TimelineVisible { get; set; }
        bool OutputViewerVisible { get; set; }
        bool PlatformVisible { get; set; }
        bool PhysicsManagerOpen { get; set; }
        bool UVEditorVisible { get; set; }
        bool IsEasyModeActive { get; set; }
        bool FullScreen { get; set; }
        /// <summary>
        /// The whole collection can be replaced. Views must react to PropertyChanged for this
        /// property as well as to collection changes, or they keep showing the old instance.
        /// </summary>
        global::System.Collections.ObjectModel.ObservableCollection<ISamplesAndRecentDocumentsViewModel> RecentDocuments { get; set; }
        bool LoadingDocument { get; set; }
        string LoadingDocumentInfo { get; set; }
        bool UserPausedRendering { get; set; }
        string TipOfTheDay { get; }
        /// <summary>
        /// This is read-only and reflects the pause and unpause calls below.
        /// </summary>
        bool AllRenderersPaused { get; }
        void PauseAllRenderers(RendererPausedReason reason);
        void UnpauseAllRenderers(RendererPausedReason reason);

        /// <summary>
        /// These visibility flags are read-only and drive which license, login and update commands
        /// the window shows.
        /// </summary>
        bool IsActivateLicenseVisible { get; }
        bool IsDeactivateLicenseVisible { get; }
        bool IsShowNetworkLicenseManagerVisible { get; }
        bool IsShowLoginVisible { get; }
        bool IsShowLogoffVisible { get; }
        bool IsShowTakeLicenseOfflineVisible { get; }
        bool OnlineIsOffline { get; }
        bool IsShowCheckForUpdates { get; }
        bool Is3DxWorks { get; }
        bool Is3DxWorkOffline { get; }
        bool Is3DXPlatformOffline { get; }
        bool UseOldAppearanceSystem { get; set; }
        bool EnableUvEditing { get; }
        IUserSettings UserSettings { get; }
    }

    /// <summary>
    /// IFileViewModel is a node in a browsable file tree. Children holds only the direct entries,
    /// and ChildrenTree holds every descendant in one flat list.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface IFileViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the parent view model of this folder.
        /// </summary>
        IFileViewModel Parent { get; }

        /// <summary>
        /// Gets all of the children of the folder represented by this view model.
        /// </summary>
        /// <value>All of the children of the folder represented by this view model.</value>
        global::System.Collections.ObjectModel.ObservableCollection<IFileViewModel> Children { get; }

        /// <summary>
        /// The children of this node and all of their children in a flattened collection.
        /// </summary>
        global::System.Collections.ObjectModel.ObservableCollection<IFileViewModel> ChildrenTree { get; }

        /// <summary>
        /// This is meaningful together with IsALink, the entry a link points to.
        /// </summary>
        IFileViewModel LinkTarget { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is expanded; otherwise, <c>false</c>.
        /// </value>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        bool IsSelected { get; set; }

        /// <summary>
        /// Gets the name of the folder.
        /// </summary>
        /// <value>The name of the folder.</value>
        string Label { get; }

        string Name { get; }

        string ParsingName { get; }

        string Extension { get; }

        string FullPath { get; }
        /// <summary>
        /// Thumbnail may not be ready yet. ThumbnailIsReady tells whether to show it or
        /// ThumbnailDummy.
        /// </summary>
        global::System.Windows.Media.ImageSource Thumbnail { get; }

        global::System.Windows.Media.ImageSource ThumbnailDummy { get; }
        bool ThumbnailIsReady { get; }

        bool HasSubfolders { get; }
        bool IsAFolder { get; }
        bool IsAFile { get; }
        bool IsALink { get; }
        bool IsASearchCollection { get; }
        bool IsANonFileSystemFolder { get; }
        bool IsANonFileSystemKnownFolder { get; }

        bool IsHidden { get; }

        global::System.DateTime DateModified { get; }

        /// <summary>
        /// This command cancels work in progress for this entry.
        /// </summary>
        ICommand CancelCommand { get; }

        string ToolTip { get; }

    }

    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum ViewportViewType
    {
        Single,
        DualHorizontal,
        QuadOrtho,
        Quad,
        FixedBoundsPerspective
    }

    /// <summary>
    /// Unlike the main window model, this interface does not extend INotifyPropertyChanged.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface IViewportViewModel
    {
        ObjectPanarchy.Panarchy.IContext Context { get; }

        string Title { get; set; }

        double FramesPerSecond { get; set; }

        string FramesPerSecondText { get; set; }

        Raytrace.RenderDeviceMode CurrentRenderDeviceMode { get; }

        bool ShowManipulatorLabel { get; set; }

        string ManipulatorLabelText { get; set; }

        /// <summary>
        /// The property name is spelled ManipualtorLabelPosition. Bindings must use that exact
        /// spelling.
        /// </summary>
        global::System.Windows.Point ManipualtorLabelPosition { get; set; }

        bool ManipulatorLabelPositionIsLeft { get; set; }

        /// <summary>
        /// Stores a manipulator mode set by the mouse wheel change that has
        /// to hang around in order to show the label, but this mode should not
        /// override the mode set in the tool settings.
        /// </summary>
        Framework.ManipulateModes ManipulatorCursorOverride { set; }

        string FramesText { get; set; }
        string NextEstimate { get; set; }
        bool IsInitializing { get; set; }
        string Status { get; set; }
        float Progress { get; set; }
        bool ShowHUD { get; set; }
        bool ShowTurntableControl { get; set; }
        string ProgressMessage { get; set; }

        /// <summary>
        /// This is nullable. Null is a third state, distinct from true and false.
        /// </summary>
        bool? EnableRaytracer { get; set; }

        RenderingMethodEnum RenderMethod { get; set; }

        DisplayMethodEnum DisplayMethod { get; }

        double ViewportResolutionScale { get; set; }

        /// <summary>
        /// The size is also exposed as separate width and height properties, so keep all three
        /// consistent.
        /// </summary>
        global::System.Windows.Size MaximumResolution { get; set; }

        double MaximumResolutionWidth { get; set; }

        double MaximumResolutionHeight { get; set; }

        string ResolutionInfo { get; }

        double Zoom { get; set; }

        bool LockAspectRatio { get; set; }

        global::System.Windows.Media.ImageSource ImageSource { get; set; }

        bool EnableDiagnosticsOverlay { get; set; }

        ICommand ToggleDiagnosticsOverlay { get; }

        bool ApplyTrialWatermark { get; }

        bool ApplyPrereleaseWatermark { get; }

        bool AllowAnimation { get; }

        global::System.Windows.Input.Cursor Cursor { get; }

        /// <summary>
        /// This is write-only. Read the effective cursor from Cursor.
        /// </summary>
        global::System.Windows.Input.Cursor CursorOverride { set; }

        bool ShowDarkeningMask { get; set; }

        bool IsActiveDropTarget { get; set; }

        string DropInfo { get; set; }

        string DropContents { get; set; }

        bool ShowModelImportHint { get; set; }

        bool ShowCameraManipulationHint { get; set; }

        bool ShowPartSplittingHint { get; set; }

        bool ShowCameraPanel { get; set; }

        string SnapshotInfo { get; set; }

        global::System.Windows.Media.ImageSource SnapshotImage { get; set; }

        string SnapshotFilename { get; set; }

        IToolbarViewModel ToolbarViewModel { get; }

        bool ClosePartSplitterAfterSplit { get; }

        ViewportViewType ViewportViewType { get; set; }

        bool ShowViewportIndices { get; set; }

        /// <summary>
        /// This index selects among the viewports laid out by ViewportViewType.
        /// </summary>
        int SelectedViewportIndex { get; set; }

        /// <summary>
        /// quickStop selects a faster way of stopping every render in progress.
        /// </summary>
        void CancelAllRenders(bool quickStop);

        bool ShowPresentationToolbar { get; set; }

        bool ShowToolbar { get; set; }

        void UpdateFocalLength();

        void UpdateCurrentRenderDeviceMode();
    }

    /// <summary>
    /// Extends on the IFileViewModel, because this item type should have the ability to download itself
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface IWebFileViewModel : IFileViewModel
    {
        /// <summary>
        /// IWebFileViewModel adds downloading on top of IFileViewModel. IsDownloaded is nullable,
        /// so it can be unknown as well as true or false.
        /// </summary>
        double DownloadTimeout { get; }
        bool IsDownloading { get; }
        double DownloadingProgress { get; }
        bool? IsDownloaded { get; }
        string FullLocalPath { get; }
        long FileSize { get; }
        bool IsCancelled { get; }
        void Refresh();
        /// <summary>
        /// This is the blocking form and returns a string.
        /// </summary>
        string DownloadFile();
        /// <summary>
        /// This is the non-blocking form. It reports progress as a long and passes a string to
        /// either completed or error.
        /// </summary>
        void DownloadFileAsync(global::System.Action<long> progress, global::System.Action<string> completed, global::System.Action<string> error);
        void CancelDownload();

    }

}
