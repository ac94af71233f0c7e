using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace Daldarix.Applications.OfflineRenderer
{
	public class App : Application
	{
		#region Constructors

		public App()
		{
			// Name thread so it shows up in debugger
			System.Threading.Thread.CurrentThread.Name = "Main Application";
			Startup += App_Startup;
		}

		#endregion

		#region Private Methods

		private void App_Startup(object sender, StartupEventArgs e)
		{
			try
			{
				Run(e.Args);
			}
			catch (Exception ex)
			{
				MessageBox.Show("SOLIDWORKS Visualize Offline Renderer has encountered an error.\n\n" + ex, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				this.Shutdown(-1);
			}
		}

		[STAThread]
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public static void Main()
		{
			var app = new App();
			app.Run();
		}

		// Process the arguments and launch the renderer in a new thread.
		private void Run(string[] args)
		{
			var renderingThread = new Thread(() =>
			{
				int exitCode = OfflineRendererMain.DoMain(args);
				if (exitCode != 0)
				{
					// Terminate the main thread
					this.Dispatcher.BeginInvoke((Action)(() => Shutdown(exitCode)));
				}
			})
				{ Name = "Rendering Thread" };
			renderingThread.SetApartmentState(ApartmentState.STA);
			renderingThread.Start();
		}

		#endregion
	}
}
