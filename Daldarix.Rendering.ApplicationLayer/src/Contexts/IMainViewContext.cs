/*
 * Declares the main view context: the per-view controllers, managers, view models and command
 * handler groups of the rendering UI. These sit on top of the inherited viewport, engine, mapper,
 * manipulation, clipboard and render executor view contexts. An Implementation attribute names the
 * concrete type behind a member. A Build attribute gives a creation rule. Members without either
 * are declared by their concrete types. BuildTransientChanger is the only method, and every other
 * member is a read-only property.
 */
using System.Reflection;
using Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;
using Daldarix.Common.Animation.AnimationUi.Commands;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Presentation.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Contexts;
using Daldarix.Raytrace.RendererApi.Mapper.Contexts;
using Daldarix.Rendering.ApplicationLayer.CommandHandlers;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.LongJobs;
using Daldarix.Rendering.ApplicationLayer.RasterRender;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.LorbeTra.Clipboard.Contexts;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manage;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.Contexts;

[Obfuscation(Exclude = true)]
public interface IMainViewContext : IViewBaseContext,
    IDataModelViewContext,
    IDataModelSubViewContext,
    INeurayViewContext,
    IRendererMapperViewContext,
    INeurayManipulateViewContext,
    IClipboardViewContext,
    IRenderExecutorExecutorContext
{
     /// <summary>
     /// Both viewport controllers are concrete types with no attributes.
     /// </summary>
     MainViewportController MainViewportController { get; }
     MainSubViewportController MainSubViewportController { get; }

    [Implementation (typeof (ContextMenuController))]
     IContextMenuController ContextMenuController { get; }

    [Implementation(typeof(EnvironmentManager))]
    IEnvironmentManager EnvironmentManager { get; }

    [Implementation(typeof(TextureManager))]
    ITextureManager TextureManager { get; }

    /// <summary>
    /// SelectionManager and CurrentsManager are concrete types that carry the
    /// SingleInstancePerParent rule but no Implementation attribute.
    /// </summary>
    [Build(CreationRules.SingleInstancePerParent)]
    SelectionManager SelectionManager { get; }

    [Build(CreationRules.SingleInstancePerParent)]
    CurrentsManager CurrentsManager { get; }

    [Implementation(typeof (ViewportViewModel))]
    IViewportViewModel ViewportViewModel { get; }

    /// <summary>
    /// Implementation names the same type as the declared type here. The same holds for
    /// KeyframeAnimationViewModel, AKeyframeViewModel and MatchCameraController.
    /// </summary>
    [Implementation(typeof(ToolbarViewModel))]
    ToolbarViewModel ToolbarViewModel { get; }

    [Implementation(typeof(KeyframeAnimationViewModel))]
    KeyframeAnimationViewModel KeyframeAnimationViewModel { get; }

    /// <summary>
    /// The property is named KeyframeViewModel, while both its type and its Implementation are
    /// AKeyframeViewModel.
    /// </summary>
    [Implementation(typeof(AKeyframeViewModel))]
    AKeyframeViewModel KeyframeViewModel {get; }

    [Implementation(typeof(SnapshotManager))]
    ISnapshotManager SnapshotManager { get; }

    [Implementation(typeof(SlowFrameManager))]
    ISlowFrameManager SlowFrameManager { get; }

    [Implementation(typeof(MatchCameraController))]
    MatchCameraController MatchCameraController { get; }

    /// <summary>
    /// From here to PhysicsCommandHandlers, each property is one command handler group per feature
    /// area, plus the turntable view model. None has attributes, so each is declared by its
    /// concrete type.
    /// </summary>
    DocumentEditCommandHandlers DocumentEditCommandHandlers { get; }
    CameraCommandHandlers CameraCommandHandlers { get; }
    LightCommandHandlers LightCommandHandlers { get; }
    EnvironmentCommandHandlers EnvironmentCommandHandlers { get; }
    OutputCommandHandlers OutputCommandHandlers { get; }
    MaterialCommandHandlers MaterialCommandHandlers { get; }
    DecalCommandHandlers DecalCommandHandlers { get; }
    PDMVaultCommandHandlers PDMVaultCommandHandlers { get; }
    ModelCommandHandlers ModelCommandHandlers { get; }

    ViewportCommandHandlers ViewportCommandHandlers { get;  }
    AnimationCommandHandlers AnimationCommandHandlers { get; }
    AnimationTimelineCommandHandlers AnimationTimelineCommandHandlers { get; }
    ConfigurationCommandHandlers ConfigurationCommandHandlers { get; }
    WebLibraryCommandHandlers WebLibraryCommandHandlers { get; }
    TurntablePresentationCommandHandlers TurntablePresentationCommandHandlers { get; }
    TurntablePresentationViewModel TurntablePresentationViewModel { get; }
    PhysicsCommandHandlers PhysicsCommandHandlers { get; }

    /// <summary>
    /// This is the only member of the interface that combines a creation rule with an
    /// Implementation type.
    /// </summary>
    [Build(CreationRules.SingleInstancePerParent)]
    [Implementation(typeof (ConfigurationDataSynchronizer))]
    IConfigurationDataSynchronizer ConfigurationDataSynchronizer { get; }

    /// <summary>
    /// Same name, type and creation rule as the member in IMainSubViewContext.
    /// </summary>
    [Build (CreationRules.SingleInstancePerParent)]
    ViewportTextViewModel ViewportTextViewModel { get; }

    [Implementation (typeof (RasterRenderer))]
    IRasterRenderer RasterRenderer { get; }

    /// <summary>
    /// Implementation names TransientDataChanger by its full LorbeTra manipulate namespace. Callers
    /// receive it through the ITransientDataChanger interface.
    /// </summary>
    [Implementation(typeof(Daldarix.LorbeTra.Manipulate.Manage.TransientDataChanger))]
    ITransientDataChanger BuildTransientChanger();

    /// <summary>
    /// The property name ClustersViewModel differs from its type name, ClusterProfilesViewModel.
    /// </summary>
    ClusterProfilesViewModel ClustersViewModel { get; }
}
