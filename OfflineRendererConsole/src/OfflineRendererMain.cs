/*
 * Entry point that creates a RendererApplication and returns its Start result as the process exit
 * code.
 */
using System;

namespace Daldarix.Applications.OfflineRendererConsole
{
	public static class OfflineRendererMain
	{
		[STAThread]
		public static int Main(string[] args)
		{
			RendererApplication app = new RendererApplication();

			return app.Start(args);
		}
	}
}
