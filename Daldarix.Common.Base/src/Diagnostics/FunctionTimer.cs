/*
 * Times a block from construction to Dispose, usually through a using statement. Dispose stops the
 * stopwatch once and logs the name with the milliseconds, to one decimal, when the time reached
 * the threshold and debug logging is on.
 */
using System;
using System.Diagnostics;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Measures a block from construction to Dispose and logs its duration at debug level when
    /// it took longer than the threshold in milliseconds.
    /// </summary>
    public sealed class FunctionTimer : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger();

        private readonly string name;
        private readonly float thresholdMilliseconds;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private bool disposed;

        /// <summary>
        /// A threshold of 0 logs every run, since any elapsed time is at least 0 ms.
        /// </summary>
        public FunctionTimer(string name)
            : this(name, 0f)
        {
        }

        public FunctionTimer(string name, float thresholdMilliseconds)
        {
            this.name = name;
            this.thresholdMilliseconds = thresholdMilliseconds;
        }

        public TimeSpan GetElapsed()
        {
            return stopwatch.Elapsed;
        }

        public void Dispose()
        {
            // A second Dispose returns here, so the time is logged only once.
            if (disposed)
            {
                return;
            }

            disposed = true;
            stopwatch.Stop();
            var milliseconds = stopwatch.Elapsed.TotalMilliseconds;
            // With a threshold of 50, a 62.4 ms run is logged and a 12.0 ms run is not.
            if (milliseconds >= thresholdMilliseconds && Log.IsDebugEnabled)
            {
                Log.DebugFormat("{0}: {1:0.0} ms", name, milliseconds);
            }
        }
    }
}
