/*
 * Declares the per-document service container, which merges the document-level contexts of the
 * data model, asset, import, renderer, manipulation, clipboard, export, physics and other modules
 * into one interface and adds this application layer's own services. Properties expose one service
 * each, while CreateViewContext, the Create-prefixed import factories and BuildTransientChanger
 * hand out instances. Build attributes change when a member is created, and Provides attributes
 * also register a member under a second interface. Members typed by an interface name their class
 * in Implementation; the rest are typed by their class.
 */
using System.Reflection;
using Daldarix.Common.Animation.AnimationCore.Manage;
using Daldarix.Common.Animation.AnimationCore;
using Daldarix.Common.Animation.Physics.Contexts;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Animation.Physics.Manage;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.Material;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Import.Contexts;
using Daldarix.Common.Import.Manage;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Animation;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Project.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.Neuray.Viewer.Thumbnail;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ImportDialog;
using Daldarix.Rendering.ApplicationLayer.LongJobs;
using Daldarix.Rendering.ApplicationLayer.RenderJob;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.Rendering.ApplicationLayer.Thumbnails;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.LorbeTra.Clipboard.Contexts;
using Daldarix.LorbeTra.Export.Contexts;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manage;
using Daldarix.LorbeTra.Manipulate.Materials;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.UI.Import;
using IErrorReporter = Daldarix.Common.Interfaces.System.IErrorReporter;
using IImportSettingsViewModel = Daldarix.Common.DataModel.ViewModels.IImportSettingsViewModel;

namespace Daldarix.Rendering.ApplicationLayer.Contexts
{
    /// <summary>
    /// Per-document service container combining the document contexts of the listed modules.
    /// Members without an Implementation attribute resolve to their declared concrete type.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMainDocumentContext :
        IDocumentBaseContext,
        IProjectDocumentContext,
        IDataModelDocumentContext,
        IAssetDocumentContext,
        IImportDocumentContext,
        IRendererDocumentContext,
        IHyperImportDocumentContext,
        IProjectDrawingDocumentContext,
        INeurayManipulateDocumentContext,
        INeurayThumbnailContext,
        IAppFrameworkDocumentContext,
        IClipboardDocumentContext,
        IExportDocumentContext,
        IPhysicsDocumentContext,
        IRenderExecutorDocContext
    {
        /// <summary>
        /// The main window has its view model here and its controller further down; both live in
        /// this document context, not in the bootstrap context.
        /// </summary>
        [Implementation(typeof(MainWindowViewModel))]
        IMainWindowViewModel MainWindowViewModel { get; }

        [Implementation(typeof(MainLibraryViewModel))]
        IMainLibraryViewModel MainLibraryViewModel { get; }

        /// <summary>
        /// The matching controller, AnimationTimelineController, is declared further down by its
        /// class, with no Implementation attribute.
        /// </summary>
        [Implementation(typeof(AnimationTimelineViewModel))]
        IAnimationTimelineViewModel AnimationTimelineViewModel { get; }

        [Implementation(typeof(DocumentManager))]
        IDocumentManager DocumentManager { get; }

        /// <summary>
        /// MaterialManager is bound here, while reading and writing material files goes through the
        /// separate MaterialFileOperator service below.
        /// </summary>
        [Implementation(typeof(MaterialManager))]
        IMaterialManager MaterialManager { get; }

        /// <summary>
        /// These are declared by concrete type, so the container uses that type directly.
        /// </summary>
        DocumentViewModel DocumentViewModel { get; }
        PDMVaultViewModel PDMVaultViewModel { get; }
        ProjectAssimilationManager ProjectAssimilationManager { get; }

        /// <summary>
        /// The main window controller also registers as the ICurrentViewportContextProvider for
        /// this document.
        /// </summary>
        [Provides(typeof(ICurrentViewportContextProvider))]
        [Implementation(typeof(MainWindowController))]
        IMainWindowController MainWindowController { get; }
        /// <summary>
        /// Declared by class with no Implementation attribute, like PDMVaultViewModel, so the
        /// container builds PDMVaultController itself.
        /// </summary>
        PDMVaultController PDMVaultController { get; }

        [Implementation(typeof(LongJobManager))]
        ILongJobManager LongJobManager { get; }

        [Implementation(typeof(ProgressViewModel))]
        IProgressViewModel ProgressViewModel { get; }

        [Implementation(typeof(MainDocumentController))]
        IMainDocumentController MainDocumentController { get; }

        /// <summary>
        /// A factory: each call creates a new view context backed by IMainViewContext.
        /// </summary>
        [Implementation(typeof(IMainViewContext))]
        IViewBaseContext CreateViewContext();

        /// <summary>
        /// The IRecentDocumentsManager interface is backed by SamplesAndRecentDocumentsManager;
        /// callers see only the interface members.
        /// </summary>
        [Implementation(typeof(SamplesAndRecentDocumentsManager))]
        IRecentDocumentsManager RecentDocumentsManager { get; }

        [Implementation(typeof(ClipboardManager))]
        IClipboardManager ClipboardManager { get; }

        /// <summary>
        /// Declared by class, so callers depend on DocumentToRenderBuilder directly instead of an
        /// interface.
        /// </summary>
        DocumentToRenderBuilder DocumentToRenderBuilder { get; }

        [Implementation(typeof(StartupFileLoader))]
        IStartupFileLoader StartupFileLoader { get; }

        [Implementation(typeof(ContextMenuBuilder))]
        IContextMenuBuilder ContextMenuBuilder { get; }

        /// <summary>
        /// Create-prefixed members are factories returning a fresh instance per call, unlike the
        /// property services.
        /// </summary>
        [Implementation(typeof(ImportSettingsViewModel))]
        IImportSettingsViewModel CreateImportSettingsDataContext();

        /// <summary>
        /// Like the data-context factory above, this returns a new dialog on each call rather than
        /// a shared one.
        /// </summary>
        [Implementation(typeof(ImportSettingsDialog))]
        IImportSettingsDialog CreateImportSettingsDialog();

        [Implementation(typeof(ProjectThumbnailBuilder))]
        IProjectThumbnailBuilder ProjectThumbnailBuilder { get; }

        [Implementation(typeof(MaterialFileOperator))]
        IMaterialFileOperator MaterialFileOperator { get; }

        /// <summary>
        /// Camera files have their own operator, separate from the material file operator, each
        /// with its own binding.
        /// </summary>
        [Implementation(typeof(CameraFileOperator))]
        ICameraFileOperator CameraFileOperator { get; }

        [Implementation(typeof(FormationManager))]
        IFormationManager FormationManager { get; }

        /// <summary>
        /// RenderingOptionsViewModel and RenderProfilesDataProvider are typed by class and carry no
        /// attributes, so they are built from exactly these types.
        /// </summary>
        RenderingOptionsViewModel RenderingOptionsViewModel { get; }
        RenderProfilesDataProvider RenderProfilesDataProvider { get; }

        [Implementation(typeof(ProjectAssetAcquisitionManager))]
        IProjectAssetAcquisitionManager ProjectAssetAcquisitionManager { get; }

        /// <summary>
        /// The playback managers and the document watcher are built always, so they exist even when
        /// nothing requests them. The playback manager is also exposed as
        /// IAnimationPlaybackManager.
        /// </summary>
        [Build(CreationRules.Always)]
        [Provides(typeof(IAnimationPlaybackManager))]
        AnimationPlaybackManager AnimationPlaybackManager { get; }

        [Build(CreationRules.Always)]
        TurntablePlaybackManager TurntablePlaybackManager { get; }

        [Build(CreationRules.Always)]
        AnimationPlaybackDocumentWatcher AnimationPlaybackDocumentWatcher { get; }

        [Implementation(typeof(AnimationPoserManager))]
        IAnimationPoserManager AnimationPoserManager { get; }

        /// <summary>
        /// Typed by class and without a Build attribute, unlike the three playback members above,
        /// which are built always.
        /// </summary>
        AnimationTimelineController AnimationTimelineController { get; }

        [Implementation(typeof(VehicleBuildingManager))]
        IVehicleBuildingManager VehicleBuildingManager { get; }

        [Implementation(typeof(KeyframeCreator))]
        IKeyframeCreator KeyframeCreator { get; }

        [Implementation(typeof(AnimationSettings))]
        IAnimationSettings AnimationSettings { get; }

        /// <summary>
        /// UiChanger and UiPositionChanger are bound separately, so code that needs only position
        /// changes can depend on IUiPositionChanger alone.
        /// </summary>
        [Implementation(typeof(UiChanger))]
        IUiChanger UiChanger { get; }

        [Implementation(typeof(UiPositionChanger))]
        IUiPositionChanger UiPositionChanger { get; }

        /// <summary>
        /// Builds a new transient data changer on every call.
        /// </summary>
        [Implementation(typeof(TransientDataChanger))]
        ITransientDataChanger BuildTransientChanger();

        /// <summary>
        /// Declared by class with no attributes, so FollowableViewModelProvider itself is the
        /// service type.
        /// </summary>
        FollowableViewModelProvider FollowableViewModelProvider { get; }

        /// <summary>
        /// Here the property type and the Implementation type are the same class, so the attribute
        /// names exactly what the declared type already fixes.
        /// </summary>
        [Implementation(typeof(EasyModeViewModel))]
        EasyModeViewModel EasyModeViewModel { get; }

        [Implementation(typeof(ViewportSettingsViewModel))]
        ViewportSettingsViewModel ViewportSettingsViewModel { get; }

        [Implementation(typeof(MatchCameraViewModel))]
        MatchCameraViewModel MatchCameraViewModel { get; }

        [Implementation(typeof(HotKeyListProvider))]
        IHotKeyListProvider HotKeyListProvider { get; }

        /// <summary>
        /// The property is spelled HotkeyManager while its class is HotKeyManager; callers must use
        /// the property's spelling.
        /// </summary>
        HotKeyManager HotkeyManager { get; }

        /// <summary>
        /// ICommunicationManagement is served by InlineRenderObserver, so code asking for that
        /// interface receives the inline render observer.
        /// </summary>
        [Implementation(typeof(InlineRenderObserver))]
        ICommunicationManagement CommunicationManagement { get; }

        /// <summary>
        /// The inline output controller has no Build attribute, while the offline one below is
        /// created only on resolve.
        /// </summary>
        InlineRenderOutputController InlineRenderOutputController { get; }

        /// <summary>
        /// Built only when the service is resolved, not eagerly with the document.
        /// </summary>
        [Build(CreationRules.OnServiceResolve)]
        OfflineRenderOutputController OfflineRenderOutputCont { get; }

        /// <summary>
        /// Texture handling is reached through ITextureManager, bound to TextureManager.
        /// </summary>
        [Implementation(typeof(TextureManager))]
        ITextureManager TextureManager { get; }

        /// <summary>
        /// PlatformManager and EasyDataModelCopyManager are typed by class with no attributes, so
        /// each is built from its declared class.
        /// </summary>
        PlatformManager PlatformManager { get; }

        EasyDataModelCopyManager EasyDataModelCopyManager { get; }

        /// <summary>
        /// OutputController and the two RenderJobChecksum members are typed by class and carry no
        /// Build attribute, so they keep the container's default creation, unlike the Always and
        /// OnServiceResolve members above.
        /// </summary>
        OutputController OutputController { get; }
        RenderJobChecksumManager RenderJobChecksumManager { get; }
        RenderJobChecksumObs RenderJobChecksumObs { get; }
    }
}
