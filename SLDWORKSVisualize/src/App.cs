using System;
using System.Windows;

namespace Daldarix.Applications.Visualize
{
	/// <summary>
	/// The main application's process: Main runs the WPF application, whose start-up starts the
	/// main application (contexts, licence, main window).
	/// </summary>
	public class App : Application
	{
		public App()
		{
			// Name thread so it shows up in debugger
			System.Threading.Thread.CurrentThread.Name = "Main Application";
			Startup += App_Startup;
		}

		private void App_Startup(object sender, StartupEventArgs e)
		{
			new VisualizeApplication().Start();
		}

		[STAThread]
		public static void Main()
		{
			var app = new App();
			app.Run();
		}
	}
}
