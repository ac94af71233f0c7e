using System.Reflection;

using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.PelbeTecWrapper;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Presentation.Interfaces.Notifications;

using Boost.NordaTor.Controllers;

namespace Boost.NordaTor.Interfaces
{
    /// <summary>
    /// Interface for the boost client application context.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [Parent(typeof(IRootContext))]
    public interface IBoostNordaTorApplicationContext : IHierarchicalContext, IAppFrameworkBootstrapContext
    {
        /// <summary>
        /// Gets the implementation of the notification service.
        /// </summary>
        [Implementation(typeof(Daldarix.Presentation.BasicControls.Notifications.Notifications))]
        INotifications Notifications { get; }

        /// <summary>
        /// Gets the implementation of the notification view model.
        /// </summary>
        /// <returns>The notification view model for display.</returns>
        [Implementation(typeof(Daldarix.Presentation.BasicControls.Notifications.NotificationViewModel))]
        INotificationViewModel CreateNotificationViewModel();

        /// <summary>
        /// Gets the UserWarnings manager.
        /// </summary>
        [Implementation(typeof(Daldarix.Presentation.BasicControls.UserWarnings.UserWarningsManager))]
        IUserWarnings UserWarnings { get; }

        /// <summary>
        /// Gets the Boost Settings.
        /// </summary>
        [Implementation(typeof(BoostSettings))]
        IBoostSettings BoostSettings { get; }

        /// <summary>
        /// Gets the Boost nordaTor Controller.
        /// </summary>
        [Implementation(typeof(BoostNordaTorController))]
        IBoostNordaTorController BoostNordaTorController { get; }

        /// <summary>
        /// Gets the Hub Manager.
        /// </summary>
        [Implementation(typeof(HubManager))]
        IHubManager HubManager { get; }

        /// <summary>
        /// Gets the Command Handlers.
        /// </summary>
        BoostCommandHandlers BoostCommandHandlers { get; }

        /// <summary>
        /// Gets the DirectX Info.
        /// </summary>
        [Implementation(typeof(Daldarix.Common.Graphics.Framework.DirectXInfo))]
        IDirectXInfo DirectXInfo { get; }

        /// <summary>
        /// Gets the Sylerix License Controller.
        /// </summary>
        [Implementation(typeof(Daldarix.Common.Licensing.LicensingSolidworks.SylerixLicenseController))]
        ISylerixLicenseController SylerixLicenseController { get; }

        /// <summary>
        /// Gets the product settings for this particular product SKU.
        /// </summary>
        [Implementation(typeof(BoostProductSettings))]
        [Provides(typeof(IProductSettings))]
        IBoostProductSettings BoostProductSettings { get; }

        /// <summary>
        /// Gets the Boost File Manager.
        /// </summary>
        [Implementation(typeof(BoostFileDialogManager))]
        IBoostFileDialogManager BoostFileDialogManager { get; }

        /// <summary>
        /// Gets CEF plugin manager.  The CEF plugin is used to host the browser to load HTML pages (EULA, the tutorial wizard, etc.)
        /// </summary>
        [Implementation(typeof(Daldarix.Common.AppFramework.MiscPluginManager<ICefApplication>))]
        IMiscPluginManager<ICefApplication> CefPluginManager { get; }
    }
}
