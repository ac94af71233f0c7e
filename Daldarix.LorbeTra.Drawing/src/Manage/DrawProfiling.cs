using System;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    /// <summary>
    /// Hands the timings of drawn pass sequences to the listeners of either profiling mode; a mode
    /// is active while it has listeners.
    /// </summary>
    public class DrawProfiling : IDrawProfiling
    {
        public event EventHandler<PassProfilingEventArgs> PassProfilingEvent;

        public event EventHandler<PassProfilingEventArgs> PassProfilingEventWithoutGpuSync;

        public bool ProfilingWithSyncActive
        {
            get { return PassProfilingEvent != null; }
        }

        public bool ProfilingWithoutSyncActive
        {
            get { return PassProfilingEventWithoutGpuSync != null; }
        }

        public void OnProfilingWithSyncActive(object sender, PassProfilingEventArgs eventArgs)
        {
            PassProfilingEvent?.Invoke(sender, eventArgs);
        }

        public void OnProfilingWithoutSyncActive(object sender, PassProfilingEventArgs eventArgs)
        {
            PassProfilingEventWithoutGpuSync?.Invoke(sender, eventArgs);
        }
    }
}
