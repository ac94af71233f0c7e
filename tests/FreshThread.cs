using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Daldarix.Tests
{
	/// <summary>
	/// Runs a test on a thread of its own: Mono's DispatcherObject.VerifyAccess throws on a thread
	/// that has a dispatcher (other tests leave one on the runner's threads); a new thread has none,
	/// so the data model's selections and currents skip their thread check, as they do wherever no
	/// dispatcher is attached. An exception is rethrown on the calling thread.
	/// </summary>
	internal static class FreshThread
	{
		public static void Run(Action test)
		{
			Exception error = null;
			var thread = new Thread(() =>
			{
				try
				{
					test();
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			thread.Start();
			thread.Join();
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}
	}
}
