/*
 * Bootstrap context for the add-in, with IRootContext as its parent and several framework context
 * interfaces as its bases. It adds three read-only properties: product settings, DirectX
 * information and notifications.
 */
namespace SolidWorks.Visualize.Implementation.Context
{
    using Daldarix.Applications.OfflineRenderer;
    using Daldarix.Common.AppFramework.Contexts;
    using Daldarix.Common.Asset.Asset;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Graphics.Framework;
    using Daldarix.Common.Interfaces.Contexts;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.UI;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.ObjectPanarchy.Panarchy.Attributes;
    using Daldarix.Presentation.BasicControls.Notifications;
    using System;
    using System.Reflection;

    [Obfuscation(Exclude=true)]
    [Parent(typeof(IRootContext))]
    public interface IVisualizeAddinBootstrapContext : IAppFrameworkBootstrapContext, IAppFrameworkBootstrapContextCommon, IBootstrapBaseContext, IHierarchicalContext, IContext, IServiceProvider, IDisposable, IAssetBootstrapContext
    {
        /// <summary>
        /// The Provides attributes name three types for this one property: the concrete settings
        /// class and two interfaces.
        /// </summary>
        [Provides(typeof(OfflineRenderingProductSettings)), Provides(typeof(IRenderingProductSettings)), Provides(typeof(IProductSettings))]
        OfflineRenderingProductSettings OfflineRenderingProductSettings { get; }

        /// <summary>
        /// DirectXInfo is typed as an interface, and the Implementation attribute names a concrete
        /// class for it. Notifications below follows the same pattern.
        /// </summary>
        [Implementation(typeof(DirectXInfo))]
        IDirectXInfo DirectXInfo { get; }

        [Implementation(typeof(Notifications))]
        INotifications Notifications { get; }
    }
}
