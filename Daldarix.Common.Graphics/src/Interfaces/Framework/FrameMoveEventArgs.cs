using System;
using SharpDX.Direct3D11;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// Event Args that encapsulate events that are triggered when a render frame is rendered 
    /// </summary>
    public class FrameMoveEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the total time.
        /// </summary>
        public double TotalTime { get; set; }

        /// <summary>
        /// Gets or sets the elapsed time.
        /// </summary>
        public float ElapsedTime { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameMoveEventArgs"/> class.
        /// </summary>
        /// <param name="totalTime">The total time.</param>
        /// <param name="elapsedTime">The elapsed time.</param>
        public FrameMoveEventArgs(double totalTime, float elapsedTime)
        {
            // TotalTime is double so that a long running clock keeps sub-millisecond precision,
            // while the per-frame delta stays small enough for float.
            TotalTime = totalTime;
            // ElapsedTime is the step since the previous frame, not an absolute time.
            ElapsedTime = elapsedTime;
        }
    }
}
