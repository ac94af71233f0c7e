/*
 * Declares the bootstrap context for the console renderer by extending the asset and app-framework
 * bootstrap contexts with the services this host supplies. Each service property names the
 * concrete type to use through its Implementation attribute.
 */
using System.Reflection;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Rendering.RenderExecutors;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Applications.OfflineRendererConsole
{
	[Obfuscation(Exclude = true)]
	public interface IOfflineRendererConsoleBootstrapContext :
		IAssetBootstrapContext,
		IAppFrameworkBootstrapContext
	{
		[Implementation(typeof(FalseSystemTrayIcon))]
		ISystemTrayIcon SystemTrayIcon { get; }

		/// <summary>
		/// The two Provides attributes list exactly the interfaces that
		/// OfflineRendererConsoleProductSettings implements, so this one property is tagged as the
		/// source of both settings contracts.
		/// </summary>
		[Provides(typeof(IProductSettings))]
		[Provides(typeof(IRenderingProductSettings))]
		OfflineRendererConsoleProductSettings OfflineRendererConsoleProductSettings { get; }
		
		[Implementation(typeof(ConsoleUserWarnings))]
		IUserWarnings UserWarnings { get; }

		[Implementation(typeof(FakeCudaInfo))]
		ICudaInfo CudaInfo { get; }

		[Implementation(typeof(DummyDirectXInfo))]
		IDirectXInfo DirectXInfo { get; }

		[Implementation(typeof(LoggingOnlyNotifications))]
		INotifications Notifications { get; }
	}
}
