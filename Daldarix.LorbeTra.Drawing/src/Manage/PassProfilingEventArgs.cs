/*
 * Carries a pass sequence and its drawing performance figures to profiling handlers; both
 * properties remain settable after construction.
 */
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using System;

namespace Daldarix.LorbeTra.Drawing.Manage
{
	public class PassProfilingEventArgs : EventArgs
	{
		public IPassSequence Passes { get; set; }
		public DrawingPerformance Perf { get; set; }

		public PassProfilingEventArgs(IPassSequence ps, DrawingPerformance dp)
		{
			Passes = ps;
			Perf = dp;
		}
	}
}
