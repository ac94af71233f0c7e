using System.Reflection;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Presentation.BasicControls.Notifications;
using Daldarix.Presentation.BasicControls.UserWarnings;
using Daldarix.Presentation.Interfaces.Notifications;
using Daldarix.Raytrace.Neuray.Adapter;
using Daldarix.Rendering.ApplicationLayer;
using Daldarix.Rendering.OfflineRenderer.UI.SystemTray;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Applications.OfflineRenderer
{
	/// <summary>
	/// This is the boostrap context used by the Offline render application.  This context object will hold application-wide services
	/// and settings that do not relay on an asset bundle (such as a DocumentContext does).
	/// </summary> 
	[Obfuscation(Exclude = true)]
	public interface IOfflineRendererBootstrapContext : IAssetBootstrapContext, IAppFrameworkBootstrapContext
	{
		/// <summary>
		/// Resolved through the interface; the launcher downcasts it to SystemTrayIcon before
		/// initialising it.
		/// </summary>
		[Implementation(typeof(SystemTrayIcon))]
		ISystemTrayIcon SystemTrayIcon { get; }

		/// <summary>
		/// Information about this product.  Mostly used for information
		/// purposes.
		/// </summary>
		/// <value>The product settings.</value>
		[Provides(typeof(IProductSettings))]
		[Provides(typeof(IRenderingProductSettings))]
		[Provides(typeof(OfflineRenderingProductSettings))]
		OfflineRenderingProductSettings OfflineRenderingProductSettings
		{
			get;
		}

		[Implementation(typeof(Notifications))]
		INotifications Notifications
		{
			get;
		}

		/// <summary>
		/// Declared as a method, so each call can give back a separate view model.
		/// </summary>
		[Implementation(typeof(NotificationViewModel))]
		INotificationViewModel CreateNotificationViewModel();

		[Implementation(typeof(UserWarningsManager))]
		IUserWarnings UserWarnings { get; }

		[Implementation(typeof(CudaInfo))]
		ICudaInfo CudaInfo { get; }

		/// <summary>
		/// DirectX information comes from DummyDirectXInfo.
		/// </summary>
		[Implementation(typeof(DummyDirectXInfo))]
		IDirectXInfo DirectXInfo { get; }

        /// <summary>
        /// Built only when explicitly requested, not created together with the rest of the context.
        /// </summary>
        [Build(CreationRules.Explicit)]
        [Implementation(typeof(ErrorReporter))]
        IErrorReporter ErrorReporter { get; }
    }
}
