using System.Diagnostics;
using System.IO;

namespace Daldarix.Common.PlugIns.Utils {
	public static class ParentProcessUtils {
		/// <summary>
		/// The process that started this one: on Linux from /proc ("pid (name) state ppid ..."),
		/// on Windows from the process performance counter. Throws when the parent has exited.
		/// </summary>
		public static Process GetParentProcess() {
			var current = Process.GetCurrentProcess();
			int parentPid;
			if (File.Exists("/proc/self/stat")) {
				var stat = File.ReadAllText("/proc/self/stat");
				parentPid = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
			} else {
				using (var counter = new PerformanceCounter("Process", "Creating Process ID", current.ProcessName)) {
					parentPid = (int)counter.NextValue();
				}
			}
			return Process.GetProcessById(parentPid);
		}
	}
}
