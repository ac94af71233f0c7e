/*
 * Checks that FileWatcher runs its action on the first change and then only records later changes
 * until ReactivateEvents. A semaphore counts the action's runs, since the action may run on
 * another thread.
 */
using System.IO;
using System.Threading;
using Daldarix.Common.Base.General;
using Xunit;

namespace Daldarix.Tests.Base
{
	public class FileWatcherTests
	{
		[Fact]
		public void AChangeRunsTheActionOnceUntilEventsAreReactivated()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "model.sldasm");
			File.WriteAllText(file, "v1");
			try
			{
				using (var watcher = new FileWatcher())
				{
					var changed = new SemaphoreSlim(0);
					watcher.SetAction(() => changed.Release());
					watcher.Watch(file);

					File.WriteAllText(file, "v2");
					Assert.True(changed.Wait(10000));
					// Later writes are collected but run nothing until the events are switched back on.
					File.WriteAllText(file, "v3");
					Assert.False(changed.Wait(1000));
					// Two writes to the same file leave a single entry holding its full path.
					Assert.Equal(new[] { Path.GetFullPath(file) }, watcher.PopChangedFiles());

					watcher.ReactivateEvents();
					File.WriteAllText(file, "v4");
					// After reactivation, the next write runs the action again.
					Assert.True(changed.Wait(10000));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
