using System;
using System.Reflection;
using Daldarix.Common;
using Daldarix.LorbeTra.Drawing.Manage;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// Profiling runs in two independent modes. With GPU synchronization, data is raised through
    /// PassProfilingEvent. Without it, data is raised through PassProfilingEventWithoutGpuSync.
    /// Each mode has its own active flag and its own handler method. The handlers match the
    /// EventHandler&lt;PassProfilingEventArgs&gt; signature, so they can be subscribed to those
    /// events directly.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDrawProfiling
    {
        /// <summary>
        /// Occurs when gpu synced pass profiling data available.
        /// </summary>
        event EventHandler<PassProfilingEventArgs> PassProfilingEvent;

        /// <summary>
        /// Occurs when [pass profiling event without gpu synchronize].
        /// </summary>
        event EventHandler<PassProfilingEventArgs> PassProfilingEventWithoutGpuSync;

        /// <summary>
        /// Gets a value indicating whether [profiling with gpu synchronize active].
        /// </summary>
        bool ProfilingWithSyncActive { get; }

        /// <summary>
        /// Gets a value indicating whether [profiling without gpu synchronize active].
        /// </summary>
        bool ProfilingWithoutSyncActive { get;  }

        /// <summary>
        /// Called when [profiling with gpu synchronize active].
        /// </summary>
        void OnProfilingWithSyncActive(object sender, PassProfilingEventArgs eventArgs);

        /// <summary>
        /// Called when [profiling without gpu synchronize active].
        /// </summary>
        void OnProfilingWithoutSyncActive(object sender, PassProfilingEventArgs eventArgs);
    }
}
