// Stand-in for PresentationFramework (WPF), which Mono lacks: only lets the licence controller, whose online heartbeat names Application, load in the console service; there is no WPF application here. Never referenced at compile time.
using System.Windows.Threading;

namespace System.Windows
{
	public class Application : DispatcherObject
	{
		public static Application Current
		{
			get { return null; }
		}

		public void Shutdown()
		{
		}
	}
}
