/*
 * Declares the startup service container that sits under the root context and extends the asset
 * and app-framework bootstrap contexts, so their members are reached through it too. Each member
 * pairs an interface with the class named in its Implementation attribute. Properties expose one
 * service each, while the single method member hands out notification view models. The using
 * aliases pin IErrorReporter to the Common system interfaces and ErrorReporter to this application
 * layer's class.
 */
using System.Reflection;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Presentation.BasicControls.Notifications;
using Daldarix.Presentation.BasicControls.UserWarnings;
using Daldarix.Presentation.Interfaces.Notifications;
using Daldarix.Raytrace.Neuray.Adapter;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.RenderExecutors;
using Daldarix.Rendering.RenderExecutors.Manage;
using IErrorReporter = Daldarix.Common.Interfaces.System.IErrorReporter;
using ErrorReporter = Daldarix.Rendering.ApplicationLayer.ErrorReporter;

namespace Daldarix.Rendering.ApplicationLayer.Contexts
{
    /// <summary>
    /// Startup service container, parented to the root context. Each member's Implementation
    /// attribute names the concrete type the container builds for that interface.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [Parent(typeof(IRootContext))]
    public interface IMainBootstrapContext : IAssetBootstrapContext, IAppFrameworkBootstrapContext
    {
        /// <summary>
        /// Code that asks this context for ISystemTrayIcon receives a FalseSystemTrayIcon.
        /// </summary>
        [Implementation(typeof(FalseSystemTrayIcon))]
        ISystemTrayIcon SystemTrayIcon { get; }

        /// <summary>
        /// Fully qualified because a bare Notifications inside this interface would resolve to the
        /// property of the same name, not to the class.
        /// </summary>
        [Implementation(typeof(Presentation.BasicControls.Notifications.Notifications))]
        INotifications Notifications { get; }

        /// <summary>
        /// A method rather than a property, so callers ask for a notification view model on each
        /// call instead of reading one shared service.
        /// </summary>
        [Implementation(typeof(NotificationViewModel))]
        INotificationViewModel CreateNotificationViewModel();

        [Implementation(typeof(UserWarningsManager))]
        IUserWarnings UserWarnings { get; }

        /// <summary>
        /// CudaInfo, GpuInfo and DirectXInfo are three separate services, and each has its own
        /// Implementation binding, so one can be rebound without touching the others.
        /// </summary>
        [Implementation(typeof(CudaInfo))]
        ICudaInfo CudaInfo { get; }

        [Implementation(typeof(GpuInfo))]
        IGpuInfo GpuInfo { get; }

        [Implementation(typeof(DirectXInfo))]
        IDirectXInfo DirectXInfo { get; }

        /// <summary>
        /// CreationRules.Always makes the error reporter get built eagerly rather than on first
        /// use.
        /// </summary>
        [Build(CreationRules.Always)]
        [Implementation(typeof(ErrorReporter))]
        IErrorReporter ErrorReporter { get; }

        /// <summary>
        /// FirstRunStuff is bound like the other services here and has no Build attribute, unlike
        /// the error reporter above.
        /// </summary>
        [Implementation(typeof(FirstRunStuff))]
        IFirstRunStuff FirstRunStuff { get; }

        [Implementation(typeof(MainWindowProvider))]
        IMainWindowProvider MainWindowProvider { get; }
    }
}
