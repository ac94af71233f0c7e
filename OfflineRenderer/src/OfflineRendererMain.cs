/*
 * Entry point run on the rendering thread; it returns RendererApplication.Start's exit code
 * unchanged.
 */
using System;

namespace Daldarix.Applications.OfflineRenderer
{
	public static class OfflineRendererMain
	{
		[STAThread]
		public static int DoMain(string[] args)
		{
			var application = new RendererApplication();
			return application.Start(args);
		}
	}
}
