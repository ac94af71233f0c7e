/*
 * Declares the per-document context contract for the offline renderer. It merges seven base
 * context interfaces and adds members for viewport data, view creation, render output, animation,
 * materials, asset acquisition and connections. Most members pair their declared type with a
 * second type through an attribute. Provides carries an interface while the member is declared as
 * a concrete class. Implementation carries a class or interface while the member is declared as an
 * interface. View contexts come from CreateViewContext, which links this contract to
 * IOfflineRendererViewContext.
 */
using System.Reflection;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.Interfaces.Animation;
using Daldarix.Common.Interfaces.Boost;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Project.Contexts;
using Daldarix.Common.Asset.Asset;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Rendering.ApplicationLayer.Boost;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.OfflineRendererApplication.Mocks;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Rendering.RenderExecutors.Context;

namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IOfflineRendererDocumentContext : 
        IDocumentBaseContext,
        IDataModelDocumentContext, 
        IProjectDocumentContext,
        IAssetDocumentContext,
        IRendererDocumentContext,
        IAppFrameworkDocumentContext,
        IOfflineRenderingDocumentExecutorContext
    {
        /// <summary>
        /// Callers holding this context see the concrete OfflineViewportInformation, while Provides
        /// carries IViewportInformation.
        /// </summary>
        [Provides(typeof(IViewportInformation))]
        OfflineViewportInformation ViewportInformation { get; }

        /// <summary>
        /// Returns only the base view interface, but the Implementation attribute carries
        /// IOfflineRendererViewContext, an interface rather than a class, which ties document
        /// contexts to the offline view contract.
        /// </summary>
        [Implementation(typeof(IOfflineRendererViewContext))]
        IViewBaseContext CreateViewContext();

        /// <summary>
        /// The only member of this interface declared without any attribute.
        /// </summary>
        DocumentToRenderBuilder DocumentToRenderBuilder { get; }

        [Implementation(typeof(Raytrace.Drawing.Viewer.Render.RenderOutputComposer))]
        IRenderOutputComposer RenderOutputComposer { get; }

        /// <summary>
        /// Uses the same pattern as ViewportInformation: the member is declared as the concrete
        /// MockLongJobManager, and Provides carries ILongJobManager.
        /// </summary>
        [Provides(typeof(ILongJobManager))]
        MockLongJobManager MockLongJobManager { get; }

        [Implementation(typeof(MockSlowFrameManager))]
        ISlowFrameManager SlowFrameManager { get; }
        
        [Implementation(typeof(LorbeTra.Manipulate.Manage.DrawControlManager))]
        IDrawControlManager DrawControlManager { get; }
        
        [Implementation(typeof(Common.Animation.AnimationCore.AnimationSettings))]
        IAnimationSettings AnimationSettings { get; }
        
        [Implementation(typeof(LorbeTra.Manipulate.Manage.UiChanger))]
        IUiChanger UiChanger { get; }

        [Implementation(typeof(Common.Animation.AnimationCore.Manage.KeyframeCreator))]
        IKeyframeCreator KeyframeCreator { get; }
        
        [Implementation(typeof(LorbeTra.Manipulate.Materials.MaterialFileOperator))]
        IMaterialFileOperator MaterialFileOperator { get; }

        /// <summary>
        /// One of the two members marked Build(CreationRules.Always); the other is
        /// AnimationPlaybackDocumentWatcher below.
        /// </summary>
        [Build(CreationRules.Always)]
        [Provides(typeof(IAnimationPlaybackManager))]
        Common.Animation.AnimationCore.Manage.AnimationPlaybackManager AnimationPlaybackManager { get; }
        
        /// <summary>
        /// The Implementation attribute names the same class as the declared type, so the attribute
        /// adds nothing beyond the Build rule.
        /// </summary>
        [Build(CreationRules.Always)]
        [Implementation(typeof(Common.Animation.AnimationCore.Manage.AnimationPlaybackDocumentWatcher))]
        Common.Animation.AnimationCore.Manage.AnimationPlaybackDocumentWatcher AnimationPlaybackDocumentWatcher { get; }

        [Implementation(typeof(Common.Animation.AnimationCore.Manage.AnimationPoserManager))]
        IAnimationPoserManager AnimationPoserManager { get; }

        [Implementation(typeof(SimpleProjectAssetAcquisitionManager))]
        IProjectAssetAcquisitionManager ProjectAssetAcquisitionManager { get; }

        [Implementation(typeof(FormationManager))]
        IFormationManager FormationManager { get; }

        [Implementation(typeof(BoostConnectionManager))]
        IBoostConnectionManager BoostConnectionManager { get; }
    }
}
